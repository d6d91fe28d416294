/*
 * Describes a file or folder by its path, detected format and metadata, and saves or loads the
 * path as XML through the SettingsInfo base. The path constructor probes the file system: an
 * existing folder gets the Folder format, an existing file gets a format from its extension plus
 * its creation time, and a missing path is Undefined. XML loading and saving support only version
 * 1, where the node holds the full path as CDATA, and any other version throws.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;
using Ixviro.Media.Metadata;

#pragma warning disable 0659

namespace Ixviro.Cooltweak.Configuration
{
    #region FileMetaInfo
    [Serializable]
    public class FileMetaInfo : SettingsInfo
    {
        #region Fields
        private FileMetaData metadata;
        #endregion

        #region Properties
        public String FileId { get; set; }
        public FileInfo File { get; set; }
        public FileFormat Format { get; set; }
        /// <summary>
        /// Each assignment clears the new object's cache, so reused metadata drops values computed
        /// before; a null value is stored without that call.
        /// </summary>
        public FileMetaData MetaData
        {
            get { return this.metadata; }
            set
            {
                this.metadata = value;
                if (this.MetaData != null)
                {
                    this.MetaData.ClearCache();
                }
            }
        }

        #endregion
        #region Constructors

        public FileMetaInfo()
        {
            this.Format = FileFormat.Get(FileFormats.Undefined);
        }

        public FileMetaInfo(String filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                throw new InvalidArgumentException("filePath", "filePath cannot be null or empty");
            }

            this.File = new FileInfo(filePath);
            // Every path starts with UnknownFileMetaData, whatever format is found below.
            this.MetaData = new UnknownFileMetaData(filePath);

            if (this.File.Exists || Directory.Exists(filePath))
            {
                // The check above also passes for folders through Directory.Exists; the attribute
                // test then decides between folder and file.
                if ((System.IO.File.GetAttributes(filePath) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    this.Format = FileFormat.Get(FileFormats.Folder);
                }
                else
                {
                    this.MetaData.CreationDate = this.File.CreationTime;
                    // Path.GetExtension keeps the dot, so a path ending in "report.txt" passes
                    // ".txt"; a path with no extension passes an empty string.
                    this.Format = FileFormat.GetFromFileExtension(Path.GetExtension(filePath));
                }
            }
            else
            {
                this.Format = FileFormat.Get(FileFormats.Undefined);
            }
        }

        public FileMetaInfo(XElement node, Int32 version) :
            base(node, version)
        {
        }
        #endregion

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Both are reset first, so an empty node leaves File and Format null instead of
            // keeping earlier values.
            this.File = null;
            this.Format = null;

            switch (version)
            {
                case 1:
                    if (!String.IsNullOrEmpty(node.Value))
                    {
                        this.File = new FileInfo(node.Value);
                        this.Format = FileFormat.GetFromFileExtension(Path.GetExtension(node.Value));
                    }
                    break;


                default:
                    throw new InvalidArgumentException("version", String.Format("Unknown FileMetaInfo version. Version = {0}.", version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            switch (version)
            {
                case 1:
                    // A null File is written as empty CDATA, which loads back as a null File and a
                    // null Format.
                    return new XElement(XName.Get("File"),
                                        new XCData(this.File != null ? this.File.FullName : String.Empty));

                default:
                    throw new InvalidArgumentException("version", String.Format("Unknown FileMetaInfo version. Version = {0}.", version));
            }

        }
    }
    #endregion
}
