using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;
using Ixviro.Core.Exceptions;
using Ixviro.Medias.Tools;
using Ixviro.Core.Enums;
using System.Collections;
using System.Reflection;
using Ixviro.Core;
using InvalidOperationException = Ixviro.Core.Exceptions.InvalidOperationException;

namespace Ixviro.Media
{
    /// <summary>
    /// Class that extract all resources from a file.
    /// </summary>
    public class ResourceExtractor : IDisposable
    {
        private IntPtr hModule = IntPtr.Zero;

        private readonly ResourceListInfo resources = new ResourceListInfo();

        /// <summary>
        /// Get the list of all resources.
        /// </summary>
        public ResourceListInfo Resources { get { return resources; } }

        /// <summary>
        /// Define the filename of the file.
        /// </summary>
        public string Filename { get; protected set; }

        /// <summary>
        /// Return the number of resources in the file.
        /// </summary>
        public int ResourceCount { get { return Resources.Names.Count; } }

        /// <summary>
        /// Create a new instance of the <see cref="ResourceExtractor"/> class.
        /// </summary>
        /// <param name="filename">The file name of the file can be an executable file or a resource (*.dll/*.res).</param>
        public ResourceExtractor(string filename)
        {
            if (string.IsNullOrEmpty(filename)) throw new InvalidArgumentException("filename", Module.az<string>(4222443091u));
            if (!new FileInfo(filename).Exists) throw new InvalidArgumentException("filename", String.Format(Module.az<string>(969882029u), filename));

            try
            {
                // A reflection-only load reads the manifest without running code. Native files
                // fail here with one of the exceptions below and go through the Win32 path
                // instead.
                this.assembly = Assembly.ReflectionOnlyLoadFrom(filename);
                this.LoadManagedAssembly();
            }

            catch (FileLoadException)
            {
                LoadUnmanagedAssembly(filename);
            }
            catch (BadImageFormatException)
            {
                LoadUnmanagedAssembly(filename);
            }
        }

