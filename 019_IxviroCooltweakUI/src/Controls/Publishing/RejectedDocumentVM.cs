/*
 * Presents one file rejected from document processing, built from its engine file info and an
 * error code. ErrorCode yields a translated ErrorLabel. FileName prefers the original path in the
 * file's metadata, and RotationAngle comes from image metadata. The constructor chooses the
 * thumbnail from the error code: a generic icon, a damaged-image icon, or the file's own path.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;
using Ixviro.Media;
using Ixviro.Media.Metadata;
using System.IO;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class RejectedDocumentVM : BaseLocalizedVM
    {
        #region Properties
        public EngineFileMetaInfo File { get; private set; }

        private OrganizeDocumentsFileErrors errorCode;
        public OrganizeDocumentsFileErrors ErrorCode
        {
            get { return errorCode; }
            protected set
            {
                errorCode = value;
                OnPropertyChanged("ErrorCode");
                // ErrorLabel is built from ErrorCode, so both changes are raised together.
                OnPropertyChanged("ErrorLabel");
            }
        }
        [LocalizableProperty]
        public string ErrorLabel
        {
            // The key is the fixed prefix followed by the enum value's text, e.g.
            // UnsupportedFormat gives "FilesWillNotBeProcessedBecauseUnsupportedFormat".
            get { return Translator.GetString("FilesWillNotBeProcessedBecause" + ErrorCode); }
        }

        public string FileName
        {
            get
            {                
                // If the inner file, its metadata or OriginalPath is missing or empty, the name is
                // taken from File.FullName instead. File itself must be non-null here.
                return File.File == null || File.File.MetaData == null || string.IsNullOrEmpty(File.File.MetaData.OriginalPath) ?
                    System.IO.Path.GetFileName(File.FullName) :
                    System.IO.Path.GetFileName(File.File.MetaData.OriginalPath);
            }
        }

        private string thumbPath;
        public string ThumbPath
        {
            get { return thumbPath; }
            set
            {
                thumbPath = value;               
                OnPropertyChanged("ThumbPath");
            }
        }

        public double RotationAngle
        {
            get
            {
                if (File != null && File.MetaData != null)
                {
                    // Only image metadata carries a display rotation; other metadata types, or
                    // none, give 0.
                    var MetaData = File.MetaData as ImageFileMetaData;
                    if (MetaData != null)                    
                        return   MetaData.DisplayRotationAngle;
                }
                return 0;
            }
        }

        #endregion

        public RejectedDocumentVM(EngineFileMetaInfo file, OrganizeDocumentsFileErrors errorCode)
        {
            File = file;
            ErrorCode = errorCode;

            // The file is not used as its own thumbnail for these two errors; every other code
            // shows the file from file.FullName.
            if (errorCode == OrganizeDocumentsFileErrors.UnsupportedFormat)
                ThumbPath = Icons.Generic;
            else if (errorCode == OrganizeDocumentsFileErrors.InvalidImageFile)
                ThumbPath = Icons.DemageImage;
            else
                ThumbPath = file.FullName;
        }
    }
}
