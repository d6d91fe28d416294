/*
 * Contract for the host application that combines localization and upgrade support with
 * application-wide actions. These include a load notification, modal wait messages and picker
 * boxes, and the survey, feedback, about, account, licence and feature unlock windows. It also
 * covers help, quitting, engine operator settings runs and remote commands.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.Web.Api;

namespace Ixviro.Cooltweak.UI
{
    public interface IHostApplication : ILocalizedApplication, IUpgradableApplication
    {
        void OnApplicationLoaded();

        void ShowModalWaitMessage(string message, Action onAbort);

        void HideModalWaitMessage();

        ColorPickerBox ShowModalColorPicker(Color color, bool isAlphaEnabled);

        FontPickerBox ShowModalFontPicker(FontPickerBoxVM vm);

        UserPreferencesBox ShowModalUserPreferences();

        TweakPickerBox ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts context);

        NetworkCheckerBox ShowModalNetworkCheckerBox();

        void ShowModalSurvey();

        void ShowModalFeedback();

        void ShowModalAboutWindow();

        void ShowHelpPanel(UIElement control, string path);

        void ShowMyAccountWindow();

        void ShowMyLicenceWindow();

        void ShowFeatureUnlockWindow(string feature);

        void Quit();

        /// <summary>
        /// The returned Guid is the value AbortEngineOperatorSettingsProcess takes to abort that
        /// run.
        /// </summary>
        Guid RunEngineOperatorSettingsAsync(OperationInfo operation, string filePath);

        void AbortEngineOperatorSettingsProcess(Guid guid);

        void HandleRemoteCommand(RemoteCommands command);
    }
}