        /// <summary>
        /// Finalizer of the class.
        /// </summary>
        ~ResourceExtractor()
        {
            // The finalizer runs the same cleanup, so the unmanaged strings and the module handle
            // are still released when Dispose is never called.
            Dispose();
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        public void Dispose()
        {
            // The unmanaged name copies have to be freed before the list is cleared, because
            // afterwards nothing references them.
            foreach (var item in Resources.Names)
                ((ResourceName)item).Free();

            Resources.Names.Clear(); // Delete all resources

            if (hModule != IntPtr.Zero)
            {
                try
                {
                    FreeLibrary(hModule);
                }
                catch
                {
                }
                // Reset the handle so a second Dispose, for example from the finalizer, does not
                // free it again.
                hModule = IntPtr.Zero;
            }
        }

        #region Resources

        /// <summary>
        /// Is used to get all resources of the file.
        /// </summary>
        public class ResourceListInfo
        {
            /// <summary>
            /// Gets the list of all resources of the file.
            /// </summary>
            public IList<IResourceName> Names { get { return names; } }

            /// <summary>
            /// A list of all resources.
            /// </summary>
            protected readonly List<IResourceName> names = new List<IResourceName>();

        }

        /// <summary>
        /// Represent the type of the resource. There's no guarantee that this list of resources is inclusive.
        /// </summary>
        public enum ResourceTypes : int
        {
            /// <summary>
            /// Special stub to represent a NULL or unknown resource.
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// Represent a Bitmap resource.
            /// </summary>
            Bitmap = 2,
            /// <summary>
            /// Represent an Icon resource.
            /// </summary>
            Icon = 3,
            /// <summary>
            /// Represent a String resource.
            /// </summary>
            String = 6,
            /// <summary>
            /// Named must be "Font" (can be a FONTDIR or FONTDIR META).
            /// </summary>
            Font = 8,

            ApplicationDefinedRawData = 10,
            /// <summary>
            /// Represent an icon group directory, whose entries name separate Icon (3) resources
            /// by id.
            /// </summary>
            DeviceIndependantIcon = 14,
        }

        /// <summary>
        /// Represent a big container resource.
        /// </summary>
        public interface IResourceName
        {
            bool IsManaged { get; }

            IntPtr Id { get; }

            string ContainerName { get; }

            string Name { get; }

            ResourceTypes ResourceType { get; }

            FileFormat Format { get; }

            IntPtr GetUnmanagedValue();
        }

        /// <summary>
        /// Represent a single resource.
        /// </summary>
        [DebuggerDisplay("ResourceName: Type={ResourceType}, Id={Id}, Name={Name}")]
        protected class ResourceName : IResourceName
        {
            public bool IsManaged { get; protected set; }

            public IntPtr Id { get; protected set; }

            public string Name { get; protected set; }

            public string ContainerName { get; protected set; }

            public ResourceTypes ResourceType { get; protected set; }

            public FileFormat Format { get; protected set; }

            private IntPtr hGlobal = IntPtr.Zero;

            /// <summary>
            /// Create an instance of resource containing useful informations.
            /// </summary>
            /// <param name="lpName">Represent the name or the id of the resource.</param>
            /// <param name="type">Represent the type of the resource.</param>
            public ResourceName(IntPtr lpName, ResourceTypes type, FileFormat format)
            {
                this.IsManaged = false;

                this.ResourceType = type;

                this.Format = format;

                // Shift it by 16 bits and check whether it's a
                // "MAKEINTRESOURCE" value.
                if ((((long)lpName) >> 16) == 0)
                {
                    // It is, so let's take it as a number.
                    this.Id = (IntPtr)lpName;
                    this.Name = null;
                }
                else
                {
                    // It's not, so this is a name.
                    this.Id = IntPtr.Zero;
                    // The string pointer is only valid during the enumeration callback, so it is
                    // copied into a managed string right away.
                    this.Name = Marshal.PtrToStringAuto(lpName);
                }
            }

            public ResourceName(string name, string containerName, ResourceTypes type, FileFormat format)
            {
                this.IsManaged = true;
                this.Name = name;
                
                this.ContainerName = containerName;

                this.ResourceType = type;

                this.Format = format;
            }

            public IntPtr GetUnmanagedValue()
            {
                if (Name == null)
                    return this.Id;

                // A new unmanaged copy of the name is made on every call, and only the most recent
                // one is kept for Free. Free must be called before this object is dropped.
                this.hGlobal = Marshal.StringToHGlobalAuto(Name);
                return this.hGlobal;
            }

            public void Free()
            {
                if (this.hGlobal != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(this.hGlobal);
                    }
                    catch
                    {
                    }
                    this.hGlobal = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Get a resource from its name.
        /// </summary>
        /// <param name="name">The resource you want to get.</param>
        /// <returns>Returns the resource, or <c>null</c> if it cannot be found.</returns>
        public object GetResourceByName(IResourceName name)
        {
            if (name == null) return null;

            if (!name.IsManaged)
            {
                // Unmanaged resources are loaded from hModule. This path needs the native load to
                // have succeeded.
                var data = this.GetResourceData(hModule, name);

                return this.GetUnmanagedResource(name, data);
            }

            // A resource without a container is a raw manifest stream. Otherwise it is an entry
            // inside a .resources container and has to be found by key.
            if (string.IsNullOrEmpty(name.ContainerName))
            {
                using (var stream = this.assembly.GetManifestResourceStream(name.Name))
                {
                    if (stream != null)
                    {
                        using (var mstream = this.WrapStream(stream))
                        {
                            return this.GetManagedResource(name, mstream);
                        }
                    }
                }

                return null;
            }

            using (var stream = this.assembly.GetManifestResourceStream(name.ContainerName))
            {
                using (IResourceReader reader = new ResourceReader(stream))
                {
                    var list = reader.GetEnumerator();

                    while (list.MoveNext())
                    {
                        // Keys are compared exactly and with case sensitivity. The first match
                        // wins, and entries that are not streams are skipped.
                        if ((string)list.Key != name.Name) continue;

                        using (var value = list.Value as Stream)
                        {
                            if (value != null)
                            {
                                using (var mstream = this.WrapStream(value))
                                {
                                    return this.GetManagedResource(name, mstream);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Save a resource to the specified path.
        /// </summary>
        /// <param name="name">The resource you want to save.</param>
        /// <param name="path">The path where you want to save the resource.</param>
        /// <returns>Returns if the operation is a success or not.</returns>
        public bool SaveResourceByName(IResourceName name, string path)
        {
            if (name == null) return false;

            if (!name.IsManaged)
            {
                // If no data is found, an empty array is used so that an empty file is still
                // written.
                var stream = this.GetResourceData(hModule, name) ?? new byte[0];

                using (var mstream = new MemoryStream(stream))
                {
                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        if (name.Format != null)
                        {
                            Icon ico;
                            Bitmap bmp;

                            if (name.Format.Format == Ixviro.Core.Enums.FileFormats.Icon && (ico = name.ResourceType == ResourceTypes.Icon ? this.BuildIconFromImage(stream) : this.BuildIconFromStream(mstream)) != null)
                            {
                                ico.Save(fileStream);
                                return true;
                            }

                            // If icon rebuilding returned null, the GDI path reads the same stream
                            // again.
                            if (name.Format.IsGDISupported && (bmp = System.Drawing.Image.FromStream(mstream) as Bitmap) != null)
                            {
                                bmp.Save(fileStream, name.Format.GDIFileFormat);
                                return true;
                            }
                        }

                        return this.CopyStream(mstream, fileStream);
                    }
                }
            }

            if (string.IsNullOrEmpty(name.ContainerName))
            {
                using (var stream = this.assembly.GetManifestResourceStream(name.Name))
                {
                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        if (name.Format != null)
                        {
                            Icon ico;

                            if (name.Format.Format == Ixviro.Core.Enums.FileFormats.Icon && (ico = stream != null ? new Icon(this.WrapStream(stream)) : null) != null)
                            {
                                ico.Save(fileStream);
                                return true;
                            }
                        }

                        return this.CopyStream(stream, fileStream);
                    }
                }
            }

            using (var stream = this.assembly.GetManifestResourceStream(name.ContainerName))
            {
                using (IResourceReader reader = new ResourceReader(stream))
                {
                    var list = reader.GetEnumerator();

                    while (list.MoveNext())
                    {
                        if ((string)list.Key != name.Name) continue;

                        using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                            if (name.Format != null)
                            {
                                Icon ico;

                                if (name.Format.Format == Ixviro.Core.Enums.FileFormats.Icon && (ico = list.Value is Stream ? new Icon(this.WrapStream((Stream)list.Value)) : null) != null)
                                {
                                    ico.Save(fileStream);
                                    return true;
                                }
                            }

                            // A managed icon is already an .ico file; the copy follows only when
                            // none was read, so list.Value is still whole.
                            using (var value = list.Value as Stream)
                            {
                                return this.CopyStream(value, fileStream);
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static Icon[] SplitIcon(Icon icon)
        {
            if (icon == null)
                throw new ArgumentNullException("icon");

            var buffer = (byte[])null;

            using (MemoryStream ms = new MemoryStream())
            {
                icon.Save(ms);

                buffer = ms.ToArray();
            }

            List<Icon> iconList = new List<Icon>();

            short count = BitConverter.ToInt16(buffer, 4);

            for (int index = 0; index < count; index++)
            {
                // Each ICONDIRENTRY is 16 bytes after the 6-byte ICONDIR header; bytes 8..11 of an
                // entry hold the image size and bytes 12..15 its offset. For entry 2: size at
                // 6+32+8=46, offset at 6+32+12=50.
                int imageSize = BitConverter.ToInt32(buffer, 6 + ((16 * index) + 8));

                int imageOffset = BitConverter.ToInt32(buffer, 6 + ((16 * index) + 12));

                using (MemoryStream stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        // Reuses the reserved and type words of the source header, then writes a
                        // count of 1 so each output holds a single image.
                        writer.Write(buffer, 0, 4);
                        writer.Write((short)1);

                        // Copies the first 12 bytes of the entry (dimensions, colours, planes, bit
                        // count, size) and replaces the offset with 22, the 6-byte header plus one
                        // 16-byte entry, so the image data follows at once.
                        writer.Write(buffer, 6 + (16 * index), 12);
                        writer.Write(22);

                        writer.Write(buffer, imageOffset, imageSize);

                        // Icon reads from the current position, so the stream must be rewound
                        // before it is passed in.
                        stream.Seek(0L, SeekOrigin.Begin);

                        iconList.Add(new Icon(stream));
                    }
                }
            }

            return iconList.ToArray();
        }

        protected Icon BuildIconFromStream(MemoryStream stream)
        {
            if (stream != null && stream.Length > 0)
            {
                var data = stream.ToArray();

                using (MemoryStream result = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(result))
                    {
                        // The data is a group icon directory: a 6-byte header followed by 14-byte
                        // entries whose last two bytes are a resource id rather than a file
                        // offset. The file layout uses 16-byte entries with a 4-byte offset, so
                        // the entries are rewritten.
                        var count = BitConverter.ToUInt16(data, 4);
                        // Image data starts after the header and all file entries. For 3 images
                        // that is 6 + 16*3 = 54.
                        var iOffset = 6 + 16 * count;
                        writer.Write(data, 0, 6);
                        for (int i = 0; i < count; i++)
                        {
                            // Entries are 16 bytes in the output but 14 in the input, so reading
                            // and writing positions use different strides.
                            writer.Seek(6 + 16 * i, SeekOrigin.Begin);
                            writer.Write(data, 6 + 14 * i, 12);
                            writer.Write(iOffset);

                            // This id names a separate icon resource (type 3) that holds the image
                            // bytes for this entry.
                            var hGlobal = (IntPtr)BitConverter.ToUInt16(data, 6 + 14 * i + 12);

                            // This needs the native module from LoadUnmanagedAssembly. If that id
                            // cannot be found, GetResourceData throws.
                            byte[] hGlobalData = this.GetResourceData(hModule, hGlobal, (int)ResourceTypes.Icon);

                            // The writer goes back and forth between the entry table and the image
                            // area, so its position is set explicitly every time.
                            writer.Seek((int)iOffset, SeekOrigin.Begin);

                            writer.Write(hGlobalData, 0, hGlobalData.Length);

                            // Each image is placed right after the previous one. For sizes 744 and
                            // 296 from offset 54, the images land at 54 and 798.
                            iOffset += hGlobalData.Length;
                        }

                        result.Seek(0L, SeekOrigin.Begin);

                        return new Icon(result);
                    }
                }
            }

            return null;
        }
        #endregion

        #region Delegates, Events & Callback

        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
        private delegate bool EnumResNameDelegate(IntPtr hModule, int lpszType, IntPtr lpszName, IntPtr lParam);

        #endregion

        /// <summary>
        /// Field where the assembly is stored when the file is a managed assembly.
        /// </summary>
        private Assembly assembly = null;

        /// <summary>
        /// Load the resources when the library is managed (.NET assembly).
        /// </summary>
        protected void LoadManagedAssembly()
        {
            // Store all resource names in the resources list.
            foreach (var mRes in this.assembly.GetManifestResourceNames())
            {
                using (var stream = this.assembly.GetManifestResourceStream(mRes))
                {
                    try
                    {
                        using (var reader = new ResourceReader(stream))
                        {
                            var list = reader.GetEnumerator();

                            while (list.MoveNext())
                            {
                                // Each key inside a .resources container is listed with that
                                // container as its parent.
                                this.AddManagedResourceFromName((string)list.Key, mRes);
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // ResourceReader rejects streams that are not in .resources format. The
                        // manifest stream is then listed as a single resource by itself.
                        this.AddManagedResourceFromName(mRes, null);
                    }
                }
            }
        }

        /// <summary>
        /// Add a resource to the resource list.
        /// </summary>
        /// <param name="name">The name of the managed resource.</param>
        protected void AddManagedResourceFromName(string name, string containerName)
        {
            if(!string.IsNullOrEmpty(name))
            {
                // The file format comes only from the extension of the name. Names whose format
                // WPF does not support are not listed.
                var format = FileFormat.GetFromFileExtension(new FileInfo(name).Extension);

                ResourceTypes type = ResourceTypes.Undefined;

                if (format.IsWPFSupported)
                {
                    if (format.Format == Ixviro.Core.Enums.FileFormats.Icon)
                        type = ResourceTypes.Icon;
                    else
                        type = ResourceTypes.Bitmap;

                    Resources.Names.Add(new ResourceName(name, containerName, type, format));
                }
            }
        }

        /// <summary>
        /// Safely encapsulate a stream into a MemoryStream.
        /// </summary>
        /// <param name="stream">The stream that will be encapsulated.</param>
        /// <returns>The new MemoryStream that will contain the same values as the specified stream.</returns>
        protected MemoryStream WrapStream(Stream stream)
        {
            if (stream == null)
                return null;

            var result = new MemoryStream();

            result.Seek(0, SeekOrigin.Begin);

            int read = stream.ReadByte();
            // ReadByte returns -1 at the end of the stream. The result is rewound so callers read
            // it from the start.
            while (read >= 0)
            {
                result.WriteByte((byte)read);
                read = stream.ReadByte();
            }

            result.Seek(0, SeekOrigin.Begin);

            return result;
        }

        /// <summary>
        /// Copy the content of a stream to another.
        /// </summary>
        /// <param name="source">Where the data are taken from.</param>
        /// <param name="destination">Where the data are written to.</param>
        /// <returns>If the operation is a success or not.</returns>
        protected bool CopyStream(Stream source, Stream destination)
        {
            if (source != null)
            {
                int read = source.ReadByte();
                while (read >= 0)
                {
                    // When destination is null, the source is still read to the end and the method
                    // still returns true.
                    if (destination != null) destination.WriteByte((byte)read);
                    read = source.ReadByte();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the managed resource from a name and a (.NET managed) stream.
        /// </summary>
        /// <param name="name">The name of the resource.</param>
        /// <param name="stream">The stream.</param>
        /// <returns>Returns an object, if the operation failed, the object will be the binary data.</returns>
        protected object GetManagedResource(IResourceName name, MemoryStream stream)
        {
            if (name == null)
                return null;

            if (name.IsManaged && stream != null)
            {
                try
                {
                    if (name.Format != null)
                    {
                        if (name.Format.IsWPFSupported)
                        {
                            var bmp = new BitmapImage();
                            // The OnLoad cache makes the bitmap decode completely during EndInit,
                            // so closeStream can be disposed once it returns. ConvertBitmap leaves
                            // it at its end, so it is rewound first.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.BeginInit();
                            using (var closeStream = Ixviro.Medias.Tools.WpfBitmapTools.ConvertBitmap(stream, name.Format.Format, null, null))
                            {
                                closeStream.Seek(0, SeekOrigin.Begin);
                                bmp.StreamSource = closeStream;
                                bmp.EndInit();
                            }
                            return bmp;
                        }

                        // A format only GDI supports gives a GDI image, and any exception returns
                        // the raw bytes. GDI reads its stream for the image's lifetime, so it gets
                        // a copy that the caller's using does not dispose.
                        if (name.Format.IsGDISupported)
                        {
                            return System.Drawing.Image.FromStream(new MemoryStream(stream.ToArray()));
                        }
                    }

                    return null;
                }
                catch (Exception)
                {
                    return stream.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Load the resources when the library is unmanaged (native one)
        /// </summary>
        protected void LoadUnmanagedAssembly(string filename)
        {
            // The value 2 is LOAD_LIBRARY_AS_DATAFILE. It maps the resources without running the
            // module's entry point.
            hModule = LoadLibraryEx(filename, IntPtr.Zero, 2); // Load as a data file

            int error;

            #region Handling Errors
                        
            if (hModule == IntPtr.Zero)
            {
                error = Marshal.GetLastWin32Error();

                // Win32 error codes 2 (ERROR_FILE_NOT_FOUND) and 193 (ERROR_BAD_EXE_FORMAT) each
                // get their own argument exception.
                if (error == 2) // Module not found
                    throw new InvalidArgumentException("filename", String.Format(Module.ax<string>(176289804u), filename));

                if (error == 193) // Bad format
                    throw new InvalidArgumentException("filename", String.Format(Module.ax<string>(3181425540u), filename));

                throw new InvalidOperationException(Module.bb<string>(3814371122u), String.Format(Module.bb<string>(620081899u), filename));
            }

            #endregion

            #region Getting Resource

            // A module mapped as a data file has no module file name, so take the full path of the file.
            Filename = new FileInfo(filename).FullName;

            // Only the types listed in ResourceTypes are enumerated. Resources of any other type
            // are never listed.
            foreach (ResourceTypes resType in Enum.GetValues(typeof(ResourceTypes)))
            {
                if (resType != ResourceTypes.Undefined)
                    EnumResourceNames(hModule, (int)resType, new EnumResNameDelegate(this.EnumResNameCallBack), IntPtr.Zero);
            }

            #endregion
        }

        /// <summary>
        /// Address the unmanaged resource dynamically.
        /// </summary>
        /// <param name="hmodule">The file's handle.</param>
        /// <param name="lpszType">The type of the resource.</param>
        /// <param name="lpszName">The name of the resource.</param>
        /// <param name="lParam">Unused; the names are stocked in <see cref="Resources"/>.</param>
        /// <returns>Return <c>true</c> if the process is not terminated.</returns>
        protected bool EnumResNameCallBack(IntPtr hmodule, int lpszType, IntPtr lpszName, IntPtr lParam)
        {
            try
            {
                var format = Core.Enums.FileFormats.Undefined;

                ResourceTypes typeInfo = (ResourceTypes)lpszType;

                if (typeInfo == ResourceTypes.Icon || typeInfo == ResourceTypes.DeviceIndependantIcon) format = FileFormats.Icon;
                else if (typeInfo == ResourceTypes.Bitmap) format = FileFormats.Bitmap;

                FileFormat res = null;
                if (format != Core.Enums.FileFormats.Undefined) res = FileFormat.Get(format);

                // Any exception is swallowed and true is returned, so one bad entry never stops
                // the enumeration.
                Resources.Names.Add(new ResourceName(lpszName, (ResourceTypes)lpszType, res));
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Build an Icon from unmanaged data (transform it architecture).
        /// </summary>
        /// <param name="data">The unmanaged data.</param>
        /// <returns>The built icon.</returns>
        protected Icon BuildIconFromData(byte[] data)
        {
            Icon result;

            int iOffset = 0;
            int count;

            using (var mstream = new MemoryStream())
            {
                using (var writter = new BinaryWriter(mstream))
                {
                    // Same rebuild from group directory to icon file as BuildIconFromStream, done
                    // here on the raw bytes.
                    count = BitConverter.ToUInt16(data, 4);
                    iOffset = 6 + 16 * count;
                    writter.Write(data, 0, 6);
                    for (int i = 0; i < count; i++)
                    {
                        writter.Seek(6 + 16 * i, SeekOrigin.Begin);

                        writter.Write(data, 6 + 14 * i, 12);
                        writter.Write(iOffset);

                        IntPtr hGlobal = (IntPtr)BitConverter.ToUInt16(data, (6 + 14 * i) + 12);

                        byte[] hGlobalData = GetResourceData(hModule, hGlobal, (int)ResourceTypes.Icon);

                        writter.Seek(iOffset, SeekOrigin.Begin);
                        writter.Write(hGlobalData, 0, hGlobalData.Length);

                        iOffset += hGlobalData.Length;
                    }

                    mstream.Seek(0, SeekOrigin.Begin);

                    result = new Icon(mstream);
                }
            }

            return result;
        }

        /// <summary>
        /// Build an Icon from a single Icon resource, a DIB or a PNG image, as a one-image .ico.
        /// </summary>
        /// <param name="data">The unmanaged data.</param>
        /// <returns>The built icon.</returns>
        protected Icon BuildIconFromImage(byte[] data)
        {
            // The entry takes its width and height from the image header, where a DIB's height
            // counts both masks; a DIB's planes and bit count (bytes 12 to 15) match the entry's.
            bool png = data[0] == 0x89;

            using (var mstream = new MemoryStream())
            {
                using (var writter = new BinaryWriter(mstream))
                {
                    writter.Write(new byte[] { 0, 0, 1, 0, 1, 0, png ? data[19] : data[4], png ? data[23] : (byte)(BitConverter.ToInt32(data, 8) / 2), 0, 0 });
                    writter.Write(png ? 0 : BitConverter.ToInt32(data, 12));
                    writter.Write(data.Length);
                    // The image follows the 6-byte header and the one 16-byte entry.
                    writter.Write(22);
                    writter.Write(data);

                    mstream.Seek(0, SeekOrigin.Begin);

                    return new Icon(mstream);
                }
            }
        }

        /// <summary>
        /// Build an Bitmap from unmanaged data (transform it architecture).
        /// </summary>
        /// <param name="data">The unmanaged data.</param>
        /// <returns>The built bitmap.</returns>
        protected Bitmap BuildBitmapFromData(byte[] data)
        {
            using (var mstream = new MemoryStream(data))
            {
                // GDI+ may need its source stream for as long as the image lives, and this one is
                // disposed on return.
                return (Bitmap)Bitmap.FromStream(mstream);
            }
        }

        /// <summary>
        /// Get the unmanaged data from specified handle, name and type.
        /// </summary>
        /// <param name="hModule">The handle to the module. The LoadLibrary or GetModuleHandle function returns this handle.</param>
        /// <param name="lpName">The name of the resource.</param>
        /// <param name="lpType">The resource type.</param>
        /// <returns>Returns all data from the specified resource.</returns>
        protected byte[] GetResourceData(IntPtr hModule, IntPtr lpName, int lpType)
        {
            byte[] managedArray = null;
            IntPtr hRes = FindResource(hModule, lpName, lpType);
            if (hRes == IntPtr.Zero)
            {
                throw new InvalidOperationException(Module.ax<string>(2504263971u), Module.ba<string>(3653902694u));
            }

            IntPtr hGlobal = LoadResource(hModule, hRes);
            if (hGlobal == IntPtr.Zero)
            {
                throw new InvalidOperationException(Module.bb<string>(404591907u), Module.az<string>(2443847526u));
            }

            IntPtr pointer = LockResource(hGlobal);
            if (pointer == IntPtr.Zero)
            {
                throw new InvalidOperationException(Module.az<string>(2265970338u), Module.bb<string>(4065346981u));
            }

            // Resources with zero length are treated as a failure rather than returned as an empty
            // array.
            int length = SizeofResource(hModule, hRes);
            if (length == 0)
            {
                throw new InvalidOperationException(Module.az<string>(1579671110u), Module.ay<string>(2328611215u));
            }

            managedArray = new byte[length];
            Marshal.Copy(pointer, managedArray, 0, managedArray.Length);

            return managedArray;
        }

        /// <summary>
        /// Get the unmanaged data from specified resource name.
        /// </summary>
        /// <param name="hModule">The handle of the module</param>
        /// <param name="name">The specified resource name.</param>
        /// <returns>Returns data gotten.</returns>
        protected byte[] GetResourceData(IntPtr hModule, IResourceName name)
        {
            IntPtr unmanagedValue = name.GetUnmanagedValue();
            // Strings are enumerated by block, so a String resource returns a whole block of
            // strings.
            return this.GetResourceData(hModule, unmanagedValue, (int)name.ResourceType);
        }

        /// <summary>
        /// Get the resource unmanaged.
        /// </summary>
        /// <param name="name">The name of the resource.</param>
        /// <param name="data">The data of the resource.</param>
        /// <returns>Returns an object, if the operation failed, the object will be the binary data.</returns>
        protected object GetUnmanagedResource(IResourceName name, byte[] data)
        {
            if (name != null && data != null && data.Length > 0 && !name.IsManaged)
            {
                try
                {
                    var format = name.ResourceType;
                    switch (format)
                    {
                        case ResourceTypes.Bitmap:
                            return this.BuildBitmapFromData(data);
                        case ResourceTypes.Icon:
                            return this.BuildIconFromImage(data);
                        case ResourceTypes.DeviceIndependantIcon:
                            return this.BuildIconFromData(data);

                        case ResourceTypes.String:
                            // A string block holds 16 entries, each a UTF-16 character count
                            // followed by that many UTF-16 characters; they are returned one per
                            // line, empty entries included.
                            var strings = new List<string>();
                            for (int i = 0; strings.Count < 16 && i + 2 <= data.Length; i += 2 + BitConverter.ToUInt16(data, i) * 2)
                                strings.Add(Encoding.Unicode.GetString(data, i + 2, BitConverter.ToUInt16(data, i) * 2));
                            return string.Join(Environment.NewLine, strings);

                        case ResourceTypes.ApplicationDefinedRawData:
                        case ResourceTypes.Font:

                        // Types that are not handled, or not understood, are returned as raw
                        // bytes.
                        default:                            
                            return data;
                    }
                }
                catch(Exception)
                {
                    // If building the object fails, the raw bytes are returned rather than an
                    // exception.
                    return data;
                }
            }
            return null;
        }


        #region Win32 - Native Methods

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, int dwFlags);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int GetModuleFileName(IntPtr hModule, StringBuilder builder, int length);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EnumResourceNames(IntPtr hModule, int lpszType, EnumResNameDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr FindResource(IntPtr hModule, IntPtr lpName, int lpType);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern IntPtr LockResource(IntPtr hResData);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern int SizeofResource(IntPtr hModule, IntPtr hResInfo);
        #endregion
    }
}
