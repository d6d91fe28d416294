/*
 * Turns pending unsaved metadata edits for one or more documents into the data for a confirmation
 * dialog. The constructor reads the event arguments once and builds four things from them: a
 * localized message, a main preview from the first document, previews of the other documents, and
 * a table of changed fields keyed by translated field name. Dispose detaches the event arguments
 * and empties these collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.Common;
using System.Collections;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public class UnsavedChangesDialogBoxVM : DialogBoxVM
    {
        public const string YesAction = "Yes";
        public const string NoAction = "No";
        public const string DialogTemplateName = "UnsavedChangesDataTemplate";

        public class FilePreview
        {
            public string CoverPath { get; set; }
            public double RotationAngle { get; set; }

            public FilePreview(string path)
            {
                CoverPath = path;
            }

            /// <summary>
            /// A null container leaves CoverPath null and RotationAngle at 0. Only containers that
            /// are also image containers supply a rotation.
            /// </summary>
            public FilePreview(IMetaContainer doc)
            {
                if (doc == null)
                    return;

                CoverPath = doc.FilePath;

                var imageDoc = doc as IImageMetaContainer;

                if (imageDoc != null)
                    RotationAngle = imageDoc.RotationAngle;
            }
        }

        private string message;

        /// <summary>
        /// Dosya yolu yetmiyor, rotation da yansăyor el birdenbire.
        /// </summary>
        private FilePreview imagePreview;

        /// <summary>
        /// With null arguments only the title and the 800 width are set; the message stays unset
        /// and the previews and changes stay empty.
        /// </summary>
        public UnsavedChangesDialogBoxVM() : this(null) { }

        public UnsavedChangesDialogBoxVM(MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs unsavedChanges)
        {
            Title = Translator.GetString("UnsavedChangesDialog_Title");
            Width = 800;
            UnsavedChanges = unsavedChanges;

            if (UnsavedChanges != null)
            {
                // More than one document selects the plural text, formatted with the count (for
                // example 3). One document, or none, selects the single text.
                Message =   UnsavedChanges.Documents.Count > 1 ?
                            string.Format(Translator.GetString("SaveChangesConfirmationMessageMultiple"), UnsavedChanges.Documents.Count) :
                            Translator.GetString("SaveChangesConfirmationMessageSingle")
                ;

                // Documents are projected twice, so each property gets its own FilePreview
                // objects. With 3 documents the first becomes ImagePreview and the other 2 fill
                // OtherImagePreviews; an empty list leaves ImagePreview null.
                ImagePreview = UnsavedChanges.Documents.Select(d => new FilePreview(d)).FirstOrDefault();
                OtherImagePreviews = UnsavedChanges.Documents.Select(d => new FilePreview(d)).Skip(1).ToList();

                // Keys are translated field labels, so if two fields translate to the same label,
                // Add throws on the duplicate key.
                foreach (var unsavedChange in UnsavedChanges.UnsavedChanges)
                    Changes.Add(Translator.TryGetString("Metadata_Field_" + unsavedChange.Key, null), unsavedChange.Value);
            }
        }

        /// <summary>
        /// Galeri için resim önizlemeleri
        /// </summary>
        private IList<FilePreview> otherImagePreviews = new List<FilePreview>();
        /// <summary>
        /// Replacing the list raises a change notification; adding to or removing from the list
        /// does not go through this setter.
        /// </summary>
        public IList<FilePreview> OtherImagePreviews { get { return otherImagePreviews; } protected set { otherImagePreviews = value; OnPropertyChanged("OtherImagePreviews"); } }

        /// <summary>
        /// Deđiţimleri göstermek için.
        /// </summary>
        private readonly IDictionary<string, MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs.ValueChange> changes = new Dictionary<string, MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs.ValueChange>();

        #region Public Properties
        /// <summary>
        /// Kaydedilmemiţ deđiţimler burada.
        /// </summary>
        public MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs UnsavedChanges { get; private set; }
        public string Message         { get { return message;         } set { message = value;         OnPropertyChanged("Message");         } }

        /// <summary>
        /// Dosya yolu yetmiyor, rotation da yansăyor el birdenbire, bu da onun için.
        /// </summary>
        public FilePreview ImagePreview  { get { return imagePreview; } set { imagePreview = value; OnPropertyChanged("ImagePreview"); } }

        /// <summary>
        /// Deđiţimler bunlar işte.
        /// </summary>
        public IDictionary<String, MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs.ValueChange> Changes { get { return changes; } }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// ContextData is cleared on the event arguments before the reference is dropped. The
        /// preview list and the changes table are emptied in place rather than replaced.
        /// </summary>
        public void Dispose()
        {
            if (UnsavedChanges != null)
                UnsavedChanges.ContextData = null;
            UnsavedChanges = null;
            ImagePreview = null;
            OtherImagePreviews.Clear();
            Changes.Clear();
        }

        #endregion
    }
}
