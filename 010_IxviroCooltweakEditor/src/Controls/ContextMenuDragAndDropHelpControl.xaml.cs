/*
 * Code-behind for a help control that creates its own view model and sets it as the DataContext.
 * It refreshes that view model whenever the application reports a culture change. It also replays
 * the "SBTtitle" storyboard resource each time the control turns visible. The culture subscription
 * is made only when the current Application implements ILocalizedApplication.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Editor.Events;
using Ixviro.Wpf;
using EventArgs = System.EventArgs;

namespace Ixviro.Cooltweak.Editor.Controls
{
	/// <summary>
	/// Interaction logic for ContextMenuDragAndDropHelpControl.xaml
	/// </summary>
	public partial class ContextMenuDragAndDropHelpControl : UserControl
	{
        /// <summary>
        /// Typed view of the DataContext: it returns null when the DataContext holds anything other
        /// than this view model type.
        /// </summary>
        public ContextMenuDragAndDropHelpControlVM ViewModel
        {
            get { return this.DataContext as ContextMenuDragAndDropHelpControlVM; }
            set { this.DataContext = value; }
        }

        public ContextMenuDragAndDropHelpControl()
        {
            this.InitializeComponent();
            // Set after InitializeComponent so the tree built from XAML binds to this instance.
            this.ViewModel = new ContextMenuDragAndDropHelpControlVM();
            var app = Application.Current as ILocalizedApplication;
            if (app != null)
            {
                app.CultureChanged += this.App_CultureChanged;
            }
		}

        private void App_CultureChanged(object sender, Core.Utils.EventArgs<System.Globalization.CultureInfo> e)
        {
            this.ViewModel.Update(e.Value);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible restarts the title animation; hiding the control does
            // nothing.
            if ((bool)e.NewValue == true)
            {
                var sb = this.FindResource("SBTtitle") as Storyboard;
                sb.Begin();
            }
        }
	}
}
