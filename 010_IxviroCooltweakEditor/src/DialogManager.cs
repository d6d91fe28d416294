/*
 * Builds file-open dialogs whose filter string comes from a document category. The first overload
 * uses a category's own formats and translated label; the second starts from the Images category,
 * adds the caller's formats and uses the caller's label.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixviro.Cooltweak.Configuration;
using Microsoft.Win32;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Editor
{
    public static class DialogManager
    {
        #region Public Methods

        public static OpenFileDialog GetOpenFileDialog(string title, DocumentCategories category)
        {
            DocumentCategory cat = DocumentCategory.GetCategory(category);
            // The category's label is passed through Translator, so the filter text follows the
            // current language.
            OpenFileDialog dlg = new OpenFileDialog() { Filter = cat.GetDialogFilter(Translator.GetString(cat.Category)), Title = title };
            return dlg;
        } // GetOpenFileDialog

        public static OpenFileDialog GetOpenFileDialog(string title, String documentTypesLabel, IList<FileFormats> formats)
        {
            // Formats are added to the object returned by GetCategory for Images, so the filter
            // lists the Images category's formats plus the given ones.
            DocumentCategory cat = DocumentCategory.GetCategory(DocumentCategories.Images);
            foreach (FileFormats format in formats)
            {
                cat.Formats.Add(format);
            }

            OpenFileDialog dlg = new OpenFileDialog() { Filter = cat.GetDialogFilter(documentTypesLabel), Title = title };
            return dlg;
        } // GetOpenFileDialog

        #endregion

    }
}
