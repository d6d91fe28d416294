/*
 * Code-behind for the feature unlock window: after the XAML loads, it sets a new
 * FeatureUnlockWindowVM as the DataContext, and that model fills its feature list in its own
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Configuration.Files;
using System.Collections.Concurrent;
using Ixviro.Cooltweak.Common;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for FeatureUnlockWindow.xaml
    /// </summary>
    public partial class FeatureUnlockWindow : Window
    {
        #region Public Properties

        public FeatureUnlockWindowVM ViewModel
        {
            // Returns null if the DataContext holds an object of another type.
            get { return this.DataContext as FeatureUnlockWindowVM; }
            private set { this.DataContext = value; }
        }
        #endregion

        #region Constructor
        public FeatureUnlockWindow()
        {
            InitializeComponent();
            this.ViewModel = new FeatureUnlockWindowVM();
        }
        #endregion
    }
}
