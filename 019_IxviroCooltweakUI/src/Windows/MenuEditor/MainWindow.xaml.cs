using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Ixviro.Core.Data;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Web.Requests.V3;

namespace Ixviro.Cooltweak.UI.Windows.MenuEditor
{
    /// <summary>
    /// Editor main window.
    /// </summary>
    public partial class MainWindow : Window, IEditorWindow, IHelpPanelHost
    {
        /// <summary>
        /// In place help box.
        /// </summary>
        private HelpWindow _helpbox;

        /// <summary>
        /// Tree view drag start point.
        /// </summary>
        private Point _treeviewDragStartPoint;

        /// <summary>
        /// Dragged menu item.
        /// </summary>
        private ContextMenuItemControlVM _treeviewDraggedItemData;

        /// <summary>
        /// Last time a control key went down.
        /// </summary>
        private DateTime? _lastCtrlKeyDown;

        /// <summary>
        /// Temporary menu used during the quick start tour.
        /// </summary>
        private ContextMenuItemControlVM _quickStartTourFakeMenu;

        /// <summary>
        /// Main view modal.
        /// </summary>
        public MainWindowVM ViewModel
        {
            get { return DataContext as MainWindowVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Gets the in place help box.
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

        /// <summary>
        /// Are-y we dragging.
        /// </summary>
        public bool IsTreeviewItemDragged { get; protected set; }

        /// <summary>
        /// Gets quick start tour for first start.
        /// </summary>
        private QuickStartTourControl QuickStartTour { get; set; }

        /// <summary>
        /// Gets the host editor view model.
        /// </summary>
        public IEditorWindowVM EditorViewModel { get { return ViewModel; } }

        /// <summary>
        /// Gets the display color picker.
        /// </summary>
        public ColorPickerBox ColorPicker { get { return ModalColorPicker; } }

        /// <summary>
        /// Gets the display font picker.
        /// </summary>
        public FontPickerBox FontPicker { get { return ModalFontPicker; } }

        /// <summary>
        /// Gets tweak picker.
        /// </summary>
        public TweakPickerBox TweakPicker { get { return ModalTweakPicker; } }

        /// <summary>
        /// Gets user preferences box.
        /// </summary>
        public UserPreferencesBox UserPreferences { get { return ModalUserPreferences; } }

        /// <summary>
        /// Gets network checker.
        /// </summary>
        public NetworkCheckerBox NetworkChecker { get { return ModalNetworkChecker; } }

        /// <summary>
        /// Gets the physical window.
        /// </summary>
        public Window PhysicalWindow { get { return this; } }

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            // Construction holds the application initializer lock so that XAML loading never runs
            // at the same time as other application start-up work guarded by the same lock; only
            // InitializeComponent and its perf trace sit inside it.
            lock (ApplicationBase.AppInitializerSyncLock)
            {
                #region [ - Tracing - ]

                var trace = Tracer.StartPerfTrace("MainWindow");

                #endregion

                InitializeComponent();

                #region [ - Tracing - ]

                Tracer.TracePerf(trace);

                #endregion
            }

            // Initialize runs after InitializeComponent because it reads TreeViewContextMenu and
            // ContextMenuGrid, which exist only once the XAML tree is built.
            Initialize();

            HelpBox.ViewModel.InternalLinkRequest += HelpBox_InternalLinkRequest;

            // These two subscriptions are made once per window, not in Initialize, so
            // re-initializing after an undo or a cancel never adds duplicate handlers to the
            // shared managers.
            UndoRedoContextMenuManager.Current.ContextMenuRefresh += UndoRedoContextMenuManager_ContextMenuRefresh;
            UndoRedoCommandManager.Current.CommandRefresh += UndoRedoCommandManager_CommandRefresh;

            ConfigurationManager.UpdateUserSettingsFile(settings =>
            {
                settings.UserApplication.EditorLastUseDate = DateTime.UtcNow;
            }, true, false, "MainWindow");

            // Mouse move is hooked in code rather than XAML so the handler can remove itself after
            // the first move and report user interaction exactly once.
            MouseMove += Window_MouseMove;
        }

        /// <summary>
        /// Initializes window.
        /// </summary>
        /// <param name="contextMenu">Starting context menu.</param>
        public void Initialize(ContextMenuInfo contextMenu = null)
        {
            // Re-initializing tears down the previous view model first: its menu is unloaded and
            // every handler added below is removed, so each Initialize call leaves exactly one
            // subscription of each kind.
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

            // The preview mouse move handler is removed above and added again here, which keeps a
            // single drag-detection handler on the tree view no matter how often Initialize runs.
            TreeViewContextMenu.PreviewMouseMove += TreeViewContextMenu_PreviewMouseMove;
            ViewModel = new MainWindowVM();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.SelectedContextMenuChanged += ViewModel_SelectedContextMenuChanged;
            // A command editor with no command is set before the menu is loaded, so bindings to
            // SelectedCommand always have a target even when nothing is selected yet.
            ViewModel.SelectedCommand = new CommandEditorVM(null);
            
            if (contextMenu == null)
            {
                // With no menu passed, the first user menu is used; if the user has none, the null
                // value is passed on to ContextMenuVM unchanged.
                contextMenu = ConfigurationManager.Current.User.ContextMenus.FirstOrDefault();
            }

            ViewModel.SelectedContextMenu = new ContextMenuVM(contextMenu, ConfigurationManager.Current.User.Commands);
            // The 30 pixels keep the menu narrower than its grid column;
            // ContextMenuGrid_SizeChanged uses 33 for the same purpose, so a 300-pixel column
            // gives 270 here and 267 after a resize.
            ViewModel.SelectedContextMenu.Width = ContextMenuGrid.ActualWidth - 30;
            
            // Loading a menu is not an edit, so the unsaved flag is cleared last, after every
            // setter above that could have raised it.
            ViewModel.HasUnsavedChanges = false;
        }

        /// <summary>
        /// Saves changes.
        /// </summary>
        public void SaveChanges()
        {
            // Settings are read again from the local file and rebuilt from the in-memory
            // configuration, so only the menus and commands lists are replaced and any other part
            // of the file keeps its stored value.
            var userSettings = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true);

            // Retrieving selected context menu.
            var selectedContextMenu = ViewModel.SelectedContextMenu.ToContextMenuInfo();

            // Menus are rebuilt in their current order, with the edited menu replacing the entry
            // that has the same Tag; a menu whose Tag matches no existing entry is not added.
            userSettings.ContextMenus.Clear();

            // Working the selected context menu in.
            var menuIndex = -1;
            foreach (var menu in ConfigurationManager.Current.User.ContextMenus)
            {
                if (menu.Tag == selectedContextMenu.Tag)
                {
                    // One menu is written per menu in memory, so the count so far is the matching
                    // menu's index there.
                    menuIndex = userSettings.ContextMenus.Count;
                    userSettings.ContextMenus.Add(selectedContextMenu);
                }
                else
                {
                    userSettings.ContextMenus.Add(menu);
                }
            }

            // The matching menu is replaced in memory too; when no menu matches, nothing is
            // written.
            if (menuIndex >= 0)
            {
                ConfigurationManager.Current.User.ContextMenus[menuIndex] = selectedContextMenu;
            }

            // Commands are copied whole from the in-memory configuration, so commands added or
            // removed by undo and redo are saved as they now stand.
            userSettings.Commands.Clear();
            foreach (var command in ConfigurationManager.Current.User.Commands)
            {
                userSettings.Commands.Add(command);
            }

            GlobalManager.SaveUserSettings(userSettings);

            // The flag is cleared only after SaveUserSettings returns; if saving throws, changes
            // stay marked as unsaved.
            ViewModel.HasUnsavedChanges = false;
        }

