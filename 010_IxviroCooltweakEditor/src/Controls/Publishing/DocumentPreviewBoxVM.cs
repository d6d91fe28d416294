/*
 * View model for a document preview box: setting IsVisible or Document calls UpdatePreviewImage,
 * which sets DocumentPath to the document file's full path only while the box is visible. Hiding
 * the box leaves DocumentPath at its last value. Each refresh while visible also marks the most
 * recent workflow statistic as having an enlarged document. ShowLinkLabel is computed from
 * IsVisible, which is why the IsVisible setter raises its change as well.
 */
using System.Linq;
using System.Text;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using Ixviro.Web.Social.CoolTweak.CooltweakProxy;
using Ixviro.Cooltweak.Localization;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public class DocumentPreviewBoxVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        private bool isVisible;
        /// <summary>
        /// Obtient ou définit la vsibilté True si la preview est visible sinon false
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
                base.OnPropertyChanged("IsVisible");
                // ShowLinkLabel has no setter of its own, so bound labels only switch between the
                // open and close text when this notification is raised here.
                base.OnPropertyChanged("ShowLinkLabel");
                this.UpdatePreviewImage();
            }
        }

        private UserDocumentVM document;
        public UserDocumentVM Document
        {
            get
            {
                return document;
            }
            set
            {
                this.document = value;
                base.OnPropertyChanged("Document");
                // While the box is hidden this leaves DocumentPath unchanged; the new document's
                // path is picked up once IsVisible becomes true.
                this.UpdatePreviewImage();
            }
        }

        private string documentPath;
        public string DocumentPath
        {
            get
            {
                return documentPath;
            }
            protected set
            {
                // Showing the same document again yields the same path, so this check avoids
                // raising a redundant DocumentPath notification.
                if (documentPath != value)
                {
                    documentPath = value;
                    base.OnPropertyChanged("DocumentPath");
                }
            }
        }

        private bool isShowlinkVisible;
        /// <summary>
        /// Obtient ou définit la visibilité du lien de visualisation du document
        /// </summary>
        public bool IsShowlinkVisible
        {
            get
            {
                return this.isShowlinkVisible;
            }
            set
            {
                this.isShowlinkVisible = value;
                base.OnPropertyChanged("IsShowlinkVisible");
            }
        }

        [LocalizableProperty]
        public string ShowLinkLabel
        {
            get { return Translator.GetString(this.IsVisible ? "Publising_DocPreviewCloseLink" : "Publising_DocPreviewOpenLink"); }
        }

        private void UpdatePreviewImage()
        {
            if (this.IsVisible)
            {
                // A null Document clears the path to null rather than throwing.
                this.DocumentPath = (this.Document != null ? this.Document.File.File.FullName : null);

                // LastOrDefault targets the most recent workflow; with no workflows recorded,
                // nothing is flagged.
                var stat = ApplicationStatistics.Engine.Workflows.LastOrDefault();
                if (stat != null)
                {
                    stat.DocumentIsEnlarged = true;
                }
            }
        }
    }
}
