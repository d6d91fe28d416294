/*
 * Carries the limits and supported formats that a document provider applies when filtering files.
 * Every numeric limit defaults to its type's maximum, so an untouched context limits nothing.
 * SupportedFormats starts empty and is filled by the caller through the exposed list.
 */
namespace Ixviro.Tordalor.Editor.Services
{
    using System;
    using System.Collections.Generic;
    using Ixviro.Core.Enums;

    public class OrganizeDocumentContext
    {
        public int MaxSelectableDocuments { get; set; }

        public long MaxEnabledByteSize { get; set; }

        public long MaxFileWeight { get; set; }

        public int MaxFilePixelSize { get; set; }

        public string UserMessage { get; set; }

        public IList<FileFormats> SupportedFormats { get { return supportedFormats; } }

        private readonly IList<FileFormats> supportedFormats = new List<FileFormats>();

        public OrganizeDocumentContext()
        {
            MaxSelectableDocuments = Int32.MaxValue;
            MaxEnabledByteSize = Int64.MaxValue;
            MaxFileWeight = Int64.MaxValue;
            MaxFilePixelSize = Int32.MaxValue;
        }
    }
}
