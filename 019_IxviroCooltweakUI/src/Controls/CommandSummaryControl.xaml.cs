/*
 * Code-behind for a summary panel whose click handlers move the editor to the place where a
 * summary item is edited. Each handler changes the selected command's SelectedTab to Actions or
 * OutputOptions. Some handlers also pick an output-options category, and some then ask the
 * move/rename panel view model to browse for a directory or to focus a rename field. The control
 * keeps no state of its own, because the ViewModel property reads and writes DataContext at the
 * moment of each click.
 */
using System;

using System.Windows.Controls;

using System.Windows;


using System.Windows.Markup;


using System.Windows.Automation;

using System.Windows.Input;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.UI.Controls.Operators;

namespace Ixviro.Cooltweak.UI.Controls
{
    public partial class CommandSummaryControl : UserControl
    {
        #region Fields
        #endregion

        #region Properties

        /// <summary>
        /// The `as` cast yields null when DataContext is unset or holds another type, which is the
        /// case the early returns in the handlers test.
        /// </summary>
        public UI.Windows.MenuEditor.MainWindowVM ViewModel
        {
            get { return DataContext as UI.Windows.MenuEditor.MainWindowVM; }

            // Setting this replaces DataContext, which WPF passes down to child elements that do
            // not set their own.
            set { DataContext = value; }
        }

        #endregion

        #region Constructor

        public CommandSummaryControl()
        {
            // Loads the XAML and attaches the handlers named in it, which are this class's only
            // entry points.
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// PreviewMouseUp tunnels, so this runs before child elements see the button release.
        /// </summary>
        private void ButSummaryAddOperator_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            // The add-operator action is sent to the command editor first, and only then is the
            // tab switched to Actions.
            ViewModel.SelectedCommand.HandleCommandAction(CommandEditorVM.CommandActions.AddOperator);
            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.Actions;
        }

        private void CommandSummaryOperatorControl_OperatorSelected(object sender, Core.Utils.EventArgs<UI.Controls.Operators.OperatorBaseVM> e)
        {
            // The operator carried in the event args becomes the selected operator in the
            // command's list, and then the Actions tab is opened.
            ViewModel.SelectedCommand.Operators.SelectedOperator = e.Value;
            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.Actions;
        }

        private void CommandSummaryOperatorControl_OperatorMoving(object sender, Core.Utils.EventArgs<UI.Controls.Operators.OperatorBaseVM> e)
        {
            if (ViewModel == null) return;

            // Only the tab changes here, and the move itself is not performed by this handler.
            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.Actions;
        }

        private void CommandSummaryOperatorControl_OperatorRemoving(object sender, Core.Utils.EventArgs<UI.Controls.Operators.OperatorBaseVM> e)
        {
            if (ViewModel == null) return;

            // Removal is handed to the operator's own DeleteItem action, so this control has no
            // list to update.
            e.Value.HandleAction(OperatorBaseVM.OperatorActions.DeleteItem);

            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.Actions;
        }

        private void ButSummaryEditOutputOptions_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
        }

        private void ButSummaryMoveProcessed_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            // The move/rename handlers use the same order: the tab, then the MoveAndRename
            // category, then the request on the panel view model.
            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.MoveAndRename);
            ViewModel.SelectedCommand.OutputOptions.MoveRenamePanelViewmodel.OnProcessedFilesDirectoryBrowseRequest();
        }

        private void ButSummaryRenameProcessed_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.MoveAndRename);
            // Unlike the move handlers, this asks for focus on the processed-files rename input
            // instead of a directory browse.
            ViewModel.SelectedCommand.OutputOptions.MoveRenamePanelViewmodel.OnProcessedFilesRenameFocusRequest();
        }

        private void ButSummaryMoveInitial_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.MoveAndRename);
            // Same steps as the processed-files move handler, but the browse request targets the
            // initial files.
            ViewModel.SelectedCommand.OutputOptions.MoveRenamePanelViewmodel.OnInitialFilesDirectoryBrowseRequest();
        }

        private void ButSummaryRenameInitial_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {   
            if (ViewModel == null) return;

            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.MoveAndRename);
            ViewModel.SelectedCommand.OutputOptions.MoveRenamePanelViewmodel.OnInitialFilesRenameFocusRequest();
        }

        private void ButSummaryCompression_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            // Compression maps to the QualityAndProperties category, and no panel request follows.
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.QualityAndProperties);
        }

        private void SummaryActionsListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the event handled stops it from bubbling, so ancestors such as a
            // ScrollViewer do not scroll to the item when it asks to be brought into view.
            e.Handled = true;
        }

        private void ButSummaryEventCommandBefore_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            // The before and after event-command buttons both open the same EventCommands
            // category.
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.EventCommands);
        }

        private void ButSummaryEventCommandAfter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
            ViewModel.SelectedCommand.OutputOptions.SelectCategoryTab(OutputOptions.MainVM.OutputOptionsCategories.EventCommands);
        }

        #endregion

        #region Public Methods

        #endregion

        #region Event Handlers
        #endregion

        #region Events

        #endregion
    }
}
