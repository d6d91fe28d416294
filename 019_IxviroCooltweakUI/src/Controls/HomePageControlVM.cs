/*
 * Backs a home page that shows news items and an error panel. LoadNewsList first reads the
 * in-memory cache for the current UI culture. Only when that gives nothing does it start a proxy
 * request, whose success and error callbacks both rebuild News, clear the loading flag and set the
 * error flag. On success the response is also cached under its own culture, and its item ids are
 * recorded as read in the configuration. Each item becomes a NewsInfoVM, which starts loading its
 * cover image when CoverUrl is assigned. The error panel texts are stored as given and translated
 * when read.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media.IO;
using Ixviro.Wpf.ViewModels;
using Ixviro.Wpf;
using Ixviro.Wpf.Tools;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Responses;
using Newtonsoft.Json.Linq;

namespace Ixviro.Cooltweak.UI.Controls
{
    public class HomePageControlVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Variables and Properties
        //Error messages
        protected bool   isErrorPanelOpened;
        /// <summary>
        /// These hold translation keys or text. The getters pass them through
        /// Translator.TryGetString on every read, so the fields keep the raw value.
        /// </summary>
        protected string errorPanelTitle;
        protected string errorPanelDescription;
        protected bool   isErrorPanelNetworkTestLinkVisible;

        public bool IsErrorPanelOpened
        {
            get { return isErrorPanelOpened; }
            set 
            { 
                isErrorPanelOpened = value;
                OnPropertyChanged("IsErrorPanelOpened");
            }
        }

        [LocalizableProperty]
        public string ErrorPanelTitle
        {
            get { return Translator.TryGetString(errorPanelTitle); }
            set
            {
                errorPanelTitle = value;
                OnPropertyChanged("ErrorPanelTitle");
            }
        }

        [LocalizableProperty]
        public string ErrorPanelDescription
        {
            get { return Translator.TryGetString(errorPanelDescription); }
            set
            {
                errorPanelDescription = value;
                OnPropertyChanged("ErrorPanelDescription");
            }
        }

        public bool IsErrorPanelNetworkTestLinkVisible
        {
            get { return isErrorPanelNetworkTestLinkVisible; }
            set 
            {
                isErrorPanelNetworkTestLinkVisible = value;
                OnPropertyChanged("IsErrorPanelNetworkTestLinkVisible");
            }
        }

        //News list
        private bool isLoadingNewsList;
        public bool IsLoadingNewsList
        {
            get { return isLoadingNewsList; }
            protected set 
            { 
                isLoadingNewsList = value;
                OnPropertyChanged("IsLoadingNewsList"); 
            }
        }

        private bool isNewsListLoadError;
        public bool IsNewsListLoadError
        {
            get { return isNewsListLoadError; }
            protected set 
            { 
                isNewsListLoadError = value;
                OnPropertyChanged("IsNewsListLoadError"); 
            }
        }

        private ObservableCollection<NewsInfoVM> news = new ObservableCollection<NewsInfoVM>();
        public ObservableCollection<NewsInfoVM> News { get { return news; } }
        #endregion

        #region Consructors
        #endregion

        #region Operational Functions
        /// <summary>
        /// Load news list from server and call the specified proxy callback
        /// </summary>
        public void LoadNewsList()
        {
            // Returns while a request is outstanding. The flag is cleared only by the two proxy
            // callbacks or by the catch block below.
            if (IsLoadingNewsList)
                return;
            IsNewsListLoadError = false;
            // Get cached news list
            IList<GetNewsListResponseData.NewsData> newsList = MemoryCacheManager.Current.GetNewsList(Thread.CurrentThread.CurrentUICulture);
            if (newsList != null && newsList.Count > 0)
            {
                // A cache hit returns without touching IsLoadingNewsList and without updating the
                // read-news ids.
                DisplayNewsList(newsList);
                return;
            }
            // Create request
            IsLoadingNewsList = true;
            try
            {
                ConfigurationManager.GetCooltweakProxy().GetNewsListAsync(Proxy_GetNewsListAsyncDone, Proxy_GetNewsListAsyncError);
            }
            catch (Exception ex)
            {
                // Covers failures thrown while starting the request. Failures after that arrive
                // through Proxy_GetNewsListAsyncError.
                ErrorManager.TraceErrorAsync(ex, "HomePageControl - Getting error list", "Error while getting error list from server", ErrorGravities.IndependentTransaction);
                IsLoadingNewsList = false;
                IsNewsListLoadError = true;
            }
        }

        private void DisplayNewsList(IList<GetNewsListResponseData.NewsData> newsList)
        {
            // Clears first so each call replaces the whole list. A null list therefore leaves News
            // empty.
            News.Clear();
            if (newsList != null)
            {
                foreach (GetNewsListResponseData.NewsData news in newsList)
                    News.Add(new NewsInfoVM(news));
            }
        }
        #endregion

        #region Proxy callbacks
        private bool Proxy_GetNewsListAsyncDone(GetNewsListResponseData response)
        {
            // A null response still ends the loading state without an error and leaves the
            // previously shown news in place.
            if (response != null)
            {
                DisplayNewsList(response.NewsList);

                // Update cached news list
                MemoryCacheManager.Current.UpdateNewsList(new System.Globalization.CultureInfo(response.Culture), response);
                
                // Update read news ids
                if (response.NewsList != null)
                    ConfigurationManager.UpdateUserReadNews(response.NewsList.Select(n => n.Id).ToList<long>());
            }
            IsLoadingNewsList = false;
            IsNewsListLoadError = false;
            return true;
        }

        private bool Proxy_GetNewsListAsyncError(Exception error)
        {
            // Clears the displayed news, so a failed request leaves an empty list rather than old
            // items.
            DisplayNewsList(null);
            IsLoadingNewsList = false;
            IsNewsListLoadError = true;
            ErrorManager.TraceErrorAsync(error, ErrorMessages.HomePageControl_ErrorWhileGettingNewsListTitle, ErrorMessages.HomePageControl_ErrorWhileGettingNewsListDescription, ErrorGravities.IndependentTransaction);
            return true;
        }
        #endregion

        #region Helper classes
        /// <summary>
        /// View model for one news entry. Its cover image is loaded asynchronously from CoverUrl
        /// and published through CoverData.
        /// </summary>
        public class NewsInfoVM : BaseVM, INotifyPropertyChanged
        {
            #region Variables and Properties
            private string title;
            public string Title 
            {
                get { return title; }
                set 
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }

            private string content;
            public string Content 
            {
                get { return content; }
                set 
                {
                    content = value;
                    OnPropertyChanged("Content");
                }
            }

            private string linkUrl;
            public string LinkUrl
            {
                get { return linkUrl; }
                set 
                {
                    linkUrl = value;
                    OnPropertyChanged("LinkUrl");
                }
            }

            /// <summary>
            /// Remembers the URL of the last cover load started, so assigning the same CoverUrl
            /// again starts no new load.
            /// </summary>
            private string coverDataUrl;

            private string coverUrl;
            public string CoverUrl
            {
                get { return coverUrl; }
                set 
                {
                    coverUrl = value;
                    OnPropertyChanged("CoverUrl");

                    //Load bmp image after setting CoverUrl
                    if (coverUrl != coverDataUrl)
                    {
                        coverDataUrl = coverUrl;
                        // Clears the backing field directly, without notification, before the new
                        // load. CoverData raises its notification when the callback assigns the
                        // loaded image.
                        coverData = null;
                        ImageTools.LoadImageAsync(coverDataUrl, bi =>
                        {
                            CoverData = bi;
                            return true;
                        });
                    }
                }
            }

            private System.Windows.Media.Imaging.BitmapImage coverData;
            public System.Windows.Media.Imaging.BitmapImage CoverData
            {
                get { return coverData; }
                private set
                {
                    coverData = value;
                    OnPropertyChanged("CoverData");
                }
            }
            #endregion

            #region Constructors
            public NewsInfoVM()
            {
            }

            /// <summary>
            /// Assigning CoverUrl here starts the image load during construction, before Content is
            /// set.
            /// </summary>
            public NewsInfoVM(GetNewsListResponseData.NewsData news)
            {
                LinkUrl = news.Link;
                Title = news.Title;
                CoverUrl = news.CoverUrl;
                Content = news.Content;
            }
            #endregion

            #region Operational Functions
            #endregion

            #region Proxy callbacks
            #endregion
        }
        #endregion
    }
}
