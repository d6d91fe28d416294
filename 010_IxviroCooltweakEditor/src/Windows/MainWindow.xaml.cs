/*
 * Drives the main editor window: a tree of context-menu items, a command editor for the selected
 * item, a preview, undo/redo panels, modal pickers, a help window and a guided tour. Initialize
 * builds a new MainWindowVM around one ContextMenuInfo from the current user configuration. It
 * runs at construction, after a cancelled edit and after every undo/redo refresh, so view-model
 * handlers are detached and attached again each time. A tree-item drag starts at mouse down, where
 * a MenuMove undo action is registered as pending. It continues through the drag-enter/leave/over
 * handlers to DoContextMenuItemDrop, which commits or discards that action; Window_Drop discards
 * it if it is still unfinished. SaveChanges writes the edited menu and the in-memory commands back
 * into the user settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Editor.ViewModels;
using PopupAnimations = System.Windows.Controls.Primitives.PopupAnimation;
using PlacementMode = System.Windows.Controls.Primitives.PlacementMode;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IEditorWindow, IHelpPanelHost
    {
        /// <summary>
        /// Backing field for HelpBox; it is created on first access, and the window becomes its
        /// owner only once the window has loaded.
        /// </summary>
        private HelpWindow _helpbox;
        /// <summary>
        /// Pointer position captured at mouse down through GetPosition(null). PreviewMouseMove
        /// measures movement from this point against the system drag distances.
        /// </summary>
        private Point _treeviewDragStartPoint = new Point();
        /// <summary>
        /// Item captured at mouse down. It is null when the pressed item is not movable, which
        /// makes StartContextMenuItemDrag return without dragging. DoContextMenuItemDrop clears it.
        /// </summary>
        private ContextMenuItemControlVM _treeviewDraggedItemData;
        /// <summary>
        /// True only while StartContextMenuItemDrag is inside DoDragDrop, so PreviewMouseMove
        /// cannot start a second drag during a running one.
        /// </summary>
        private bool _isTreeviewItemDragged;
        /// <summary>
        /// Temporary menu item that ShowQuickStartTour inserts at the top of the root menu;
        /// QuickStart_TourEnd deletes it.
        /// </summary>
        private ContextMenuItemControlVM _quickStartTourFakeMenu;
        private ContextMenuItemControlVM _quickStartTourPreviousSelectedMenu;
        /// <summary>
        /// Time of the most recent Ctrl key press. Window_KeyUp treats N, C, V, X and S as Ctrl
        /// shortcuts only if they are released within one second of it. The check compares times
        /// only and does not test whether Ctrl is still held.
        /// </summary>
        private DateTime? _lastCtrlKeyDown;

        #region Properties
        /// <summary>
        /// The view model is stored as the DataContext so that XAML bindings see it. The getter
        /// returns null whenever the DataContext is not a MainWindowVM, which is why many handlers
        /// test it first.
        /// </summary>
        public MainWindowVM ViewModel
        {
            get { return DataContext as MainWindowVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Created lazily. The constructor reads it to subscribe InternalLinkRequest, so in
        /// practice it exists from construction on.
        /// </summary>
        private HelpWindow HelpBox
        {
            get
            {
                if (_helpbox == null)
                {
                    _helpbox = new HelpWindow();
                }
                return _helpbox;
            }
        }

        public bool IsTreeviewItemDragged
        {
            get { return _isTreeviewItemDragged; }
            protected set { _isTreeviewItemDragged = value; }
        }
        /// <summary>
        /// Non-null only while a tour is shown. ShowQuickStartTour refuses to start a second tour
        /// while it is set, and ViewModel_PropertyChanged uses it to hold modal mode off.
        /// </summary>
        private QuickStartTourControl QuickStartTour { get; set; }

        /// <summary>
        /// IEditorWindow members: they expose the view model and the modal picker controls declared
        /// in the XAML, so outside code can reach them through the interface.
        /// </summary>
        public IEditorWindowVM EditorViewModel
        {
            get { return ViewModel; }
        }

        public ColorPickerBox ColorPicker
        {
            get { return ModalColorPicker; }
        }

        public FontPickerBox FontPicker
        {
            get { return ModalFontPicker; }
        }

        public TweakPickerBox TweakPicker
        {
            get { return ModalTweakPicker; }
        }

        public UserPreferencesBox UserPreferences
        {
            get { return ModalUserPreferences; }
        }

        public NetworkCheckerBox NetworkChecker
        {
            get { return ModalNetworkChecker; }
        }

        public Window PhysicalWindow
        {
            get { return this; }
        }
        #endregion

        #region constructor & initializer
        /// <summary>
        /// Initialize runs after InitializeComponent because it uses named controls such as
        /// TreeViewContextMenu and ContextMenuGrid. The singleton undo/redo managers are subscribed
        /// here rather than in Initialize, so those handlers stay attached exactly once however
        /// often the view model is rebuilt.
        /// </summary>
        public MainWindow()
        {
            // Loading the XAML under App.LockAppLoadComponent serializes it with any other code
            // that takes the same lock.
            lock (App.LockAppLoadComponent)
            {
                InitializeComponent();
            }

            Initialize();
            HelpBox.ViewModel.InternalLinkRequest += new EventHandler<Ixviro.Core.Utils.EventArgs<string>>(HelpBox_InternalLinkRequest);
            UndoRedoContextMenuManager.Current.ContextMenuRefresh += UndoRedoContextMenuManager_ContextMenuRefresh;
            UndoRedoCommandManager.Current.CommandRefresh += UndoRedoCommandManager_CommandRefresh;
        }

        /// <summary>
        /// Rebuilds the whole editor state around contextMenu, or around the user's first context
        /// menu when it is null. The old view model's menu is unloaded and its handlers are
        /// removed, so the discarded instance stops calling into this window. PreviewMouseMove is
        /// removed together with the old view model and then added again, so it ends up attached
        /// once.
        /// </summary>
        public void Initialize(ContextMenuInfo contextMenu = null)
        {
            if (ViewModel != null)
            {
                if (ViewModel.SelectedContextMenu != null)
                {
                    ViewModel.SelectedContextMenu.Unload();
                }
                TreeViewContextMenu.PreviewMouseMove -= TreeViewContextMenu_PreviewMouseMove;
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                ViewModel.SelectedContextMenuChanged -= ViewModel_SelectedContextMenuChanged;
                ViewModel = null;
            }

            TreeViewContextMenu.PreviewMouseMove += TreeViewContextMenu_PreviewMouseMove;
            ViewModel = new MainWindowVM();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.SelectedContextMenuChanged += ViewModel_SelectedContextMenuChanged;

            ViewModel.SelectedCommand = new CommandEditorVM();
            if (contextMenu == null)
            {
                // When the user has no context menus, FirstOrDefault yields null, and that null is
                // passed on to ContextMenuVM.
                contextMenu = ConfigurationManager.Current.User.ContextMenus.FirstOrDefault();
            }
            ViewModel.SelectedContextMenu = new ContextMenuVM(contextMenu, ConfigurationManager.Current.User.Commands);
            // During the constructor the grid has not been laid out yet, so ActualWidth is 0 at
            // that point. ContextMenuGrid_SizeChanged sets the width again, minus 33, whenever the
            // grid is resized.
            ViewModel.SelectedContextMenu.Width = ContextMenuGrid.ActualWidth - 30;

            // Reset last so a rebuilt editor starts clean. After an undo/redo refresh the caller
            // sets the flag back to true immediately after this call.
            ViewModel.HasUnsavedChanges = false;
        }
        #endregion

        #region public method
        /// <summary>
        /// Reloads the user settings from the local configuration path. Their menu list is rebuilt
        /// from the in-memory list, in the same order, with each entry whose Tag matches the edited
        /// menu swapped for the editor's current ContextMenuInfo. Example: in-memory [A,B,C] with B
        /// edited into B' gives u = [A,B',C] and index 1, so the in-memory list also gets B' at
        /// position 1. The commands are then copied from memory and everything is saved.
        /// </summary>
        public void SaveChanges()
        {
            UserSettings u = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true);

            u.ContextMenus.Clear();
            ContextMenuInfo cm = ViewModel.SelectedContextMenu.ToContextMenuInfo();
           
            // index begins at Count, meaning "no match". It is only replaced on a Tag match, and
            // if several menus share the tag it ends at the last one.
            int index = ConfigurationManager.Current.User.ContextMenus.Count;
            foreach (ContextMenuInfo mcontext in ConfigurationManager.Current.User.ContextMenus)
            {
                if (mcontext.Tag == cm.Tag)
                {
                    // The position in u is reused on the in-memory list below; both lists agree
                    // because u is filled in the same order from that list.
                    index = u.ContextMenus.Count;
                    u.ContextMenus.Add(cm);
                }
                else
                {
                    u.ContextMenus.Add(mcontext);
                }
            }
            // With no matching Tag, index stays at Count: the in-memory list is left as is, and u
            // receives only the menus that already existed.
            if (index < ConfigurationManager.Current.User.ContextMenus.Count)
            {
                ConfigurationManager.Current.User.ContextMenus[index] = cm;
            }

            // The saved commands are exactly the in-memory command list, so commands added or
            // removed by editing or by undo refreshes are persisted as they are.
            u.Commands.Clear();
            foreach (CommandInfo ci in ConfigurationManager.Current.User.Commands)
            {
                u.Commands.Add(ci);
            }

            GlobalManager.SaveUserSettings(u);

            ViewModel.HasUnsavedChanges = false;
        }

        /// <summary>
        /// Passes the new culture to the home page view model and then reloads its news list.
        /// </summary>
        public void UpdateCulture(System.Globalization.CultureInfo culture)
        {
            HomePage.ViewModel.Update(culture);
            HomePage.ViewModel.LoadNewsList();
        }
        #endregion

        #region Window, app and global event handler
        /// <summary>
        /// The owner is set here and not in the constructor, because WPF rejects as Owner a window
        /// that has not been shown yet.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IHostApplication host = Application.Current as IHostApplication;
            if (host != null)
            {
                host.OnApplicationLoaded();
            }

            HelpBox.Owner = this;
        }

        /// <summary>
        /// When the application implements IHostApplication, the close is cancelled and the host's
        /// Quit path runs instead. Without a view model or a host, the window closes normally.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            IHostApplication host = Application.Current as IHostApplication;
            if (host == null)
            {
                return;
            }
            e.Cancel = true;
            host.Quit();
        }

        /// <summary>
        /// Sorts the right panel's actual size into layout levels. Width 810 or more is Wide and
        /// 809 is Narrow. A height up to 570 is Compact (570 gives Compact), 571 to 670 is Reduced
        /// (600 gives Reduced), and anything above is Wide (671 gives Wide).
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (e.WidthChanged)
                {
                    ViewModel.CurrentCommandEditorWidth = RightPanelPlaceHolder.ActualWidth;
                    ViewModel.EditorWidthLevel = RightPanelPlaceHolder.ActualWidth >= 810 ? MainWindowVM.ContentWidthLevels.Wide : MainWindowVM.ContentWidthLevels.Narrow;
                }
                if (e.HeightChanged)
                {
                    if (RightPanelPlaceHolder.ActualHeight <= 570)
                    {
                        ViewModel.EditorHeightLevel = MainWindowVM.ContentHeightLevels.Compact;
                    }
                    else if (RightPanelPlaceHolder.ActualHeight <= 670)
                    {
                        ViewModel.EditorHeightLevel = MainWindowVM.ContentHeightLevels.Reduced;
                    }
                    else
                    {
                        ViewModel.EditorHeightLevel = MainWindowVM.ContentHeightLevels.Wide;
                    }
                }
            }
        }
        #endregion

        #region keyboard shortcut
        /// <summary>
        /// Only records when Ctrl went down; the shortcuts themselves run on key release in
        /// Window_KeyUp.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                _lastCtrlKeyDown = DateTime.Now;
            }
        }

        /// <summary>
        /// Shortcuts act on the element that has keyboard focus, and only when its DataContext is a
        /// ContextMenuItemControlVM; Ctrl+S is the exception and works with any focus. Delete needs
        /// no Ctrl. The statistics flag is raised only when a shortcut actually ran.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            bool keyCmdExecuted = false;
            switch (e.Key)
            {
                case Key.Delete:
                    ContextMenuItemControlVM focusedMenu0 = GetInputElementCastedDataContext<ContextMenuItemControlVM>(Keyboard.FocusedElement);
                    if (focusedMenu0 != null)
                    {
                        focusedMenu0.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.DeleteItem);
                        keyCmdExecuted = true;
                    }
                    break;
                case Key.N:
                    // Example: Ctrl pressed at 10.0 s and N released at 10.8 s gives 0.8 < 1, so a
                    // sub-item is added. If N is released at 11.2 s, the key is ignored.
                    if (_lastCtrlKeyDown != null && DateTime.Now.Subtract(_lastCtrlKeyDown.Value).TotalSeconds < 1.00)
                    {
                        ContextMenuItemControlVM focusedMenu = GetInputElementCastedDataContext<ContextMenuItemControlVM>(Keyboard.FocusedElement);
                        if (focusedMenu != null)
                        {
                            focusedMenu.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.AddSubItem);
                            keyCmdExecuted = true;
                        }
                    }
                    break;
                case Key.C:
                case Key.V:
                case Key.X:
                    if (_lastCtrlKeyDown != null && DateTime.Now.Subtract(_lastCtrlKeyDown.Value).TotalSeconds < 1.00)
                    {
                        // C, V and X share the timing check and the focus lookup; the inner switch
                        // picks copy, paste or cut.
                        ContextMenuItemControlVM focusedMenu = GetInputElementCastedDataContext<ContextMenuItemControlVM>(Keyboard.FocusedElement);
                        if (focusedMenu != null)
                        {
                            keyCmdExecuted = true;
                            switch (e.Key)
                            {
                                case Key.C:
                                    focusedMenu.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.Copy);
                                    break;
                                case Key.V:
                                    focusedMenu.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.Paste);
                                    break;
                                case Key.X:
                                    focusedMenu.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.Cut);
                                    break;
                                default:
                                    keyCmdExecuted = false;
                                    break;
                            }
                        }
                    }
                    break;
                case Key.S:
                    // Save does not depend on focus, so Ctrl+S saves from anywhere in the window.
                    if (_lastCtrlKeyDown != null && DateTime.Now.Subtract(_lastCtrlKeyDown.Value).TotalSeconds < 1.00)
                    {
                        SaveChanges();
                        keyCmdExecuted = true;
                    }
                    break;
            }

            if (keyCmdExecuted == true)
            {
                ApplicationStatistics.Editor.UIKeyBoardShortcut = true;
            }
        }
        #endregion

        /// <summary>
        /// While a tour is running, any switch into modal mode is undone at once and remembered in
        /// IsPreviousModalMode, so QuickStart_TourEnd can restore it afterwards. Setting the
        /// property back to false raises this event again, but the inner test ignores the false
        /// value.
        /// </summary>
        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (QuickStartTour != null)
            {
                if (e.PropertyName == "IsInModalMode")
                {
                    if (ViewModel.IsInModalMode)
                    {
                        QuickStartTour.ViewModel.IsPreviousModalMode = true;
                        ViewModel.IsInModalMode = false;
                    }
                }
            }
        }

        /// <summary>
        /// The preview follows the newly selected menu. A null selection is ignored and leaves the
        /// previous menu in the preview.
        /// </summary>
        protected void ViewModel_SelectedContextMenuChanged(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuVM> e)
        {
            if (e.Value != null)
            {
                ContextMenuPreview.ViewModel.CurrentMenu = e.Value;
            }
        }

        #region TreeViewContextMenu Events
        /// <summary>
        /// Runs repeatedly during a tree drag and moves the adorner vertically to follow the
        /// cursor. The cursor's screen Y is reduced by the window top (0 when maximized), a fixed
        /// 35 and the tree's Y offset inside the window. Example: cursor Y 400, Top 100 and tree
        /// offset 50 give a margin top of 400 - (100 + 35 + 50) = 215. The left margin set at drag
        /// start is kept.
        /// </summary>
        protected void TreeViewContextMenu_GiveFeedback(Object sender, GiveFeedbackEventArgs e)
        {
            System.Drawing.Point p = System.Windows.Forms.Cursor.Position;
            double top = WindowState == WindowState.Maximized ? 0 : Top;
            double treeViewOffset = TreeViewContextMenu.TransformToAncestor(this).Transform(new Point(0, 0)).Y; 
            double adornerHeight = p.Y - (top + 35 + treeViewOffset);
                     
            TreeviewItemAdorner.Margin = new Thickness(TreeviewItemAdorner.Margin.Left, adornerHeight, 0, 0);
            TreeviewItemAdorner.Visibility = System.Windows.Visibility.Visible;
            if (ViewModel != null)
            {
                ViewModel.IsContextMenuDragAndDropHelpVisible = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Runs at mouse down on an item. It records the start point and, for a movable item, sizes
        /// and places the adorner over the item. It then pushes a MenuMove undo action holding
        /// snapshots of the item and the whole menu as they are before any move. The action is
        /// added at the press itself, before the pointer has moved; it remains pending until a drop
        /// commits or discards it.
        /// </summary>
        protected void ContextMenuItemControl_DragStart(object sender, MouseButtonEventArgs e)
        {
            _treeviewDragStartPoint = e.GetPosition(null);
            FrameworkElement fwe = sender as FrameworkElement;
            ContextMenuItemControlVM ptmpo = fwe.DataContext as ContextMenuItemControlVM;
            _treeviewDraggedItemData = ptmpo.IsMovable ? ptmpo : null;
            if (_treeviewDraggedItemData != null)
            {
                TreeviewItemAdorner.Width = fwe.ActualWidth;
                TreeviewItemAdorner.DataContext = ptmpo;
                
                //from top left corner of mainwindow
                Point point = fwe.TransformToAncestor(this).Transform(new Point(0, 0));
                TreeviewItemAdorner.Margin = new Thickness(point.X, point.Y, 0, 0);

                HintManager.Current.HideTooltipsByType(HintControlVM.TooltipContents.ContextMenuDragHint);
                ContextMenuRefreshAllAction cmaction = new ContextMenuRefreshAllAction(ContextMenuActionBase.MenuActions.MenuMove
                    , ptmpo.ToContextMenuItemInfo(), ViewModel.SelectedContextMenu.ToContextMenuInfo(), ConfigurationManager.Current.User.Commands);
                UndoRedoContextMenuManager.Current.AddAction(cmaction);
            }
        }

        /// <summary>
        /// A drag starts only with the left button held, no drag already running, and movement past
        /// the system minimum on either axis. Example with a threshold of 4: a start of (100,100)
        /// and a current point of (103,106) give a Y difference of 6 &gt; 4, so the drag starts.
        /// </summary>
        protected void TreeViewContextMenu_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !IsTreeviewItemDragged)
            {
                Point position = e.GetPosition(null);
                if (Math.Abs(position.X - _treeviewDragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - _treeviewDragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartContextMenuItemDrag(e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Each tree item offers three drop zones: the item grid itself (inside), a thin grid
        /// before it and a thin grid after it. Each handler maps its zone to a move kind.
        /// </summary>
        private void TreeviewItem_DragEnter(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragEnter(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveInside);
        }

        private void TreeviewItemBefore_DragEnter(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragEnter(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
        }

        private void TreeviewItemAfter_DragEnter(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragEnter(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
        }

        /// <summary>
        /// The matching leave handlers reset the highlight for the same three zones.
        /// </summary>
        private void TreeviewItem_DragLeave(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragLeave(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveInside);
        }

        private void TreeviewItemBefore_DragLeave(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragLeave(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
        }

        private void TreeviewItemAfter_DragLeave(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragLeave(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
        }

        /// <summary>
        /// Accepts only data that carries a ContextMenuItemControlVM and sets the cursor
        /// explicitly. Marking the event handled keeps enclosing elements from overriding the
        /// effect.
        /// </summary>
        private void TreeviewItem_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            ContextMenuItemControlVM tmpdragitem = e.Data.GetData(typeof(ContextMenuItemControlVM)) as ContextMenuItemControlVM;
            if (tmpdragitem == null)
            {
                e.Effects = DragDropEffects.None;
                Mouse.SetCursor(Cursors.No);
            }
            else
            {
                e.Effects = DragDropEffects.Move;
                Mouse.SetCursor(Cursors.Hand);
            }
        }

        /// <summary>
        /// The highlight is reset before the move runs, so the zone looks normal again whatever the
        /// move does. The before and after zones follow the same order.
        /// </summary>
        private void TreeviewItem_Drop(object sender, DragEventArgs e)
        {
            Grid overGrid = sender as Grid;
            if (overGrid == null)
            {
                return;
            }
            DoContextMenuItemDragLeave(overGrid, e, GlobalManager.ContextMenuItemMoves.MoveInside);
            DoContextMenuItemDrop(overGrid, e, GlobalManager.ContextMenuItemMoves.MoveInside);
        }

        private void TreeviewItemBefore_Drop(object sender, DragEventArgs e)
        {
            Grid overGrid = sender as Grid;
            if (overGrid == null)
            {
                return;
            }
            DoContextMenuItemDragLeave(overGrid, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
            DoContextMenuItemDrop(overGrid, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
        }

        private void TreeviewItemAfter_Drop(object sender, DragEventArgs e)
        {
            Grid overGrid = sender as Grid;
            if (overGrid == null)
            {
                return;
            }
            DoContextMenuItemDragLeave(overGrid, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
            DoContextMenuItemDrop(overGrid, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
        }

        /// <summary>
        /// Looks up the item control by the name "CMenuItem" in the grid's name scope and sets its
        /// roll-over flag. MouseLeave clears the flag the same way.
        /// </summary>
        private void TreeviewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid overGrid = sender as Grid;
            if (overGrid == null)
            {
                return;
            }
            ContextMenuItemControl imtc = overGrid.FindName("CMenuItem")  as ContextMenuItemControl; ;
            if (imtc == null)
            {
                return;
            }
            imtc.ViewModel.IsRollOver = true;
        }

        private void TreeviewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid overGrid = sender as Grid;
            if (overGrid == null)
            {
                return;
            }
            ContextMenuItemControl imtc = overGrid.FindName("CMenuItem") as ContextMenuItemControl; ;
            if (imtc == null)
            {
                return;
            }
            imtc.ViewModel.IsRollOver = false;
        }

        /// <summary>
        /// Any drop that reaches the window hides the adorner and the drag help. If the pending
        /// MenuMove action is not in the Achieved state, it is discarded, which also covers drops
        /// outside any valid target.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            TreeviewItemAdorner.Visibility = System.Windows.Visibility.Collapsed;
            if (ViewModel != null)
            {
                ViewModel.IsContextMenuDragAndDropHelpVisible = false;
            }
            ContextMenuActionBase cma = UndoRedoContextMenuManager.Current.GetLastActionByType(ContextMenuActionBase.MenuActions.MenuMove);
            if (cma != null && cma.ActionState != UndoRedoActionBase.ActionStates.Achieved)
            {
                cma.Discard();
            }
        }

        /// <summary>
        /// Opens the button's own context menu to its right. Marking the click handled stops it
        /// from going further up.
        /// </summary>
        private void ButtonCommanAction_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button; ;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Right;
            button.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// The clicked element's DataContext must be a CommandActions value; it is forwarded to the
        /// selected command.
        /// </summary>
        private void CommandActionItem_MouseUp(object sender, RoutedEventArgs e)
        {
            CommandEditorVM.CommandActions cmda = (CommandEditorVM.CommandActions)(sender as FrameworkElement).DataContext;
            ViewModel.SelectedCommand.HandleCommandAction(cmda);
        }

        private void ButAddOperation_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null || ViewModel.SelectedCommand == null)
            {
                return;
            }
            ViewModel.SelectedCommand.HandleCommandAction(CommandEditorVM.CommandActions.AddOperator);
        }

        /// <summary>
        /// A new tree selection loads the matching command into the editor. A null or non-item
        /// value makes SetSelectedMenuItem return false and change nothing.
        /// </summary>
        private void TreeViewContextMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ContextMenuItemControlVM tmps = e.NewValue as ContextMenuItemControlVM;
            SetSelectedMenuItem(tmps);
        }

        /// <summary>
        /// The menu preview is visible only while the mouse is over the tree; MouseLeave hides it
        /// again.
        /// </summary>
        private void TreeViewContextMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.IsContextMenuPreviewVisible = true;
        }

        private void TreeViewContextMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.IsContextMenuPreviewVisible = false;
        }

        /// <summary>
        /// Collapses the info panel and undoes the last menu action. The restored state reaches
        /// this window through UndoRedoContextMenuManager_ContextMenuRefresh when the manager
        /// raises ContextMenuRefresh.
        /// </summary>
        private void ContextMenuActionUndo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsContextMenuActionInfoPanelExpanded = false;
            UndoRedoContextMenuManager.Current.UndoAction();
        }

        private void ButContextMenuActionClosePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsContextMenuActionInfoPanelExpanded = false;
        }

        /// <summary>
        /// Restores the editor to an undo snapshot. The snapshot's commands are reconciled with the
        /// in-memory ones by Id, skipping empty Ids. Commands missing now are appended, and
        /// commands that are not in the snapshot are removed. Example: snapshot {A,B} and current
        /// {B,C} become {B,A}. The operation statistics are reduced by the affected operation
        /// counts. The editor is then rebuilt on the snapshot's menu and marked unsaved, and the
        /// item named by the action, if any, is selected again.
        /// </summary>
        private void UndoRedoContextMenuManager_ContextMenuRefresh(object sender, Ixviro.Core.Utils.EventArgs<IContextMenuRefreshAction> e)
        {
            if (e.Value == null)
            {
                return;
            }

            ContextMenuInfo cmi = e.Value.GetContextMenuInfo();

            IList<CommandInfo> srcCommands = e.Value.GetCommands();
            IList<CommandInfo> listcommand = new List<CommandInfo>();
            foreach (CommandInfo srcc in srcCommands)
            {
                if (srcc.Id == Guid.Empty)
                {
                    //empty command
                    continue;
                }


                // A command is restored only if no in-memory command has its Id, so commands that
                // are already present are never duplicated.
                if (ConfigurationManager.Current.User.Commands.Where<CommandInfo>(c => c.Id == srcc.Id).Count() == 0)
                {
                    listcommand.Add(srcc);
                }
            }

            foreach (CommandInfo ci in listcommand)
            {
                ConfigurationManager.Current.User.Commands.Add(ci);
                ApplicationStatistics.Editor.OperationRemovedCount -= (UInt32)ci.Operations.Count;
            }

            // Removals are collected first and applied after the loop, because the loop enumerates
            // the same collection they are removed from.
            IList<CommandInfo> listcommand2 = new List<CommandInfo>();
            foreach (CommandInfo actualc in ConfigurationManager.Current.User.Commands)
            {
                if (actualc.Id == Guid.Empty)
                {
                    //empty command
                    continue;
                }


                if (srcCommands.Where<CommandInfo>(c => c.Id == actualc.Id).Count() == 0)
                {
                    listcommand2.Add(actualc);
                }
            }
            foreach (CommandInfo ci in listcommand2)
            {
                ConfigurationManager.Current.User.Commands.Remove(ci);
                ApplicationStatistics.Editor.OperationCreatedCount -= (UInt32)ci.Operations.Count;
            }
            Initialize(cmi);
            ViewModel.HasUnsavedChanges = true;

            IContextMenuItemAction vmValue = e.Value as IContextMenuItemAction;
            if (vmValue != null)
            {
                ContextMenuItemInfo mitem = vmValue.GetContextMenuItemInfo();
                if (mitem == null)
                {
                    return;
                }
                ContextMenuItemControlVM item = null ;
                // Items with a command are found again by CommandId; items without one are matched
                // by Label against InternalLabel. The first match wins, and no match leaves the
                // selection unchanged.
                if (mitem.CommandId != Guid.Empty)
                {
                    item = ViewModel.SelectedContextMenu.FindItemsByPredicate(i => i.CommandId == mitem.CommandId).FirstOrDefault<ContextMenuItemControlVM>();
                }
                else
                {
                    item = ViewModel.SelectedContextMenu.FindItemsByPredicate(i => i.Label == mitem.InternalLabel).FirstOrDefault<ContextMenuItemControlVM>();
                }
                if (item == null)
                {
                    return;
                }

                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Collapses the info panel and undoes the last command action. The result arrives through
        /// UndoRedoCommandManager_CommandRefresh.
        /// </summary>
        private void CommandActionUndo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsCommandActionInfoPanelExpanded = false;
            UndoRedoCommandManager.Current.UndoAction();
        }

        /// <summary>
        /// Replaces the first command whose Id matches the restored one, by index, and reloads the
        /// editor with it. When nothing matches, the list is untouched but the editor is still
        /// marked unsaved.
        /// </summary>
        private void UndoRedoCommandManager_CommandRefresh(object sender, Ixviro.Core.Utils.EventArgs<ICommandRefreshAction> e)
        {
            if (e.Value == null)
            {
                return;
            }
            CommandInfo ciValue = e.Value.GetCommandInfo();
                for (int idx = 0; idx < ConfigurationManager.Current.User.Commands.Count; idx++)
                {
                    if (ConfigurationManager.Current.User.Commands[idx].Id == ciValue.Id)
                    {
                        ConfigurationManager.Current.User.Commands[idx] = ciValue;
                        ViewModel.SelectedCommand.Load(ciValue);
                        break;
                    }
                }
            ViewModel.HasUnsavedChanges = true;
        }

        private void ButCommandActionClosePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsCommandActionInfoPanelExpanded = false;
        }

        /// <summary>
        /// Keeps the menu width 33 below the grid width; for example, a 300-wide grid gives 267.
        /// </summary>
        private void ContextMenuGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel == null || ViewModel.SelectedContextMenu == null)
            {
                return;
            }

            ViewModel.SelectedContextMenu.Width = ContextMenuGrid.ActualWidth - 33;
        }

        private void ButValidate_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges();
        }

        /// <summary>
        /// After confirmation, the configuration is reloaded and the editor is rebuilt. Initialize
        /// is called without an argument, so the editor returns to the user's first menu.
        /// </summary>
        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Translator.GetString("Editor_CancelChangesWarningMessage")
                , Translator.GetString("Editor_CancelChangesWarningTitle")
                , MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                ConfigurationManager.Current.Reload();
                Initialize();
            }
        }


        /// <summary>
        /// Dispatches on the item's Tag as a string. Adding "" turns a null Tag into an empty
        /// string, which falls to the default branch and shows a message built from the
        /// DataContext.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            IHostApplication host = Application.Current as IHostApplication;
            MenuItem currentItem = sender as MenuItem;
            if (currentItem == null)
            {
                return;
            }

            string command = currentItem.Tag + "";
            switch (command)
            {
                case "Preferences":
                    host.ShowModalUserPreferences();
                    break;
                case "Quit":
                    host.Quit();
                    break;
                case "Survey":
                    host.ShowModalSurvey();
                    break;
                case "Feedback":
                    host.ShowModalFeedback();
                    break;
                case "About":
                    host.ShowModalAboutWindow();
                    break;
                case "MyAccount":
                    host.ShowMyAccountWindow();
                    break;
                case "MyLicence":
                    host.ShowMyLicenceWindow();
                    break;
                default:
                    MessageBox.Show("action " + currentItem.DataContext + " pas encore implémentée");
                    break;
            }
        }

        /// <summary>
        /// The clicked element's DataContext is a menu-item action, which is applied to the menu's
        /// currently selected item.
        /// </summary>
        private void CommandEditorMenuAction_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenuItemControlVM.ContextMenuItemActions action = (ContextMenuItemControlVM.ContextMenuItemActions)(sender as FrameworkElement).DataContext;

            if (ViewModel != null && ViewModel.SelectedContextMenu != null)
            {
                ViewModel.SelectedContextMenu.GetSelectedItem().HandleAction(action);
            }
        }

        private void IxviroLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The home page's new-menu request adds a sub-item directly under the root item.
        /// </summary>
        private void HomePageControl_NewMenuRequest(object sender, EventArgs e)
        {
            if (ViewModel != null && ViewModel.SelectedContextMenu != null && ViewModel.SelectedContextMenu.RootItem != null)
            {
                ViewModel.SelectedContextMenu.RootItem.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.AddSubItem);
            }
        }

        #region private context menu item support method
        /// <summary>
        /// DragDrop.DoDragDrop blocks until the drag ends, so the GiveFeedback handler and the
        /// dragging flag are in place only for the duration of this drag. The data object wraps the
        /// view model, which the drag-over and drop handlers read back with GetData.
        /// </summary>
        protected void StartContextMenuItemDrag(MouseEventArgs e)
        {
            if (_treeviewDraggedItemData == null)
            {
                return;
            }


            GiveFeedbackEventHandler fb_Feedback = new GiveFeedbackEventHandler(TreeViewContextMenu_GiveFeedback);
            TreeViewContextMenu.GiveFeedback += fb_Feedback;

            IsTreeviewItemDragged = true;
            DataObject dataObj = new DataObject(_treeviewDraggedItemData);
            DragDrop.DoDragDrop(TreeViewContextMenu, dataObj, DragDropEffects.Move);

            TreeViewContextMenu.GiveFeedback -= fb_Feedback;
            IsTreeviewItemDragged = false;
        }

        /// <summary>
        /// Performs the move. When MoveContextMenuItem returns true, the pending MenuMove undo
        /// action is committed; otherwise it is discarded. The dropped item is then selected and
        /// reported as updated. The drag state and the adorner are cleared in every case, including
        /// when the data or target is missing.
        /// </summary>
        protected void DoContextMenuItemDrop(FrameworkElement sender, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            ContextMenuItemControlVM droppedData = e.Data.GetData(typeof(ContextMenuItemControlVM)) as ContextMenuItemControlVM;
            ContextMenuItemControlVM target = sender.DataContext as ContextMenuItemControlVM;
            if (droppedData != null && target != null)
            {
                bool moveChildrens = GlobalManager.MoveContextMenuItem(droppedData, target, move);
                droppedData.IsSelected = true;

                ContextMenuActionBase cma = UndoRedoContextMenuManager.Current.GetLastActionByType(ContextMenuActionBase.MenuActions.MenuMove);
                if (cma != null)
                {
                    if (moveChildrens)
                    {
                        cma.Commit();
                    }
                    else
                    {
                        cma.Discard();
                    }
                }

                ViewModel.SelectedContextMenu.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemUpdate, droppedData);
            }
            _treeviewDraggedItemData = null;
            IsTreeviewItemDragged = false;
            TreeviewItemAdorner.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Highlights a zone only when GlobalManager allows the move. For MoveBefore, only the
        /// first child of a parent is highlighted, and items without a parent are highlighted too.
        /// The grid's first child is expected to be a Rectangle. Outer zones grow to 30 high while
        /// highlighted; the leave handler sets them back to 7.
        /// </summary>
        protected void DoContextMenuItemDragEnter(Grid overItem, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            if (overItem == null)
            {
                return;
            }
            if (IsContextMenuItemMoveAvailable(overItem, e, move))
            {
                ContextMenuItemControlVM overItemVm = overItem.DataContext as ContextMenuItemControlVM;
                if (move == GlobalManager.ContextMenuItemMoves.MoveBefore && overItemVm.Parent != null && overItemVm.Parent.Items[0].Id != overItemVm.Id)
                {
                    return;
                }
                //highlight target only if moving is detected
                Rectangle r = (overItem.Children[0] as Rectangle);
                if (move == GlobalManager.ContextMenuItemMoves.MoveInside)
                {
                    r.Style = FindResource("TreeviewItemInnerPlaceHolderStyle") as Style;
                }
                else
                {
                    r.Style = FindResource("TreeviewItemOuterPlaceHolderStyle") as Style;
                    overItem.Height = 30;
                }
            }
        }

        /// <summary>
        /// Resets the style, and for outer zones the height, whether or not the zone was
        /// highlighted.
        /// </summary>
        protected void DoContextMenuItemDragLeave(Grid overItem, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            if (overItem == null)
            {
                return;
            }
            Rectangle r = (overItem.Children[0] as Rectangle);
            if (move == GlobalManager.ContextMenuItemMoves.MoveInside)
            {
                r.Style = FindResource("TreeviewItemNoInnerPlaceHolderStyle") as Style;
            }
            else
            {
                r.Style = FindResource("TreeviewItemNoOuterPlaceHolderStyle") as Style;
                overItem.Height = 7;
            }
        }

        /// <summary>
        /// droppedData is null when the drag carries no menu item; the decision is left to
        /// GlobalManager.IsContextMenuMoveAvailable.
        /// </summary>
        protected bool IsContextMenuItemMoveAvailable(FrameworkElement sender, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            ContextMenuItemControlVM droppedData = e.Data.GetData(typeof(ContextMenuItemControlVM)) as ContextMenuItemControlVM;
            ContextMenuItemControlVM target = sender.DataContext as ContextMenuItemControlVM;

            return GlobalManager.IsContextMenuMoveAvailable(droppedData, target, move);
        }
        #endregion

        #region IHelpPanelHost members
        /// <summary>
        /// The HTML is passed through a UTF-8 encode and decode before display. With a non-null
        /// control, the panel is centered on the window in screen coordinates. Example: a window at
        /// screen (200,100), 1000×800, with a 600×500 panel gives X = 200 + 200 = 400 and Y = 100 +
        /// 150 = 250. Math.Round rounds halves to even, so 200.5 becomes 200. With a null control,
        /// the previous X and Y are kept.
        /// </summary>
        public void ShowHelpPanel(System.Windows.UIElement control, string html, int width, int height)
        {
            string content = System.Text.UTF8Encoding.UTF8.GetString(System.Text.UTF8Encoding.UTF8.GetBytes(html));
            HelpBox.ViewModel.IsVisible = true;
            HelpBox.ViewModel.Html = content;
            HelpBox.ViewModel.Width = width;
            HelpBox.ViewModel.Height = height;
            if (control != null)
            {
                Point ph = this.PointToScreen(new Point(0, 0));
                var x = ph.X + Math.Round((this.ActualWidth - HelpBox.ViewModel.Width) / 2);
                var y = ph.Y + Math.Round((this.ActualHeight - HelpBox.ViewModel.Height) / 2);
                HelpBox.ViewModel.X = x;
                HelpBox.ViewModel.Y = y;
            }
        }

        /// <summary>
        /// Hides the help panel and resets its size and position to zero.
        /// </summary>
        public void HideHelpPanel()
        {
            HelpBox.ViewModel.IsVisible = false;
            HelpBox.ViewModel.Width = 0;
            HelpBox.ViewModel.Height = 0;
            HelpBox.ViewModel.X = 0;
            HelpBox.ViewModel.Y = 0;
        }

        /// <summary>
        /// Internal links in the help content are opened through the host with no anchor control;
        /// empty link values are ignored.
        /// </summary>
        private void HelpBox_InternalLinkRequest(object sender, Ixviro.Core.Utils.EventArgs<string> e)
        {
            IHostApplication host = Application.Current as IHostApplication;
            if (host != null && e != null && !string.IsNullOrEmpty(e.Value))
            {
                host.ShowHelpPanel(null, e.Value);
            } 
        }
        #endregion

        /// <summary>
        /// The containers are assigned again on every call, so the shared HintManager places hints
        /// in this window's HintContainer.
        /// </summary>
        public void ShowHint(HintControlVM vm)
        {
            HintManager.Current.TooltipContainer = HintContainer;
            HintManager.Current.MainContainer = this;
            HintControl hc = new HintControl(vm);

            HintManager.Current.ShowTooltip(hc);
        }

        /// <summary>
        /// Returns when a tour is already shown, or when noTour is set and this is not the first
        /// display. A first display begins with an after-install or after-update step. Unless
        /// noTour is set, a walkthrough follows: tree, sample menu, summary, two tabs, save, end.
        /// Example: first display, isUpdate false, noTour true gives only the after-install step.
        /// Modal mode is suspended and remembered for the tour's end.
        /// </summary>
        public void ShowQuickStartTour(bool isFirstDisplay, bool isUpdate, bool noTour)
        {
            if (QuickStartTour != null || (!isFirstDisplay && noTour == true))
            {
                return; //l'affichage de la visite ne doit pas être forcé
            }

            QuickStartTour = new QuickStartTourControl();
            QuickStartTour.ViewModel.ContainerControl = MainBox;
            QuickStartTour.ViewModel.HighlightAnimationCompleted += QuickStart_HighlightAnimationCompleted;
            QuickStartTour.ViewModel.CultureChanged += QuickStart_CultureChanged;
            QuickStartTour.ViewModel.TourEnd += QuickStart_TourEnd;
            if (ViewModel.IsInModalMode)
            {
                QuickStartTour.ViewModel.IsPreviousModalMode = true;
                ViewModel.IsInModalMode = false;
            }

            if (isFirstDisplay)
            {
                if (isUpdate)
                {
                    QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.AfterUpdate));
                }
                else
                {
                    QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.AfterInstall));
                }
            }

            if (noTour == false)
            {
                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(TreeViewContextMenu, QuickStartTourControlVM.QuickStartTourStep.StepTypes.ContextMenuTree));
                //>Fake menu section
                CommandInfo ncmd = new CommandInfo() { Label = "OperationTitle_Resize", IsLabelLocalized = true, SingleFileOutputOptions = new OutputInfo { OutputMode = OutputInfo.OutputModes.Replace, NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.GlobalDirectory, DirectoryPath = @".\Cooltweak" } } ,
                                               MultipleFileOutputOptions = new OutputInfo { OutputMode = OutputInfo.OutputModes.Replace, NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.GlobalDirectory, DirectoryPath = @".\Cooltweak" } } };
                ResizeOperationInfo ndimensions = new ResizeOperationInfo() { Width = new DimensionInfo("Width", 500, SizeUnits.Pixel), Height = new DimensionInfo("Height", 500, SizeUnits.Pixel), ParameterMode = OperationParametersDefinitionModes.UseCommand };
                ncmd.Operations.Add(ndimensions);
                _quickStartTourFakeMenu = GlobalManager.AddNewContextMenuChild(ViewModel.SelectedContextMenu.RootItem, "MenuItemTemplate_ImageResizeLive", true, ncmd);
                // The sample item is moved before the root's first child, so RootItem.Items[0]
                // refers to it when QuickStart_HighlightAnimationCompleted selects that index.
                GlobalManager.MoveContextMenuItem(_quickStartTourFakeMenu, ViewModel.SelectedContextMenu.RootItem.Items[0], GlobalManager.ContextMenuItemMoves.MoveBefore);
                if (TreeViewContextMenu.HasItems)
                {
                    // ContainerFromIndex returns null for containers that have not been generated
                    // yet; in that case the select-menu step is left out of the tour.
                    TreeViewItem parent = TreeViewContextMenu.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                    if (parent != null && parent.HasItems)
                    {
                        TreeViewItem selected = parent.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                        if (selected != null)
                        {
                            QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(selected, QuickStartTourControlVM.QuickStartTourStep.StepTypes.ContextMenuTreeSelectMenu));
                        }
                    }
                }
                //<Fake menu section

                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(CommandSummaryBox, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorSummary));
                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(CommandTabControlBox, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorTabActions));
                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(CommandTabControlBox, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorTabOutput));
                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(EditorSaveCancelButtonsArea, QuickStartTourControlVM.QuickStartTourStep.StepTypes.SaveChanges));
                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TourEnd));
            }

            // The tour control is added to the container and made visible before Start runs.
            QuickStartTourContainer.Children.Add(QuickStartTour);
            QuickStartTourContainer.Visibility = Visibility.Visible;

            QuickStartTour.ViewModel.Start();
        }

        /// <summary>
        /// Cleans up after a tour: deletes the sample item, unsubscribes from the tour's events,
        /// empties and hides the container and selects the root item. Modal mode is restored if it
        /// was held off during the tour. QuickStartTour is cleared even when the sender is not a
        /// tour view model.
        /// </summary>
        private void QuickStart_TourEnd(object sender, EventArgs e)
        {
            bool showModal = false;
            QuickStartTourControlVM vm = sender as QuickStartTourControlVM;
            if (vm != null)
            {
                if (vm.IsPreviousModalMode)
                {
                    showModal = true;
                }
                if (_quickStartTourFakeMenu != null)
                {
                    GlobalManager.DeleteContextMenuItem(_quickStartTourFakeMenu);
                }
                vm.HighlightAnimationCompleted -= QuickStart_HighlightAnimationCompleted;
                vm.CultureChanged -= QuickStart_CultureChanged;
                vm.TourEnd -= QuickStart_TourEnd;
                QuickStartTourContainer.Children.Clear();
                QuickStartTourContainer.Visibility = Visibility.Collapsed;
                SetSelectedMenuItem(ViewModel.SelectedContextMenu.RootItem);
            }
            QuickStartTour = null;

            if (showModal)
            {
                ViewModel.IsInModalMode = true;
            }
        }

        /// <summary>
        /// Applies the culture chosen in the tour: it updates the preferences, the UI culture and
        /// the tour's own text. The statistics flag is set only when the culture name differs from
        /// the previous one, or when there was none. The preferences are saved on every call.
        /// </summary>
        private void QuickStart_CultureChanged(object sender, Ixviro.Core.Utils.EventArgs<System.Globalization.CultureInfo> e)
        {
            ILocalizedApplication ila = Application.Current as ILocalizedApplication;
            if (ila == null)
            {
                return;
            }
            System.Globalization.CultureInfo previousCulture = ConfigurationManager.Current.User.Preferences.Culture;
            ConfigurationManager.Current.User.Preferences.Culture = e.Value;
            ila.UpdateUiCulture(e.Value);

            QuickStartTourControlVM vm = sender as QuickStartTourControlVM;
            if (vm != null)
            {
                vm.Update(e.Value);
            }

            if (previousCulture == null || e.Value.ToString() != previousCulture.ToString())
            {
                ApplicationStatistics.Editor.UICultureChanged = true;
            }
            ConfigurationManager.Current.SaveUserPreferences(ConfigurationManager.Current.User.Preferences);
        }

        /// <summary>
        /// Runs side effects after a step's highlight animation: it selects the sample item,
        /// switches to the output tab, or shows the save buttons as active while remembering the
        /// previous dirty flag. The TourEnd step restores that flag and selects the root item
        /// again.
        /// </summary>
        private void QuickStart_HighlightAnimationCompleted(object sender, EventArgs e)
        {
            QuickStartTourControlVM vm = sender as QuickStartTourControlVM;

            if (vm == null)
            {
                return;
            }

            switch (vm.SelectedStep.StepType)
            {
                case QuickStartTourControlVM.QuickStartTourStep.StepTypes.ContextMenuTreeSelectMenu:
                    ContextMenuItemControlVM m = ViewModel.SelectedContextMenu.RootItem.Items[0];
                    SetSelectedMenuItem(m);
                    break;

                case QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorTabOutput:
                    ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
                    break;

                case QuickStartTourControlVM.QuickStartTourStep.StepTypes.SaveChanges:
                    vm.HasPreviousUnsavedChanges = ViewModel.HasUnsavedChanges;
                    ViewModel.HasUnsavedChanges = true;
                    break;

                case QuickStartTourControlVM.QuickStartTourStep.StepTypes.TourEnd:
                    SetSelectedMenuItem(ViewModel.SelectedContextMenu.RootItem);
                    ViewModel.HasUnsavedChanges = vm.HasPreviousUnsavedChanges;
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the item's command was found, whether it was already loaded or
        /// loaded now. Items without a command get an empty editor and return false. A command Id
        /// missing from the user commands also returns false and leaves the previous command
        /// loaded, though ContextMenuItem is already updated.
        /// </summary>
        protected bool SetSelectedMenuItem(ContextMenuItemControlVM menuItem)
        {
            if (menuItem == null || ViewModel == null)
            {
                return false;
            }
            // IsSelected is set only when it is still false, so a call that comes from the tree's
            // own selection change does not set it again.
            if (menuItem.IsSelected == false)
            {
                menuItem.IsSelected = true;
            }

            ViewModel.SelectedCommand.ContextMenuItem = menuItem;
            if (ConfigurationManager.Current.User != null)
            {
                if (menuItem.HasCommand)
                {
                    CommandInfo command = ConfigurationManager.Current.User.Commands.Where(c => c.Id == menuItem.CommandId).FirstOrDefault();
                    if (command != null)
                    {
                        // The same command is already loaded, so the editor is not reloaded.
                        if (ViewModel.SelectedCommand.CommandId == command.Id)
                        {
                            return true;
                        }
                        ViewModel.SelectedCommand.Load(command);
                        return true;
                    }
                }
                else
                {
                    ViewModel.SelectedCommand.LoadEmptyCommand();
                }
            }
            return false;
        }

        #region local methods
        /// <summary>
        /// Returns the element's DataContext as T. It returns null for a null element, for elements
        /// that are not FrameworkElements, and for contexts of any other type.
        /// </summary>
        private T GetInputElementCastedDataContext<T>(IInputElement elt) where T : class
        {
            if (elt == null)
            {
                return null;
            }

            FrameworkElement f =  elt as FrameworkElement;
            if (f == null)
            {
                return null;
            }

            return f.DataContext as T;
        }
        #endregion
    }
}
