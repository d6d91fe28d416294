/*
 * Holds the state of the feature unlock window: which of two page views is selected, and a list of
 * application features with their enabled flags. UpdateData resets the page to the feature summary
 * and rebuilds the list from ApplicationManager.GetAppFeatures, turning each key/value pair into a
 * label and a flag. The constructor calls it once, so a new model starts already filled.
 */
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Wpf.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class FeatureUnlockWindowVM : BaseVM, INotifyPropertyChanged
    {
        #region Public Enums
        public enum PageViews
        {
            FeatureSummary,
            WebView
        }
        #endregion

        #region Public Properties

        PageViews selectedPageView;
        public PageViews SelectedPageView
        {
            get { return this.selectedPageView; }
            set { this.selectedPageView = value; OnPropertyChanged("SelectedPageView"); }
        }

        private string requestedFeature;
        public string RequestedFeature
        {
            get { return this.requestedFeature; }
            set
            {
                requestedFeature = value; OnPropertyChanged("RequestedFeature");
            }
        }

        private readonly ObservableCollection<FeatureInfo> features = new ObservableCollection<FeatureInfo>();
        public ObservableCollection<FeatureInfo> Features { get { return this.features; } }

        /// <summary>
        /// FeatureInfo raises no change notifications, so bindings do not see edits to Label or
        /// IsEnabled on an existing item. Calling UpdateData rebuilds the items instead.
        /// </summary>
        public class FeatureInfo
        {
            public string Label { get; set; }

            public bool IsEnabled { get; set; }

            public FeatureInfo()
            {

            }

            public FeatureInfo(string label, bool isEnabled)
            {
                this.Label = label;
                this.IsEnabled = isEnabled;
            }
        }
        #endregion

        #region Constructor
        public FeatureUnlockWindowVM()
        {
            this.UpdateData();
        }
        #endregion

        #region Public Methods

        public void UpdateData()
        {
            // Each refresh returns the view to the summary page, even if the web view was
            // selected.
            this.SelectedPageView = PageViews.FeatureSummary;
            // Clearing first makes repeated calls replace the list instead of appending to it. The
            // collection instance is kept, so bindings to Features stay attached.
            this.Features.Clear();
            foreach (var item in ApplicationManager.GetAppFeatures())
            {
                this.Features.Add(new FeatureInfo(item.Key, item.Value));
            }
        }
        #endregion
    }
}
