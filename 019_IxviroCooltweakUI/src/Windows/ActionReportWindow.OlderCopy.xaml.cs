/*
 * Code-behind for the action report window: after the XAML loads, it sets an empty
 * ActionReportWindowVM as the DataContext, so bindings resolve against it and callers load a
 * report through ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Core;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for ActionReportWindow.xaml
    /// </summary>
    public partial class ActionReportWindow : Window
    {
        #region Public Properties

        public ActionReportWindowVM ViewModel
        {
            // Returns null if the DataContext is later replaced by an object of another type.
            get { return this.DataContext as ActionReportWindowVM; }
            private set { this.DataContext = value; }
        }
        #endregion

        #region Constructor
        public ActionReportWindow()
        {
            InitializeComponent();
            this.ViewModel = new ActionReportWindowVM();
        }
        #endregion
    }
}
