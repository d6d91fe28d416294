/*
 * Describes what an editor window exposes to the UI: its view model, the color, font, tweak,
 * preferences and network checker boxes it hosts, and the underlying WPF Window. It also offers
 * culture updates, saving, hints and the quick start tour, and inherits help panel display.
 */
using System.Globalization;
using System.Windows;
using Ixviro.Core.Data;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Controls.Dialogs;

namespace Ixviro.Cooltweak.UI
{
    public interface IEditorWindow : IHelpPanelHost
    {
        IEditorWindowVM EditorViewModel { get; }

        ColorPickerBox ColorPicker { get; }

        FontPickerBox FontPicker { get; }

        TweakPickerBox TweakPicker { get; }

        UserPreferencesBox UserPreferences { get; }

        NetworkCheckerBox NetworkChecker { get; }

        Window PhysicalWindow { get; }

        void UpdateCulture(CultureInfo culture);

        void SaveChanges();

        void ShowHint(HintControlVM vm);

        void ShowQuickStartTour(bool isFirstDisplay, bool isUpdate, bool noTour, ShortVersionInfo previousVersion);
    }
}
