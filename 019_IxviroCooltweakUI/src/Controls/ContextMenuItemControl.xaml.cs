/*
 * A WPF user control for one context-menu item in an editor, passing user input to the
 * ContextMenuItemControlVM held in its DataContext. Label editing runs through that view model: a
 * label click sends EditLabel to HandleAction, and the view model's LabelFocusRequest event brings
 * focus back to the text box; Return or OK ends editing, and Escape or Cancel first restore
 * PreviousLabel. The other buttons open the item's action menu, raise DragStart, show a hint in
 * the parent editor window, or send picture and action choices to HandleAction. The focus
 * subscription follows DataContext changes.
 */
using Ixviro.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls
{
    public partial class ContextMenuItemControl : UserControl
    {
        #region Events

        #region DragStart

        /// <summary>
        /// Raised from the move button's tunnelling mouse-down, so listeners get the press before
        /// the button handles it; the original arguments are passed through unchanged.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> DragStart;

        protected void OnDragStart(MouseButtonEventArgs e)
        {
            // The event field is null while nothing is subscribed.
            if (DragStart != null)
            {
                DragStart(this, e);
            }
        }        

        #endregion

        #endregion// Events

        #region Properties

        public ContextMenuItemControlVM ViewModel
        {
            // Null when DataContext is unset or holds another type; the label and edit handlers
            // return early in that case.
            get { return DataContext as ContextMenuItemControlVM; }            
        }

        #endregion// Properties

        #region Constructor

        public ContextMenuItemControl()
        {
            InitializeComponent();
        }

        #endregion// Constructor

        #region Methods

        #region UserControl events

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the replaced view model stops its focus requests from reaching this
            // control, and its handler list no longer refers to this control.
            ContextMenuItemControlVM vmOld = e.OldValue as ContextMenuItemControlVM;
            if (vmOld != null)
            {
                vmOld.LabelFocusRequest -= ViewModel_LabelFocusRequest;
            }

            ContextMenuItemControlVM vmNew = e.NewValue as ContextMenuItemControlVM;
            if (vmNew != null)
            {
                vmNew.LabelFocusRequest += ViewModel_LabelFocusRequest;
            }
        }

        void ViewModel_LabelFocusRequest(object sender, EventArgs e)
        {
            // Focus comes first, then SelectAll, so typing replaces the whole label.
            TboxLabel.Focus();
            TboxLabel.SelectAll();
        }        

        #endregion// UserControl events

        #region Label events

        private void Label_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {                
                return;
            }

            ViewModel.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.EditLabel);
        }

        #endregion// Label events

        #region EditLabel events

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (ViewModel == null)
            {              
                return;
            }

            // Return keeps the typed text and only leaves edit mode.
            if (e.Key == Key.Return)
            {
                ViewModel.IsEditMode = false;
            }

            if (e.Key == Key.Escape)
            {
                // Escape undoes the edit by putting PreviousLabel back before edit mode ends, as
                // the Cancel button does.
                ViewModel.Label = ViewModel.PreviousLabel;
                ViewModel.IsEditMode = false;
            }

            // Marked handled for every key, not only Return and Escape.
            e.Handled = true;
        }

        private void ButEditLabelOk_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {               
                return;
            }

            ViewModel.IsEditMode = false;
        }

        private void ButEditLabelCancel_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {             
                return;
            }

            ViewModel.Label = ViewModel.PreviousLabel;
            ViewModel.IsEditMode = false;
        }    

        #endregion// EditLabel events

        #region Wheel button events

        private void ButtonWheel_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The actions depend on the item's place, its children and the clipboard: the list is
            // read again at each opening.
            button.ContextMenu.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            // Placed relative to the wheel button and opened to its right.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            button.ContextMenu.IsOpen = true;
            // Handled so the click goes no further up the tree.
            e.Handled = true;
        }

        #endregion// Wheel button events

        #region Move button events

        private void ButtonMove_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnDragStart(e);
        }

        private void ButtonMove_Click(object sender, RoutedEventArgs e)
        {
            // Returns without a hint when the control is not hosted in an IEditorWindow.
            IEditorWindow wnd = this.GetParentWindow() as IEditorWindow;
            if (wnd == null)
            {               
                return;
            }

            // A plain click on the move button shows a drag hint to the right of this control,
            // with a DisplayDuration of 1000 * 6 = 6000.
            HintControlVM vm = new HintControlVM(this)
            {
                TooltipLocation = HintControlVM.TooltipLocations.Right,                
                TooltipContent = HintControlVM.TooltipContents.ContextMenuDragHint,
                DisplayDuration = 1000 * 6
            };
            wnd.ShowHint(vm);
        }

        #endregion// Move button events

        #region Icon events

        private void ButtonIcon_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.HandleAction(ContextMenuItemControlVM.ContextMenuItemActions.EditPicture);
        }

        #endregion// Icon events

        #region ActionItem events

        private void ActionItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each entry in the action list has a ContextMenuItemActions value as its DataContext,
            // which is cast directly and handed to HandleAction.
            ContextMenuItemControlVM.ContextMenuItemActions action = (ContextMenuItemControlVM.ContextMenuItemActions)((FrameworkElement)sender).DataContext;
            ViewModel.HandleAction(action);
        }

        #endregion// ActionItem events

        #region Misc. UserControl

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        #endregion// Misc. UserControl

        #endregion// Methods
    }
}
