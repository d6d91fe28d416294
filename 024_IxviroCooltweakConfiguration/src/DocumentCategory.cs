using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] Class DocumentCategory
    /// </summary>
    /// <remarks>
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    public class DocumentCategory
    {
        #region Fields protecte
        private DocumentCategories _category;
        #endregion

        #region Fields protected
        /// <summary>
        /// [*REM*::]
        /// </summary>
        protected readonly IList<FileFormats> formats = new List<FileFormats>();
        #endregion

        #region Constructeurs protected
        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="category"></param>
        protected DocumentCategory(DocumentCategories category)
        {
            // Formats are filled in by category; a category with no case here keeps an empty list,
            // and GetDialogFilter then returns null for it.
            Category = category;
            switch (category)
            {
                case DocumentCategories.Images:
                    // The first entry of each list comes first in the dialog pattern, so
                    // reordering these adds changes the filter text.
                    Formats.Add(FileFormats.Jpeg);// JPEG is the default image format => Jpeg
                    Formats.Add(FileFormats.Png);
                    Formats.Add(FileFormats.Jpg);
                    Formats.Add(FileFormats.Bmp);
                    break;
                case DocumentCategories.Videos:
                    Formats.Add(FileFormats.Qt);// QuickTime is the default video format => Qt
                    Formats.Add(FileFormats.QuickTime);
                    Formats.Add(FileFormats.Mov);
                    Formats.Add(FileFormats.Mpeg);
                    break;
                case DocumentCategories.Sounds:
                    Formats.Add(FileFormats.Mp3);
                    break;
            }
        }
        #endregion

        #region Proprits
        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <value></value>
        public DocumentCategories Category
        {
            get
            {
                return _category;
            }

            protected set
            {
                _category = value;
            }
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <value></value>
        public IList<FileFormats> Formats
        {
            get
            {
                return formats;
            }
        }
        #endregion

        #region Methodes Publiques Statiques
        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public static DocumentCategory GetCategory(DocumentCategories category)
        {
            // Each call builds a new instance with its own Formats list, so edits to one result
            // never reach another.
            return new DocumentCategory(category);
        }
        #endregion

        #region Methodes Publiques
        /// <summary>
        /// [FR::] Gçre et retourne la liste des filtres de recherche pour un OpenFileDialog
        /// [EN::]
        /// </summary>
        /// <param name="label">Intitul de la catgorie de document</param>
        /// <returns></returns>
        public string GetDialogFilter(string label)
        {
            // An empty format list gives null rather than a filter string, so callers must check
            // for null before adding it to a dialog filter.
            if (Formats.Count == 0)
            {
                return null;
            }

            // Each format maps to its own extension list; the per-format patterns are then joined
            // with ';' into a single pattern group.
            var extensionsCollection = Formats.Select(o => Ixviro.Media.FileFormat.Get(o))
                .ToList();
            var matchFiles = new List<string>();
            foreach (var e in extensionsCollection)
            {
                matchFiles.Add(string.Join(";", e.Extensions.Select(o => @"*." + o)));
            }

            // The text before the '|' is the label shown to the user and the text after it is the
            // match pattern, e.g. "Images (jpeg, png) | *.jpeg;*.png".
            return string.Format(
                @"{0} ({1}) | {2}",
                label,
                string.Join(", ", Formats.Select(o => o.ToString().ToLowerInvariant())),
                string.Join(";", matchFiles)
            );
        }
        #endregion
    }
}
