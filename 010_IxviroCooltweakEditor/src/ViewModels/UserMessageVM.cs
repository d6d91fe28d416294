/*
 * Provides a view model for one user message, whose importance level picks the brushes and icon
 * used to show it. The brush properties build a resource key from the Importance enum name and
 * look it up in the application resources. IconPath builds a relative image URI from the
 * lower-cased name. Setting Importance raises change notifications so that bound views re-read
 * these derived values.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    public class UserMessageVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Enums

        /// <summary>
        /// Member names feed resource keys and image file names, so renaming a member changes which
        /// resources are looked up.
        /// </summary>
        public enum MessageImportances
        {
            Info,
            Debug,
            Warning,
            Error
        }

        #endregion

        #region Properties

        public Brush ImportanceBrush
        {
            get
            {
                // For example, Warning gives the key "MessageWarningLeftBgBrush". FindResource
                // throws if the key is missing, and the "as" cast yields null if the resource is
                // not a Brush.
                return Application.Current.FindResource(string.Format("Message{0}LeftBgBrush", this.Importance)) as Brush;
            }
        }

        public Brush BackgroundBrush
        {
            get
            {
                return Application.Current.FindResource(string.Format("Message{0}BgSolidBrush", this.Importance)) as Brush;
            }
        }

        public Brush BorderBrush
        {
            get
            {
                return Application.Current.FindResource(string.Format("Message{0}BorderSolidBrush", this.Importance)) as Brush;
            }
        }

        public Uri IconPath
        {
            // For example, Error gives "…/msg_error.png". ToLowerInvariant keeps the casing
            // independent of the current culture.
            get { return new Uri(string.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/msg_{0}.png", this.Importance.ToString().ToLowerInvariant()), UriKind.RelativeOrAbsolute); }
        }

        protected MessageImportances importance;
        public MessageImportances Importance
        {
            get { return importance; }
            set
            {
                this.importance = value;

                // The derived properties have no setters, so raising their names here is what
                // makes bindings re-evaluate them after the importance changes.
                this.OnPropertyChanged("Importance");
                this.OnPropertyChanged("ImportanceBrush");
                this.OnPropertyChanged("BackgroundBrush");
                this.OnPropertyChanged("IconPath");
            }
        }

        protected string title;
        [LocalizableProperty]
        public string Title
        {
            get { return this.title; }
            set { this.title = value; this.OnPropertyChanged("Title"); }
        }

        #endregion

        #region Public Constructors
        
        public UserMessageVM()
        {
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Explicit implementation routes handlers attached through the interface onto the base
        /// class PropertyChanged event.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }

            remove
            {
                base.PropertyChanged -= value;
            }
        }

        #endregion
    }
}
