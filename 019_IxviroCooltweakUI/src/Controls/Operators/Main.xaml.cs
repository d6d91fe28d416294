/*
 * Code-behind for the operator editor: it turns clicks, focus and mouse events into changes on the
 * MainVM held in DataContext and on its SelectedOperator. Adding operators goes through a modal
 * tweak picker from the host application, whose TweakSelected and Cancel handlers each unsubscribe
 * both events. Test runs go to the host's engine using the selected operator's
 * TestSettingsFilePath, which the browse handlers fill in. Usage counters are bumped through
 * ApplicationStatistics when operations are tested or created. Drag-and-drop on the view model is
 * switched off while an operator's action menu is open and switched back on when it closes.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Ixviro.Cooltweak.UI.Controls;
    using Ixviro.Cooltweak.Common;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.UI.Controls.Dialogs;
    using Ixviro.Cooltweak.UI.Features;
    using Ixviro.Cooltweak.Web.Requests.V3;
    using Ixviro.Messaging;
    using Ixviro.Messaging.Messages;
    using Ixviro.Web.Social;
    using Ixviro.Core.Enums;

    public partial class Main : UserControl
    {
        /// <summary>
        /// Returns null when DataContext is unset or is not a MainVM, so handlers test it or
        /// SelectedOperator before use.
        /// </summary>
        public MainVM ViewModel { get { return DataContext as MainVM; } set { DataContext = value; } }

        #region Contructor

        public Main()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        /// <summary>
        /// Toggles the test-settings panel: TestSettings becomes None, and any other panel,
        /// including Presets, becomes TestSettings, so only one rolling panel is open at a time.
        /// </summary>
        private void TestSettingsTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator != null)
                ViewModel.SelectedOperator.OpenedPanel =
                    (ViewModel.SelectedOperator.OpenedPanel == MainVM.RollingPanels.TestSettings)
                    ? MainVM.RollingPanels.None
                    : MainVM.RollingPanels.TestSettings;
        }

        /// <summary>
        /// Same toggle as the test-settings trigger, but for the Presets panel.
        /// </summary>
        private void PresetsTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator != null)
                ViewModel.SelectedOperator.OpenedPanel = (ViewModel.SelectedOperator.OpenedPanel != MainVM.RollingPanels.Presets)
                    ? MainVM.RollingPanels.Presets
                    : MainVM.RollingPanels.None;
        }

        /// <summary>
        /// The hovered element's DataContext is taken as the preset; if it holds something else,
        /// the as-cast stores null.
        /// </summary>
        private void Preset_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel.SelectedOperator != null)
                ViewModel.SelectedOperator.MouseOverPreset = (sender as FrameworkElement).DataContext as OperatorBaseVM.OperationPresetInfoVM;
        }

        private void Preset_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel.SelectedOperator != null)
                ViewModel.SelectedOperator.MouseOverPreset = null;
        }

        /// <summary>
        /// Focusing or clicking the text box opens the file dialog, so the box works as a browse
        /// button instead of taking typed input.
        /// </summary>
        private void TextBoxTestSettings_GotFocus(object sender, RoutedEventArgs e)
        {
            BrowseTestSettings_Click(sender, e);
        }

        private void TextBoxTestSettings_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrowseTestSettings_Click(sender, e);
        }


        private void BrowseTestSettings_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator != null)
            {
                OperationInfo operation = ViewModel.SelectedOperator.GetOperation();

                // The operation supplies its own supported formats, passed alongside the fixed
                // filter text.
                OpenFileDialog ofd = DialogManager.GetOpenFileDialog(
                    Translator.GetString("Select operation test settings file"),
                    Translator.GetString("All valid operation configuration files | *.txt; *.xml; *.cnp; *.cptpl; *.cproject; *.cpmodule; *.cpz; *.zip; *.cpz3; *.cpm3 | Comma Delimited Text Files | *.txt | Cooltweak 2 Config File | *.cptpl | Cooltweak 3 Config File | *.cpm3 | Cooltweak 2 Project File | *.cproject | Cooltweak V3 Project File | *.cpz3 | Cooltweak 2 Module File | *.cpmodule | Cooltweak V3 Module File | *.cptpl | Cooltweak 2 Tweak File | *.cnp | Cooltweak V3 Tweak File | *.cpz | Compressed Settings | *.zip | XML Config | *.xml"),
                    operation.GetSupportedFormats(null)
                );

                // The path changes only when the dialog is accepted and the chosen file exists;
                // otherwise the earlier path stays.
                if (ofd.ShowDialog() == true && !string.IsNullOrEmpty(ofd.FileName) && File.Exists(ofd.FileName))
                    ViewModel.SelectedOperator.TestSettingsFilePath = ofd.FileName;
            }
        }

        private void TestSettings_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator != null)
            {
                OperationInfo operation = ViewModel.SelectedOperator.GetOperation();

                // If the application is not an IHostApplication nothing runs, yet the test counter
                // below is still incremented.
                IHostApplication hostApp = Application.Current as IHostApplication;
                if (hostApp != null)
                    hostApp.RunEngineOperatorSettingsAsync(operation, ViewModel.SelectedOperator.TestSettingsFilePath);

                ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report => { StatsMenuEditorUIRequestDataV3 menu = report.MenuEditor; menu.OperationTestCount += 1; });
            }
        }

        private void ButAddAction_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                IHostApplication hostApp = Application.Current as IHostApplication;
                if (hostApp != null)
                {
                    // Both handlers below remove both subscriptions, so each pick session is
                    // handled once, whether it ends in a pick or a cancel.
                    TweakPickerBox box = hostApp.ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts.AddTweakToCommand);
                    box.TweakSelected += AddSubItem_TweakSelected;
                    box.Cancel += AddSubItem_Cancel;
                }
            }
        }

        private void AddSubItem_TweakSelected(object sender, Ixviro.Core.Utils.EventArgs<CommandInfo> e)
        {
            ((TweakPickerBox)sender).TweakSelected -= AddSubItem_TweakSelected;
            ((TweakPickerBox)sender).Cancel -= AddSubItem_Cancel;
            if (ViewModel != null)
            {
                bool added = true;
                // A null command or one with no operations adds nothing. For a command with three
                // operations, three view models are appended, the create counter rises by three,
                // and the first becomes selected.
                if (e.Value != null && e.Value.Operations.Count > 0)
                {
                    foreach (OperationInfo item in e.Value.Operations)
                    {
                        OperatorBaseVM operatorVM = ViewModel.GetOperatorBaseVM(item);
                        ViewModel.OperatorList.Add(operatorVM);
                        ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report => report.MenuEditor.OperationCreateCount += 1);
                        // select the first added
                        if (added)
                        {
                            // Cleared after the first pass so later operations are appended
                            // without taking the selection.
                            added = false;
                            ViewModel.SelectedOperator = operatorVM;
                        }
                    }
                }
            }
        }

        private void AddSubItem_Cancel(object sender, EventArgs e)
        {
            ((TweakPickerBox)sender).TweakSelected -= AddSubItem_TweakSelected;
            ((TweakPickerBox)sender).Cancel -= AddSubItem_Cancel;
        }

        private void ButOperatorAction_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // kaydş yapılmasın diye.
                ViewModel.IsDragAnDropEnabled = false;

                Button button = sender as Button;
                // Anchors the button's context menu to its right side and opens it in code.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                button.ContextMenu.IsOpen = true;
                // Subscribed on every open and removed in the Closed handler, so at most one
                // subscription is active per open menu.
                button.ContextMenu.Closed += OperatorActionContextMenu_Closed;
            }
        }

        private void OperatorActionContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            ContextMenu button = sender as ContextMenu;

            if (button != null)
                button.Closed -= OperatorActionContextMenu_Closed;

            // Restores drag-and-drop that was switched off when the menu opened.
            if (ViewModel != null)
                ViewModel.IsDragAnDropEnabled = true;
        }

        private void OperatorActionContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                // Hit-tests the point under the mouse inside the menu; the visual hit may be an
                // inner element, whose DataContext is inherited from its menu item container.
                var hit = VisualTreeHelper.HitTest((Visual)sender, e.GetPosition((IInputElement)sender));
                FrameworkElement button = hit.VisualHit as FrameworkElement;
                if (button == null)
                    return;

                OperatorBaseVM.OperatorActionMenuItemVM action = button.DataContext as OperatorBaseVM.OperatorActionMenuItemVM;
                // Clicks on separators or items without an operator are ignored.
                if (action == null || action.Operator == null)
                    return;

                action.Operator.HandleAction(action.Action);
            }
        }

        #endregion
    }

}
