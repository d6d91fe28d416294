/*
 * Shows a help panel whose view model is created in the constructor and refreshed whenever the
 * application's culture changes, and fades the panel in each time it becomes visible.
 */
using Ixviro.Cooltweak.Localization;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using System;
using System.Globalization;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls
{
    public partial class ContextMenuDragAndDropHelpControl
    {
        public ContextMenuDragAndDropHelpControlVM ViewModel
        {
            // Returns null if DataContext has been replaced by an object of another type.
            get { return DataContext as ContextMenuDragAndDropHelpControlVM; }
            set { DataContext = value; }
        }

        public ContextMenuDragAndDropHelpControl()
        {
            InitializeComponent();

            ViewModel = new ContextMenuDragAndDropHelpControlVM();

            var app = Application.Current as ILocalizedApplication;
            // Culture updates are wired only when the running Application implements
            // ILocalizedApplication; otherwise the view model keeps its initial state.
            if (app != null)
            {
                app.CultureChanged += new EventHandler<EventArgs<CultureInfo>>(App_CultureChanged);
            }
        }

        private void App_CultureChanged(object sender, EventArgs<CultureInfo> e)
        {
            ViewModel.Update(e.Value);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs the fade only when the control becomes visible, not when it hides; the resource
            // key is built from the class name plus "FadeInStoryboard".
            if((bool)e.NewValue)
            {
                (this.FindResource($"{nameof(ContextMenuDragAndDropHelpControl)}FadeInStoryboard") as System.Windows.Media.Animation.Storyboard).Begin();
            }
        }
    }
}
