/*
 * Code-behind for a window that shows an update check result. The constructor builds an
 * UpdateWindowVM from the response, sets it as DataContext, and subscribes to its close and
 * browser-page events. Only after that does it call Initialize, so events raised during
 * initialization still reach the window. The download and abort buttons hand their work straight
 * to the view model.
 */
using System.Windows;
using Ixviro.Web.Social.CoolTweak.CooltweakProxy;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        #region Properties

        public UpdateWindowVM ViewModel
        {
            get { return DataContext as UpdateWindowVM; }
            protected set { DataContext = value; }
        }

        #endregion

        #region Constructors

        public UpdateWindow(UpdateCheckResponseData data)
        {
            InitializeComponent();


            ViewModel = new UpdateWindowVM(data);

            ViewModel.CloseRequest += ViewModel_CloseRequest;
            ViewModel.WebBrowserStartupPageChange += ViewModel_WebBrowserStartupPageChange;
            ViewModel.Initialize();
        }



        #endregion

        #region ViewModel Events

        void ViewModel_WebBrowserStartupPageChange(object sender, EventArgs<InternalPageRequestData> e)
        {
            var requestData = e.Value;
            if (requestData == null)
                return;

            // Loads the requested URL in the Browser element, sending the request's post data and
            // extra headers. A null request leaves the current page unchanged.
            Browser.Navigate(requestData.Url, null, requestData.PostData, requestData.AdditionnalHeaders);
        }
        void ViewModel_CloseRequest(object sender, System.EventArgs e)
        {
            DialogResult = null;
            Close();
        }

        #endregion

        #region Event Handlers


        private void ButDownload_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.InstallUpdateAsync();
        }
        private void ButAbort_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelDownload();
        }
        #endregion

    }
}
