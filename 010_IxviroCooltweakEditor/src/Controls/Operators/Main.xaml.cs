/*
 * WPF code-behind for an operator editor view that turns clicks, hovers and focus on its controls
 * into changes on the MainVM held as DataContext, mostly on its selected operator. It toggles the
 * operator's rolling panels, tracks the hovered preset, picks and runs a test-settings file
 * through the host application, and appends operators taken from a tweak picker. Event handlers
 * attached to the picker and to the action context menu are detached again inside the handlers
 * they trigger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// Returns null whenever DataContext is not a MainVM, which is why the handlers below check
        /// for null first.
        /// </summary>
        public MainVM ViewModel
        {
            get { return DataContext as MainVM; }
            set { DataContext = value; }
        }

        public Main()
        {
            InitializeComponent();
        }

        private void TestSettingsTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator == null) return;

            // Only one panel is open at a time because OpenedPanel holds a single value. Clicking
            // the open panel's trigger closes it, and clicking the other trigger switches panels,
            // e.g. Presets open plus a TestSettings click gives TestSettings.
            if (ViewModel.SelectedOperator.OpenedPanel != MainVM.RollingPanels.TestSettings)
                ViewModel.SelectedOperator.OpenedPanel = MainVM.RollingPanels.TestSettings;
            else
                ViewModel.SelectedOperator.OpenedPanel = MainVM.RollingPanels.None;
        }

        private void PresetsTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator == null) return;

            if (ViewModel.SelectedOperator.OpenedPanel != MainVM.RollingPanels.Presets)
                ViewModel.SelectedOperator.OpenedPanel = MainVM.RollingPanels.Presets;
            else
                ViewModel.SelectedOperator.OpenedPanel = MainVM.RollingPanels.None;
        }

        private void Preset_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel.SelectedOperator == null) return;
            var one = sender as FrameworkElement;
            // The hovered preset comes from the element's DataContext and becomes null if that
            // context is not a preset VM.
            ViewModel.SelectedOperator.MouseOverPreset = one.DataContext as OperatorBaseVM.OperationPresetInfoVM;
        }

        private void Preset_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel.SelectedOperator == null) return;
            ViewModel.SelectedOperator.MouseOverPreset = null;
        }

        /// <summary>
        /// Focusing or clicking the path box opens the file dialog, so the path is chosen by
        /// browsing.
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
            if (ViewModel.SelectedOperator == null) return;

            var op = ViewModel.SelectedOperator.GetOperation();
            // The file filter is built from the formats the operation reports for a null argument.
            var diag = DialogManager.GetOpenFileDialog(Translator.GetString("Operation_TestSettingsOpenFileTitle"), Translator.GetString("Operation_TestSettingsOpenFileTypes"), op.GetSupportedFormats(null));
            var result = diag.ShowDialog();
            // ShowDialog returns a nullable bool, and only true counts as confirmed; cancelling
            // leaves the stored path unchanged.
            if (result != null && result.Value)
            {
                // A path is stored only if the file exists at the time it is picked.
                if (string.IsNullOrEmpty(diag.FileName) || !System.IO.File.Exists(diag.FileName)) return;
                ViewModel.SelectedOperator.TestSettingsFilePath = diag.FileName;
            }
        }

        private void TestSettings_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedOperator == null) return;

            var op = ViewModel.SelectedOperator.GetOperation();
            // The test runs only when the application implements IHostApplication, but the test
            // counter is incremented either way.
            var app = Application.Current as IHostApplication;
            if (app != null)
                app.RunEngineOperatorSettingsAsync(op, ViewModel.SelectedOperator.TestSettingsFilePath);

            ApplicationStatistics.Editor.OperationTestCount++;
        }

        private void ButAddAction_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            var app = Application.Current as IHostApplication;
            if (app != null)
            {
                var tw = app.ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts.AddTweakToCommand);
                // Whichever of these two events fires removes both handlers, so each button click
                // handles at most one pick.
                tw.TweakSelected += AddSubItem_TweakSelected;
                tw.Cancel += AddSubItem_Cancel;
            }
        }

        private void AddSubItem_TweakSelected(object sender, EventArgs<CommandInfo> e)
        {
            var tw = sender as TweakPickerBox;
            // Detaching comes before the early return, so handlers are removed even when nothing
            // gets added.
            tw.TweakSelected -= AddSubItem_TweakSelected;
            tw.Cancel -= AddSubItem_Cancel;

            if (ViewModel == null || e.Value == null || e.Value.Operations.Count == 0) return;

            // Every operation of the picked command becomes an operator VM appended to the list,
            // and only the first is selected; a command with three operations adds three items,
            // selects the first and raises the created counter by three.
            bool first = true;
            foreach (var op in e.Value.Operations)
            {
                var ovm = ViewModel.GetOperatorBaseVM(op);
                ViewModel.OperatorList.Add(ovm);
                ApplicationStatistics.Editor.OperationCreatedCount++;

                if (first)
                {
                    first = false;
                    ViewModel.SelectedOperator = ovm;
                }
            }
        }

        private void AddSubItem_Cancel(object sender, EventArgs e)
        {
            var tw = sender as TweakPickerBox;
            tw.TweakSelected -= AddSubItem_TweakSelected;
            tw.Cancel -= AddSubItem_Cancel;
        }

        private void ButOperatorAction_Click(Object sender, EventArgs e)
        {
            if (ViewModel == null) return;
            // Drag and drop stays off while the menu is open and is turned back on by the Closed
            // handler.
            ViewModel.IsDragAnDropEnabled = false;

            var one = sender as System.Windows.Controls.Button;
            one.ContextMenu.PlacementTarget = one;
            one.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            one.ContextMenu.IsOpen = true;
            // The Closed handler removes itself, so repeated clicks do not stack subscriptions on
            // the same menu.
            one.ContextMenu.Closed += OperatorActionContextMenu_Closed;
        }

        private void OperatorActionContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            if (cm != null) cm.Closed -= OperatorActionContextMenu_Closed;
            if (ViewModel == null) return;
            ViewModel.IsDragAnDropEnabled = true;
        }

        private void OperatorActionContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;
            // Hit testing at the mouse position finds the visual under the pointer, and its
            // DataContext identifies the clicked menu item.
            var hit = VisualTreeHelper.HitTest(sender as Visual, e.GetPosition(sender as IInputElement));
            var vt = hit.VisualHit as FrameworkElement;
            if (vt == null || vt.DataContext == null) return;
            var mi = vt.DataContext as OperatorBaseVM.OperatorActionMenuItemVM;

            if (mi == null || mi.Operator == null) return;
            // The action goes to the operator stored on the menu item, which may differ from
            // SelectedOperator.
            mi.Operator.HandleAction(mi.Action);
        }
    }
}