        /// <summary>
        /// Updates application UI culture.
        /// </summary>
        /// <param name="culture">Culture to apply.</param>
        public void UpdateCulture(CultureInfo culture)
        {
            // Changing the culture on the home page alone does not reload the already loaded news,
            // so the list is loaded again in the new language.
            HomePage.ViewModel.Update(culture);

            // Required for refreshing news.
            HomePage.ViewModel.LoadNewsList();
        }

        /// <summary>
        /// Handles main window.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Activating on load brings the editor to the front when it opens, before the host
            // application is told that loading has finished.
            Activate();

            var app = Application.Current as IHostApplication;
            if (app != null)
            {
                app.OnApplicationLoaded();
            }

            // The help window gets its owner only once this window is loaded, which keeps it above
            // the editor and closes it with it.
            HelpBox.Owner = this;
        }

        /// <summary>
        /// Handles window closing.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // While a view model exists, closing is always cancelled and handed to the host
            // application's Quit, so the application decides the shutdown path; a host that is not
            // an IHostApplication lets the window close normally.
            if (ViewModel != null)
            {
                var application = Application.Current as IHostApplication;
                if (application != null)
                {
                    e.Cancel = true;
                    application.Quit();
                }
            }
        }

        /// <summary>
        /// Handles form size changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Content width.
                if (e.WidthChanged)
                {
                    // Width levels switch at 810 pixels of right-panel width: below that the
                    // editor is compact, at 810 or more it uses the wide layout.
                    ViewModel.CurrentCommandEditorWidth = RightPanelPlaceHolder.ActualWidth;
                    ViewModel.EditorWidthLevel = RightPanelPlaceHolder.ActualWidth < 810 ? MainWindowVM.ContentWidthLevels.Compact : MainWindowVM.ContentWidthLevels.Wide;
                }

                // Content height.
                if (e.HeightChanged)
                {
                    // Height levels: above 670 pixels is Wide, above 570 up to 670 is Compact, and
                    // 570 or less is Reduced. For example 600 gives Compact.
                    if (RightPanelPlaceHolder.ActualHeight > 670)
                    {
                        ViewModel.EditorHeightLevel = MainWindowVM.ContentHeightLevels.Wide;
                    }
                    else if (RightPanelPlaceHolder.ActualHeight > 570)
                    {
                        ViewModel.EditorHeightLevel = MainWindowVM.ContentHeightLevels.Compact;
                    }
                    else
                    {
                        ViewModel.EditorHeightLevel = MainWindowVM.ContentHeightLevels.Reduced;
                    }
                }
            }
        }

        /// <summary>
        /// Handles key down action.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Handled event args.</param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Ctrl is not checked on key up. Instead its last press time is stored, and a
                // letter released less than one second later counts as Ctrl plus that letter.
                _lastCtrlKeyDown = DateTime.Now;
            }
        }

        /// <summary>
        /// Handles key up action.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Handled event args.</param>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // The shortcut flag is set only when an action actually runs, so statistics never
            // record a key that did nothing.
            var isKeyboardShortcutUsed = false;

            // Handling CRUD operations by shortcuts.
            var focusedControlDataContext = GetInputElementCastedDataContext<ContextMenuItemControlVM>(Keyboard.FocusedElement);

            switch (e.Key)
            {
                // Save all changes.
                case Key.S:
                    // Ctrl+S saves regardless of focus, while the N, C, X, V and Delete shortcuts
                    // need a focused element whose data context is a menu item.
                    if (_lastCtrlKeyDown != null && DateTime.Now.Subtract(_lastCtrlKeyDown.Value).TotalSeconds < 1)
                    {
                        SaveChanges();
                        isKeyboardShortcutUsed = true;
                    }

                    break;

                // Add menu item or operation.
                case Key.N:
                    // Ctrl+N adds a child under the focused menu item, not a sibling.
                    if (_lastCtrlKeyDown != null && DateTime.Now.Subtract(_lastCtrlKeyDown.Value).TotalSeconds < 1)
                    {
                        if (focusedControlDataContext != null)
                        {
                            focusedControlDataContext.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.AddSubItem);
                            isKeyboardShortcutUsed = true;
                        }
                    }

                    break;

                // Copy, cut or paste menu item or operation.
                case Key.C:
                case Key.X:
                case Key.V:
                    if (_lastCtrlKeyDown != null && DateTime.Now.Subtract(_lastCtrlKeyDown.Value).TotalSeconds < 1)
                    {
                        if (focusedControlDataContext != null)
                        {
                            switch (e.Key)
                            {
                                case Key.C:
                                    focusedControlDataContext.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.Copy);
                                    break;

                                case Key.X:
                                    focusedControlDataContext.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.Cut);
                                    break;

                                case Key.V:
                                    focusedControlDataContext.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.Paste);
                                    break;
                            }

                            isKeyboardShortcutUsed = true;
                        }
                    }

                    break;

                // Delete menu item or operation.
                case Key.Delete:
                    // Delete needs no Ctrl timing, so a lone Delete key release removes the
                    // focused menu item.
                    if (focusedControlDataContext != null)
                    {
                        focusedControlDataContext.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.DeleteItem);
                        isKeyboardShortcutUsed = true;
                    }

                    break;
            }

            if (isKeyboardShortcutUsed)
            {
                #region [ - Report - ]

                ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                {
                    report.MenuEditor.IsKeyboardShortcutUsed = true;
                });

                #endregion
            }
        }

        /// <summary>
        /// Notifies the first user interaction.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // The handler removes itself before reporting, so only the first mouse move in the
            // window's lifetime is reported.
            MouseMove -= Window_MouseMove;
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.NotifyApplicationUserInteraction();
        }

        /// <summary>
        /// Handles view model notifications.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While the tour is running, modal mode is held off: any attempt to enter it is
            // recorded on the tour and reversed, and QuickStart_TourEnd turns it back on
            // afterwards.
            if (QuickStartTour != null)
            {
                switch (e.PropertyName)
                {
                    case "IsInModalMode":
                        if (ViewModel.IsInModalMode)
                        {
                            QuickStartTour.ViewModel.IsPreviousModalMode = true;
                            ViewModel.IsInModalMode = false;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Handles selected menu changes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        protected void ViewModel_SelectedContextMenuChanged(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuVM> e)
        {
            // A null selection leaves the preview on its previous menu instead of clearing it.
            if (e.Value != null)
            {
                ContextMenuPreview.ViewModel.CurrentMenu = e.Value;
            }
        }
        
        /// <summary>
        /// The treeview drag adorner follows around.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The click event info.</param>
        protected void TreeViewContextMenu_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // The Windows Forms cursor position is in screen coordinates, so the window top and
            // the tree view offset are subtracted to get a margin inside the window. When
            // maximized, the window top is taken as 0.
            var pos = System.Windows.Forms.Cursor.Position;
            var s = WindowState == WindowState.Maximized ? 0 : Top;
            var span = TreeViewContextMenu.TransformToAncestor(this).Transform(new Point(0, 0));
            // The extra 35 pixels shift the adorner up from the pointer. For example, with the
            // cursor at screen Y 400, the window top at 100 and the tree at Y 60, the adorner top
            // margin becomes 205.
            var position = pos.Y - (s + span.Y + 35);
            TreeviewItemAdorner.Margin = new Thickness(TreeviewItemAdorner.Margin.Left, position, 0, 0);
            TreeviewItemAdorner.Visibility = Visibility.Visible;
            // Marking feedback as handled keeps the default drag cursor from being applied on top
            // of the adorner's own feedback.
            e.Handled = true;
            if (ViewModel != null)
            {
                ViewModel.IsContextMenuDragAndDropHelpVisible = true;
            }
        }

        /// <summary>
        /// Captures the drag start point.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The click event info.</param>
        protected void ContextMenuItemControl_DragStart(object sender, MouseButtonEventArgs e)
        {
            // The start point is taken relative to the window (null), the same reference
            // TreeViewContextMenu_PreviewMouseMove uses when it measures drag distance.
            _treeviewDragStartPoint = e.GetPosition(null);
            // Retrieve the frameworkelement user has clicked on.
            var element = sender as FrameworkElement;
            var item = element.DataContext as ContextMenuItemControlVM;
            // Items that cannot be moved leave the dragged item null, which makes
            // StartContextMenuItemDrag do nothing.
            _treeviewDraggedItemData = item.IsMovable ? item : null;
            if (_treeviewDraggedItemData != null)
            {
                var offset = element.TransformToAncestor(this).Transform(new Point(0, 0));
                TreeviewItemAdorner.Width = element.ActualWidth;
                TreeviewItemAdorner.Margin = new Thickness(offset.X, offset.Y, 0, 0);
                TreeviewItemAdorner.DataContext = item;
                // A snapshot of the whole menu and the commands is recorded as an undo action
                // before anything moves. The drop later commits it, or discards it when the move
                // fails or the drop lands outside a target.
                var undoRedoContextMenuItemInfo = new ContextMenuRefreshAllAction(ContextMenuActionBase.MenuActions.MenuMove, item.ToContextMenuItemInfo(), ViewModel.SelectedContextMenu.ToContextMenuInfo(), ConfigurationManager.Current.User.Commands);
                UndoRedoContextMenuManager.Current.AddAction(undoRedoContextMenuItemInfo);

                // Cleaning up hint if any.
                HintManager.Current.HideTooltipsByType(HintControlVM.TooltipContents.ContextMenuDragHint);
            }
        }

        /// <summary>
        /// Triggers a drag if the mouse moves.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse event info.</param>
        protected void TreeViewContextMenu_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Get the current mouse position.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(null);
                // A drag starts only after the pointer moves beyond the system's minimum drag
                // distance on either axis, so ordinary clicks still select items.
                if (Math.Abs(mousePos.Y - _treeviewDragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance ||
                    Math.Abs(mousePos.X - _treeviewDragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance)
                {
                    // DoDragDrop blocks until the drop ends, and IsTreeviewItemDragged stops a
                    // second drag from starting during that time.
                    if (!IsTreeviewItemDragged)
                    {
                        // Get the dragged item.
                        StartContextMenuItemDrag(e);
                    }
                }                   
            }
        }

        /// <summary>
        /// Handles a enter on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItem_DragEnter(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragEnter(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveInside);
        }

        /// <summary>
        /// Handles a enter on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItemBefore_DragEnter(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragEnter(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
        }

        /// <summary>
        /// Handles a enter on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItemAfter_DragEnter(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragEnter(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
        }

        /// <summary>
        /// Handles a leave on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItem_DragLeave(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragLeave(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveInside);
        }

        /// <summary>
        /// Handles a leave on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItemBefore_DragLeave(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragLeave(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
        }

        /// <summary>
        /// Handles a leave on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItemAfter_DragLeave(object sender, DragEventArgs e)
        {
            DoContextMenuItemDragLeave(sender as Grid, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
        }

        /// <summary>
        /// Sets the drag over behavior by checking the source and the target data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItem_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            // Only data carrying a menu item view model is accepted; anything else, such as files
            // dragged from outside, shows the no-drop cursor.
            if (!(e.Data.GetData(typeof (ContextMenuItemControlVM)) is ContextMenuItemControlVM))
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
        /// Handles a drop on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItem_Drop(object sender, DragEventArgs e)
        {
            var overItem = sender as Grid;
            if (overItem != null)
            {
                // The highlight is reset before the drop because a drop does not raise DragLeave,
                // and the target strip would otherwise stay expanded at 30 pixels.
                DoContextMenuItemDragLeave(overItem, e, GlobalManager.ContextMenuItemMoves.MoveInside);
                DoContextMenuItemDrop(overItem, e, GlobalManager.ContextMenuItemMoves.MoveInside);
            }
        }

        /// <summary>
        /// Handles a drop on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItemBefore_Drop(object sender, DragEventArgs e)
        {
            var overItem = sender as Grid;
            if (overItem != null)
            {
                DoContextMenuItemDragLeave(overItem, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
                DoContextMenuItemDrop(overItem, e, GlobalManager.ContextMenuItemMoves.MoveBefore);
            }
        }

        /// <summary>
        /// Handles a drop on the drop target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeviewItemAfter_Drop(object sender, DragEventArgs e)
        {
            var overItem = sender as Grid;
            if (overItem != null)
            {
                DoContextMenuItemDragLeave(overItem, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
                DoContextMenuItemDrop(overItem, e, GlobalManager.ContextMenuItemMoves.MoveAfter);
            }
        }

        /// <summary>
        /// Handles context menu item mouse enter.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void TreeviewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                var context = grid.FindName("ItemContainer") as ContextMenuItemControl;
                // The selected item keeps its selected look, so only unselected items get the
                // roll-over state.
                if (context != null && !context.ViewModel.IsSelected)
                {
                    context.ViewModel.IsRollOver = true;
                }

                // Hovering an item hides the whole menu preview, and leaving the item shows it
                // again.
                ViewModel.IsContextMenuPreviewVisible = false;
            }
        }

        /// <summary>
        /// Handles context menu item mouse leave.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void TreeviewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            var frameworkElement = sender as Grid;
            if (frameworkElement != null)
            {
                var context = frameworkElement.FindName("ItemContainer") as ContextMenuItemControl;
                if (context != null)
                {
                    context.ViewModel.IsRollOver = false;
                }

                ViewModel.IsContextMenuPreviewVisible = true;
            }
        }

        /// <summary>
        /// Fixes the drag and drop for some reason.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            // A drop that reaches the window means no item target handled it, so a MenuMove undo
            // action that is still uncommitted is discarded and the adorner is hidden.
            TreeviewItemAdorner.Visibility = Visibility.Collapsed;
            if (ViewModel != null)
            {
                var undoRedoActionBase = UndoRedoContextMenuManager.Current.GetLastActionByType(ContextMenuActionBase.MenuActions.MenuMove);
                if (undoRedoActionBase != null)
                {
                    if (undoRedoActionBase.ActionState != UndoRedoActionBase.ActionStates.Achieved)
                    {
                        undoRedoActionBase.Discard();
                    }
                }

                ViewModel.IsContextMenuDragAndDropHelpVisible = false;                   
            }
        }

        /// <summary>
        /// Opens the command action context menu on the right of the button.
        /// </summary>
        /// <param name="sender">See <see cref="RoutedEventHandler"/>.</param>
        /// <param name="e">See <see cref="RoutedEventArgs"/>.</param>
        private void ButtonCommanAction_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Display context menu.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Right;
            button.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Handles any command editor context menu action.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void CommandActionItem_MouseUp(object sender, RoutedEventArgs e)
        {
            var commandAction = (CommandEditorVM.CommandActions)((FrameworkElement)sender).DataContext;
            ViewModel.SelectedCommand.HandleCommandAction(commandAction);
        }

        /// <summary>
        /// Add operation.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void ButAddOperation_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.SelectedCommand != null)
                {
                    ViewModel.SelectedCommand.HandleCommandAction(CommandEditorVM.CommandActions.AddOperator);
                }
            }
        }

        /// <summary>
        /// Focuses on selected Menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        private void TreeViewContextMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (ViewModel != null)
            {
                var selectedContextMenu = e.NewValue as ContextMenuItemControlVM;
                SetSelectedMenuItem(selectedContextMenu);
                ViewModel.IsContextMenuPreviewVisible = false;
                if (selectedContextMenu != null)
                {
                    selectedContextMenu.IsRollOver = false;
                }
            }
        }

        /// <summary>
        /// Handles treeview enter.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void TreeViewContextMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.IsContextMenuPreviewVisible = true;
            }
        }

        /// <summary>
        /// Handles treeview leave.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void TreeViewContextMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.IsContextMenuPreviewVisible = false;
            }
        }

        /// <summary>
        /// Undo actions.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Mouse button event.</param>
        private void ContextMenuActionUndo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The panel is closed before the undo runs because UndoAction can refresh and reload
            // the whole editor through ContextMenuRefresh.
            ViewModel.IsContextMenuActionInfoPanelExpanded = false;
            UndoRedoContextMenuManager.Current.UndoAction();
        }

        /// <summary>
        /// Close context action panel.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Mouse button event.</param>
        private void ButContextMenuActionClosePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsContextMenuActionInfoPanelExpanded = false;
        }

        /// <summary>
        /// Refreshes context menu.
        /// </summary>
        /// <param name="sender">Action sender.</param>
        /// <param name="e">Action event args.</param>
        private void UndoRedoContextMenuManager_ContextMenuRefresh(object sender, Ixviro.Core.Utils.EventArgs<IContextMenuRefreshAction> e)
        {
            if (e.Value != null)
            {
                // Simple load.
                var menu = e.Value.GetContextMenuInfo();

                // Refresh all follows.
                var commandsNewState = e.Value.GetCommands();
                // Undo and redo restore a full snapshot of the commands. This handler makes the
                // live command list match it by adding missing commands and removing extra ones,
                // skipping commands with an empty Guid in both directions.
                IList<CommandInfo> undoredoCommands = new List<CommandInfo>();

                // Retrieving commands missing from the configuration.
                foreach (var command in commandsNewState)
                {
                    if (ConfigurationManager.Current.User.Commands.Count(i => i.Id == command.Id) == 0 && command.Id != Guid.Empty)
                    {
                        undoredoCommands.Add(command);
                    }
                }

                // Adding without saving.
                foreach (var command in undoredoCommands)
                {
                    ConfigurationManager.Current.User.Commands.Add(command);

                    #region [ - Innovation report implementation - ]

                    // Restoring a command reverses an earlier delete, so the delete statistic is
                    // reduced by the number of operations it held; removing a command below
                    // likewise reverses a creation.
                    ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                    {
                        // Operation delete count.
                        report.MenuEditor.OperationDeleteCount -= command.Operations.Count;
                    });

                    #endregion
                }

                // Deleting commands no longer linked to menu.
                var commandToRemove = new List<CommandInfo>();
                foreach (var command in ConfigurationManager.Current.User.Commands)
                {
                    // A command absent from the snapshot is removed even if another menu still
                    // refers to it, because the snapshot is taken as the complete command list.
                    if (commandsNewState.Count(i => i.Id == command.Id) == 0 && command.Id != Guid.Empty)
                    {
                        commandToRemove.Add(command);
                    }
                }

                foreach (var command in commandToRemove)
                {
                    ConfigurationManager.Current.User.Commands.Remove(command);

                    #region [ - Innovation report implementation - ]

                    ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                    {
                        // Operation create count.
                        report.MenuEditor.OperationCreateCount -= command.Operations.Count;
                    });

                    #endregion
                }

                // Refresh context menu.
                Initialize(menu);
                ViewModel.HasUnsavedChanges = true;

                // Retrieve current mi if in edition mode.
                var action = e.Value as IContextMenuItemAction;

                if (action != null)
                {
                    var mitem = action.GetContextMenuItemInfo();

                    if (mitem != null)
                    {
                        ContextMenuItemControlVM vitem;
                        // An item with a command is found again by its command id. Items without a
                        // command are matched by label, and the first match wins when labels
                        // repeat.
                        if (mitem.CommandId != Guid.Empty)
                        {
                            // Setting selection and command - Works for changing command with command selector.
                            vitem = ViewModel.SelectedContextMenu.FindItemsByPredicate(i => i.CommandId == mitem.CommandId).FirstOrDefault();
                        }
                        else
                        {
                            // Working on label. Going through label editor.
                            vitem = ViewModel.SelectedContextMenu.FindItemsByPredicate(i => i.Label == mitem.InternalLabel).FirstOrDefault();
                        }

                        if (vitem == null)
                        {
                            // The item can no longer be found: nothing to select.
                            return;
                        }

                        vitem.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles any notification in regef to command management system.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event args.</param>
        private void UndoRedoCommandManager_CommandRefresh(object sender, Ixviro.Core.Utils.EventArgs<ICommandRefreshAction> e)
        {
            if (e.Value != null)
            {
                // Simple load.
                var command = e.Value.GetCommandInfo();

                // Retrieving command and overriding.
                for (var i = 0; i < ConfigurationManager.Current.User.Commands.Count; i++)
                {
                    // Only the first command with a matching id is replaced, and the editor is
                    // reloaded from it. If no command matches, the changes are still marked as
                    // unsaved.
                    if (ConfigurationManager.Current.User.Commands[i].Id == command.Id)
                    {
                        // Saving command.
                        ConfigurationManager.Current.User.Commands[i] = command;
                        // Loading view model.
                        ViewModel.SelectedCommand.Load(command);
                        break;
                    }
                }

                ViewModel.HasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Closes command editor information panel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void ButCommandActionClosePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsCommandActionInfoPanelExpanded = false;
        }

        /// <summary>
        /// Undoes the last command action and closes the information panel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void CommandActionUndo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsCommandActionInfoPanelExpanded = false;
            UndoRedoCommandManager.Current.UndoAction();
        }
        
        /// <summary>
        /// Repaints adorner after tree view panel resize.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ContextMenuGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.SelectedContextMenu != null)
                {
                    // Uses 33 pixels where Initialize uses 30, so the menu width changes by 3
                    // pixels on the first resize.
                    ViewModel.SelectedContextMenu.Width = ContextMenuGrid.ActualWidth - 33;
                }
            }
        }

        /// <summary>
        /// Closing window with saving.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The routed event args.</param>
        /// <remarks>Event handler must be set in xaml, it's the only button with default attribute.</remarks>
        private void ButValidate_Click(object sender, RoutedEventArgs e)
        {
            // Saving and refreshing.
            SaveChanges();
        }

        /// <summary>
        /// Cancelling all and relaunching if yes is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The routed event args.</param>
        /// <remarks>Event handler must be set in xaml, it's the only button with cancel attribute.</remarks>
        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Translator.GetString(Strings.CoreEditorCancelReloadQuestionMessage), Translator.GetString(Strings.CoreEditorCancelReloadQuestionTitle), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                // Cancelling reloads the configuration from storage and then rebuilds the editor,
                // which also selects the first menu again.
                ConfigurationManager.Current.Reload();
                Initialize();
            }
        }

        /// <summary>
        /// Handles incoming clicks on Edit menu that requires direct action.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed events event args.</param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Loading main window host app.
                var app = Application.Current as IHostApplication;
                // Menu items are dispatched by their Tag string. Tags without a case show a
                // message built from the item's DataContext, not from its Tag.
                var s = sender as MenuItem;
                if (s != null)
                {
                    var name = Convert.ToString(s.Tag);
                    switch (name)
                    {
                        case "MenuAbout":
                            app.ShowModalAboutWindow();
                            break;

                        case "MenuPreferences":
                            app.ShowModalUserPreferences();
                            break;

                        case "MenuAccount":
                            app.ShowMyAccountWindow();
                            break;

                        case "MenuLicence":
                            app.ShowMyLicenceWindow();
                            break;

                        case "MenuExit":
                            app.Quit();
                            break;

                        case "MenuSurvey":
                            app.ShowModalSurvey();
                            break;

                        case "MenuFeedback":
                            app.ShowModalFeedback();
                            break;

                        default:
                            MessageBox.Show(string.Concat("Unhandled menu action: ", s.DataContext, "."));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles incoming clicks on Edit menu that requires direct action.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed events event args.</param>
        private void CommandEditorMenuAction_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The DataContext of the clicked element is cast directly to an action enum, so the
            // item template must be bound to enum values.
            var action = (ContextMenuItemControlVM.ContextMenuItemActions)((FrameworkElement)sender).DataContext;
            if (ViewModel != null)
            {
                if (ViewModel.SelectedContextMenu != null)
                {
                    // The action applies to whichever tree item is selected at the moment of the
                    // click.
                    ViewModel.SelectedContextMenu.GetSelectedItem().HandleAction(action);
                }
            }
        }

        /// <summary>
        /// Shows in place about window triggered from about panel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void IxviroLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var app = Application.Current as IHostApplication;
            if (app != null)
            {
                app.ShowModalAboutWindow();
            }
        }
        
        /// <summary>
        /// Request for new context menu.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void HomePageControl_NewMenuRequest(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.SelectedContextMenu != null)
                {
                    if (ViewModel.SelectedContextMenu.RootItem != null)
                    {
                        ViewModel.SelectedContextMenu.RootItem.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.AddSubItem);
                    }
                }
            }
        }

        /// <summary>
        /// Forces waiting action abort.
        /// </summary>
        /// <param name="sender">Button object.</param>
        /// <param name="e">Event args.</param>
        private void ButAbortCurrentAction_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.ModalWaitMessageAbortAction != null)
                {
                    ViewModel.ModalWaitMessageAbortAction();
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Initialize a drag operation.
        /// </summary>
        /// <param name="e">The drag event args.</param>
        protected void StartContextMenuItemDrag(MouseEventArgs e)
        {
            if (_treeviewDraggedItemData != null)
            {
                // Feedback is attached only while the drag runs and removed once DoDragDrop
                // returns, so the adorner tracking never outlives a drag.
                var treeviewFeedback = new GiveFeedbackEventHandler(TreeViewContextMenu_GiveFeedback);
                TreeViewContextMenu.GiveFeedback += treeviewFeedback;
                IsTreeviewItemDragged = true;

                var data = new DataObject(_treeviewDraggedItemData);
                DragDrop.DoDragDrop(TreeViewContextMenu, data, DragDropEffects.Move);

                TreeViewContextMenu.GiveFeedback -= treeviewFeedback;
                IsTreeviewItemDragged = false;
                // The drop strips over the items take the mouse only while the flag is set: a
                // drag cancelled or dropped outside the window clears it as well.
                ViewModel.IsContextMenuDragAndDropHelpVisible = false;
            }
        }

        /// <summary>
        /// Handles dropping a menu item onto the treeview. Sets the menu path to be the new item into.
        /// </summary>
        /// <param name="sender">The item the mouse is over.</param>
        /// <param name="e">The drag event args.</param>
        /// <param name="move">Insert position. Before, inside, after.</param>
        protected void DoContextMenuItemDrop(FrameworkElement sender, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            var viewModel = e.Data.GetData(typeof(ContextMenuItemControlVM)) as ContextMenuItemControlVM;
            var overViewModel = sender.DataContext as ContextMenuItemControlVM;

            if (viewModel != null && overViewModel != null)
            {
                // Determine the move type and execute the actual move.
                var moved = GlobalManager.MoveContextMenuItem(viewModel, overViewModel, move);
                // Selecting affected menu.
                viewModel.IsSelected = true;

                // Committing or discarding the undoredo action.
                var undoRedoAction = UndoRedoContextMenuManager.Current.GetLastActionByType(ContextMenuActionBase.MenuActions.MenuMove);
                if (undoRedoAction != null)
                {
                    if (moved)
                    {
                        undoRedoAction.Commit();
                    }
                    else
                    {
                        undoRedoAction.Discard();
                    }
                }

                TreeviewItemAdorner.Visibility = Visibility.Collapsed;
                _treeviewDraggedItemData = null;
                IsTreeviewItemDragged = false;

                // The change is reported once at the end, after the undo action is settled, so any
                // listener sees the menu in its final state.
                ViewModel.SelectedContextMenu.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemUpdate, viewModel);
            }
        }

        /// <summary>
        /// Handles entering the drop sender during drag.
        /// </summary>
        /// <param name="overItem">Frame work sender.</param>
        /// <param name="e">The drag event args.</param>
        /// <param name="move">Insert position. Before, inside, after.</param>
        protected void DoContextMenuItemDragEnter(Grid overItem, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            if (overItem == null)
            {
                return;
            }

            // Targets where the move is not allowed get no highlight, though dropping on them
            // still reaches DoContextMenuItemDrop.
            if (!IsContextMenuItemMoveAvailable(overItem, e, move))
            {
                return;
            }

            // The first child of each drop strip must be its Rectangle, because the highlight
            // style is swapped on it directly.
            var affectColor = overItem.Children[0] as Rectangle;
            if (move == GlobalManager.ContextMenuItemMoves.MoveInside)
            {
                affectColor.Style = FindResource("TreeviewDropAdornerAffectStyle") as Style;
            }
            else
            {
                affectColor.Style = FindResource("TreeviewDropAdornerAffectBoldStyle") as Style;
            }

            // During a drag the strip grows from 7 to 30 pixels so it is easier to hit, and
            // DoContextMenuItemDragLeave sets it back to 7.
            overItem.Height = 30;
        }

        /// <summary>
        /// Handles leaving the drop sender during drag.
        /// </summary>
        /// <param name="overItem">Frame work sender.</param>
        /// <param name="e">The drag event args.</param>
        /// <param name="move">Insert position. Before, inside, after.</param>
        protected void DoContextMenuItemDragLeave(Grid overItem, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            if (overItem == null)
            {
                return;
            }

            var affectColor = overItem.Children[0] as Rectangle;
            if (move == GlobalManager.ContextMenuItemMoves.MoveInside)
            {
                affectColor.Style = FindResource("TreeviewDropAdornerStyle") as Style;
            }
            else
            {
                affectColor.Style = FindResource("TreeviewDropAdornerBoldStyle") as Style;
            }

            overItem.Height = 7;
        }

        /// <summary>
        /// Validates a move is even possible before it is made.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event info.</param>
        /// <param name="move">Insert position. Before, inside, after.</param>
        /// <returns>True if it's a valid move, else false.</returns>
        protected bool IsContextMenuItemMoveAvailable(FrameworkElement sender, DragEventArgs e, GlobalManager.ContextMenuItemMoves move)
        {
            var viewModel = e.Data.GetData(typeof(ContextMenuItemControlVM)) as ContextMenuItemControlVM;
            var overViewModel = sender.DataContext as ContextMenuItemControlVM;

            return GlobalManager.IsContextMenuMoveAvailable(viewModel, overViewModel, move);
        }

        #endregion Helper functions

        #region Help notifications

        /// <summary>
        /// Appends the css wrapper to the help content. 
        /// Uses encoding as it fucks over some regex.
        /// </summary>
        /// <param name="control">The host control.</param>
        /// <param name="html">The html to process.</param>
        /// <param name="width">Help panel width.</param>
        /// <param name="height">Help panel height.</param>
        public void ShowHelpPanel(UIElement control, string html, int width, int height)
        {
            var encoder = Encoding.UTF8;
            // Round-tripping through UTF-8 replaces any invalid UTF-16 sequences, such as lone
            // surrogates, with replacement characters before the HTML is set.
            var htmlContentEncoded = encoder.GetString(encoder.GetBytes(html));
            HelpBox.ViewModel.IsVisible = true;
            HelpBox.ViewModel.Html = htmlContentEncoded;
            if (control != null)
            {
                // Computing X/Y based on provided values.
                var p = PointToScreen(new Point(0, 0));
                // Centering uses the help box size that was set on the previous call, because the
                // new width and height are assigned only after this block.
                var localPosLeft = p.X + Math.Round((ActualWidth - HelpBox.ViewModel.Width) / 2);
                var localPosTop = p.Y + Math.Round((ActualHeight - HelpBox.ViewModel.Height) / 2);
                HelpBox.ViewModel.X = localPosLeft;
                HelpBox.ViewModel.Y = localPosTop;
            }

            // When control is null, the size is updated but the position is kept from the previous
            // display.
            HelpBox.ViewModel.Width = width;
            HelpBox.ViewModel.Height = height;
        }

        /// <summary>
        /// Hides help panel from main window.
        /// </summary>
        public void HideHelpPanel()
        {
            HelpBox.ViewModel.IsVisible = false;
            HelpBox.ViewModel.X = 0;
            HelpBox.ViewModel.Y = 0;
            HelpBox.ViewModel.Width = 0;
            HelpBox.ViewModel.Height = 0;
        }

        /// <summary>
        /// Handles any internal link request (operator tips to status panel).
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void HelpBox_InternalLinkRequest(object sender, Ixviro.Core.Utils.EventArgs<string> e)
        {
            var app = Application.Current as IHostApplication;
            if (app != null)
            {
                if (e != null)
                {
                    if (!string.IsNullOrEmpty(e.Value))
                    {
                        app.ShowHelpPanel(null, e.Value);
                    }
                }
            }
        }
        #endregion

        #region Hint management

        /// <summary>
        /// Shows a control overlaying the main treeview.
        /// </summary>
        /// <param name="vm">Hint view model.</param>
        public void ShowHint(HintControlVM vm)
        {
            // The hint manager is pointed at this window's containers on every call, so hints
            // always appear over this editor.
            HintManager.Current.TooltipContainer = HintContainer;
            HintManager.Current.MainContainer = this;
            HintManager.Current.ShowTooltip(new HintControl(vm));
        }

        #endregion

        #region Quick start tour management

        /// <summary>
        /// Shows the quick start tour.
        /// </summary>
        /// <param name="isFirstDisplay">Is it a first start or only after an update?.</param>
        /// <param name="isUpdate">Is it an update.</param>
        /// <param name="noTour">True to show only release notes.</param>
        /// <param name="previousVersion">The previous app version if it's an update.</param>
        public void ShowQuickStartTour(bool isFirstDisplay, bool isUpdate, bool noTour, ShortVersionInfo previousVersion)
        {
            if (QuickStartTour == null)
            {
                // Nothing to show.
                if (!isFirstDisplay && noTour)
                {
                    return;
                }

                QuickStartTour = new QuickStartTourControl();

                // Leaving modal mode for the tour duration.
                if (ViewModel.IsInModalMode)
                {
                    QuickStartTour.ViewModel.IsPreviousModalMode = true;
                    ViewModel.IsInModalMode = false;
                }

                // Adding main steps.
                if (isFirstDisplay)
                {
                    QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.AfterInstall, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Center));
                }

                if (isUpdate)
                {
                    QuickStartTour.ViewModel.IsBackgroundClickMoveEnabled = false;
                    QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.AfterUpdate, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Center));
                    if (previousVersion != null)
                    {
                        // Release notes.
                        QuickStartTour.ViewModel.ReleaseNotesPreviousVersion = previousVersion;
                        QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.ReleaseNotes, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Center));
                    }
                }

                if (!noTour)
                {
                    #region [ - Temporary resize command - ]

                    // The sample command resizes images to 500 by 500 pixels and moves output into
                    // a folder inside the source directory. It gives the tour a real command to
                    // show, and it is deleted when the tour ends.
                    var command = new CommandInfo();
                    command.IsLabelLocalized = true;
                    command.Label = Strings.MenuEditorNewCommandLabel;

                    command.MultipleFileOutputOptions = new OutputInfo { NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, DirectoryPath = Strings.MenuEditorQuickStartTourOutputDirectory }, OutputMode = OutputInfo.OutputModes.Custom };
                    command.SingleFileOutputOptions = new OutputInfo { NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, DirectoryPath = Strings.MenuEditorQuickStartTourOutputDirectory }, OutputMode = OutputInfo.OutputModes.Custom };

                    var resizeOperation = new ResizeOperationInfo();
                    resizeOperation.Height = new DimensionInfo(Strings.MenuEditorQuickStartTourDimensionLabel, 500, SizeUnits.Pixel);
                    resizeOperation.ParameterMode = OperationParametersDefinitionModes.Static;
                    resizeOperation.Width = new DimensionInfo(Strings.MenuEditorQuickStartTourDimensionLabel, 500, SizeUnits.Pixel);

                    command.Operations.Add(resizeOperation);

                    // Create fake menu.
                    _quickStartTourFakeMenu = GlobalManager.AddNewContextMenuChild(ViewModel.SelectedContextMenu.RootItem, Strings.MenuEditorQuickStartTourMenuTitle, true, command);
                    // The sample menu is moved in front of the first root item, so the tour can
                    // find it at index 0 of the first tree container.
                    GlobalManager.MoveContextMenuItem(_quickStartTourFakeMenu, ViewModel.SelectedContextMenu.RootItem.Items[0], GlobalManager.ContextMenuItemMoves.MoveBefore);
                    #endregion

                    if (TreeViewContextMenu.HasItems)
                    {
                        // Getting menu item used for tour.
                        var itc = TreeViewContextMenu.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                        // Tour steps that point at menu items are added only if the tree
                        // containers have already been generated; otherwise those steps are left
                        // out.
                        if (itc != null && itc.HasItems)
                        {
                            var menuItemContainer = itc.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                            if (menuItemContainer != null)
                            {
                                // Setting steps.
                                QuickStartTour.ViewModel.IsBackgroundClickMoveEnabled = true;
                                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(TreeViewContextMenu, QuickStartTourControlVM.QuickStartTourStep.StepTypes.ContextMenuTree, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Start));
                                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(menuItemContainer, QuickStartTourControlVM.QuickStartTourStep.StepTypes.ContextMenuTreeSelectMenu, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Start));

                                // Editor summary and actions.
                                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(CommandSummaryBox, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorSummary, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Start));
                                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(CommandTabControlBox, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorTabActions, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Start));

                                // Handling output policy.
                                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(CommandTabControlBox, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorTabOutput, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Start));

                                // Handling save button.
                                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(EditorSaveCancelButtonsArea, QuickStartTourControlVM.QuickStartTourStep.StepTypes.SaveChanges, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Center));
                            }
                        }
                    }
                }

                // Tour end.
                QuickStartTour.ViewModel.Steps.Add(new QuickStartTourControlVM.QuickStartTourStep(null, QuickStartTourControlVM.QuickStartTourStep.StepTypes.TourEnd, QuickStartTourControlVM.QuickStartTourStep.TooltipLocations.Center));

                // Display containing control.
                QuickStartTourContainer.Visibility = Visibility.Visible;

                // Initializing.
                QuickStartTourContainer.Children.Add(QuickStartTour);
                QuickStartTour.ViewModel.ContainerControl = MainBox;
                // Background click moves are always enabled here, which overrides the false set
                // above for updates.
                QuickStartTour.ViewModel.IsBackgroundClickMoveEnabled = true;
                QuickStartTour.ViewModel.HighlightAnimationCompleted += QuickStart_HighlightAnimationCompleted;
                QuickStartTour.ViewModel.TourEnd += QuickStart_TourEnd;
                QuickStartTour.ViewModel.CultureChanged += QuickStart_CultureChanged;
                QuickStartTour.ViewModel.Start();
            }
        }

        /// <summary>
        /// Handles end of tour (cancel or proper end).
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void QuickStart_TourEnd(object sender, EventArgs e)
        {
            var isPreviousModal = false;
            var vm = sender as QuickStartTourControlVM;
            if (vm != null)
            {
                if (vm.IsPreviousModalMode)
                {
                    isPreviousModal = true;
                }

                if (_quickStartTourFakeMenu != null)
                {
                    // Remove fake menu.
                    GlobalManager.DeleteContextMenuItem(_quickStartTourFakeMenu);
                }

                vm.HighlightAnimationCompleted -= QuickStart_HighlightAnimationCompleted;
                vm.CultureChanged -= QuickStart_CultureChanged;
                vm.TourEnd -= QuickStart_TourEnd;
            }

            // Selecting the root item and clearing the unsaved flag hide the edits made for the
            // tour, including adding and deleting the sample menu.
            SetSelectedMenuItem(ViewModel.SelectedContextMenu.RootItem);
            ViewModel.HasUnsavedChanges = false;
            QuickStartTourContainer.Children.Clear();
            QuickStartTourContainer.Visibility = Visibility.Collapsed;
            QuickStartTour = null;

            // Modal mode is turned back on only after the tour control has been removed, because
            // ViewModel_PropertyChanged turns modal mode off again while QuickStartTour is not
            // null.
            if (isPreviousModal)
            {
                ViewModel.IsInModalMode = true;
            }
        }

        /// <summary>
        /// Handles culture changes during start up.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void QuickStart_CultureChanged(object sender, Ixviro.Core.Utils.EventArgs<CultureInfo> e)
        {
            var app = Application.Current as ILocalizedApplication;
            if (app != null)
            {
                var previousCulture = ConfigurationManager.Current.User.Preferences.Culture;
                // The new culture is stored in the preferences before the interface is updated,
                // and the preferences are saved last.
                ConfigurationManager.Current.User.Preferences.Culture = e.Value;

                #region [ - Culture change request - ]

                app.UpdateUiCulture(e.Value, false);
                var tourControl = sender as QuickStartTourControlVM;
                #endregion

                // Check for common culture, no wizard updates.
                if (previousCulture == null || e.Value.ToString() != previousCulture.ToString())
                {
                    #region [ - Innovation report implementation - ]

                    ApplicationStatistics.Update<IStatsPreferencesBoxRequestDataV3>(report =>
                    {
                        report.PreferencesBox.IsCultureChanged = true;
                    });

                    #endregion
                }

                if (tourControl != null)
                {
                    tourControl.Update(e.Value);
                }

                ConfigurationManager.Current.SaveUserPreferences(ConfigurationManager.Current.User.Preferences);
            }
        }

        /// <summary>
        /// Handles highlight animation ending to drive the quick start from anywhere.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void QuickStart_HighlightAnimationCompleted(object sender, EventArgs e)
        {
            var vm = sender as QuickStartTourControlVM;
            if (vm != null)
            {
                switch (vm.SelectedStep.StepType)
                {
                    case QuickStartTourControlVM.QuickStartTourStep.StepTypes.ContextMenuTreeSelectMenu:
                        // This step assumes the sample menu is still the first root item, since
                        // ShowQuickStartTour moved it to index 0.
                        var itc = ViewModel.SelectedContextMenu.RootItem.Items[0];
                        SetSelectedMenuItem(itc);
                        break;

                    case QuickStartTourControlVM.QuickStartTourStep.StepTypes.TweakEditorTabOutput:
                        ViewModel.SelectedCommand.SelectedTab = CommandEditorVM.EditorTabs.OutputOptions;
                        break;

                    case QuickStartTourControlVM.QuickStartTourStep.StepTypes.SaveChanges:
                        // The save step forces the unsaved flag on so the save button shows its
                        // active state, and keeps the real value so the TourEnd step can restore
                        // it.
                        vm.HasPreviousUnsavedChanges = ViewModel.HasUnsavedChanges;
                        ViewModel.HasUnsavedChanges = true;
                        break;

                    case QuickStartTourControlVM.QuickStartTourStep.StepTypes.TourEnd:
                        SetSelectedMenuItem(ViewModel.SelectedContextMenu.RootItem);
                        ViewModel.HasUnsavedChanges = vm.HasPreviousUnsavedChanges;
                        break;
                }
            }
        }

        /// <summary>
        /// Handles selecting a menu item by simulation a click on it.
        /// </summary>
        /// <param name="menuItem">Menu item to select.</param>
        /// <returns>True if the menu item command was selected.</returns>
        protected bool SetSelectedMenuItem(ContextMenuItemControlVM menuItem)
        {
            if (menuItem != null && ViewModel != null)
            {
                // Setting state information.
                ViewModel.SelectedCommand.ContextMenuItem = menuItem;
                if (ConfigurationManager.Current.User != null)
                {
                    // An item with a command is selected only when its command is found in the
                    // configuration; otherwise nothing is loaded and the method returns false. An
                    // item without a command loads an empty command and also returns false.
                    if (menuItem.HasCommand)
                    {
                        // Retrieving command definition.
                        var command = ConfigurationManager.Current.User.Commands.Where(c => c.Id == menuItem.CommandId).FirstOrDefault();
                        if (command != null)
                        {
                            // The command is loaded only when it differs from the one already
                            // shown, so selecting the same item again does not reset the editor.
                            if (ViewModel.SelectedCommand.CommandId != command.Id)
                            {
                                ViewModel.SelectedCommand.Load(command);
                            }

                            if (!menuItem.IsSelected)
                            {
                                menuItem.IsSelected = true;
                            }

                            return true;
                        }
                    }
                    else
                    {
                        ViewModel.SelectedCommand.LoadEmptyCommand();
                    }
                }
            }

            return false;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Retrieves input element casted to the type provided.
        /// </summary>
        /// <typeparam name="T">Casting type.</typeparam>
        /// <param name="elt">Input element.</param>
        /// <returns>Casted element data context. Null if there's no match.</returns>
        private T GetInputElementCastedDataContext<T>(IInputElement elt) where T : class
        {
            var elementUnderFocus = elt as FrameworkElement;
            if (elementUnderFocus != null)
            {
                // Only FrameworkElement focus targets are checked, and the data context must
                // already be of type T; no parent elements are searched.
                return elementUnderFocus.DataContext as T;
            }

            return default(T);
        }
        #endregion Helper methods
    }
}
