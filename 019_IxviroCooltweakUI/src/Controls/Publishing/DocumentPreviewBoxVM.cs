/*
 * Drives a document preview box: setting IsVisible or Document calls UpdatePreviewImage, which
 * does its work only while the box is visible. When visible, it copies the document's full file
 * path into DocumentPath, or null if there is no document, and flags the current workflow in the
 * application statistics as having its document enlarged. ShowLinkLabel switches its translated
 * text with IsVisible.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.Common;
using System.IO;
using Ixviro.Cooltweak.Web.Requests.V3;


namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class DocumentPreviewBoxVM : BaseLocalizedVM
    {
        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
                // ShowLinkLabel is derived from IsVisible, so its change is raised here for
                // bindings to re-read the text.
                OnPropertyChanged("ShowLinkLabel");
                UpdatePreviewImage();
            }
        }


        /// <summary>
        /// Holds the document which needs to be previewed.
        /// </summary>
        private UserDocumentVM document;
        public UserDocumentVM Document
        {
            get { return document; }
            set
            {
                document = value;
                OnPropertyChanged("Document");
                // A document set while hidden gets no path yet; the path is filled in once
                // IsVisible becomes true.
                UpdatePreviewImage();
            }
        }

        /// <summary>
        /// Holds the full document path.
        /// </summary>
        private string documentPath;
        public string DocumentPath
        {
            get { return documentPath; }
            protected set
            {
                // Raises no notification when the same path is assigned again.
                if (documentPath != value)
                {
                    documentPath = value;
                    OnPropertyChanged("DocumentPath");
                }
            }
        }

        private bool isShowlinkVisible;
        public bool IsShowlinkVisible
        {
            get { return isShowlinkVisible; }
            set
            {
                isShowlinkVisible = value;
                OnPropertyChanged("IsShowlinkVisible");
            }
        }

        [LocalizableProperty]
        public string ShowLinkLabel
        {
            // Computed on each read: true gives the "Hide" text, false the "ShowForAFewSecs" text.
            get { return Translator.GetString(IsVisible ? "Hide" : "ShowForAFewSecs"); }
        }


        #region helper methods
        private void UpdatePreviewImage()
        {
            if (IsVisible)
            {
                // Turning IsVisible off skips this block, so the last path stays in DocumentPath.
                DocumentPath = Document != null ? Document.File.FullName : null;
                // Runs on every refresh while visible, so a new document shown in an open box is
                // counted again.
                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report=>
                    report.Engine.UpdateCurrentWorkflow(workflow => workflow.DocumentIsEnlarged = true));

            }
        }
        #endregion
    }
}
