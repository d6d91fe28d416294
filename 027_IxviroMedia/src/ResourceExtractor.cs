using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;

using Ixviro;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;
using Ixviro.Medias.Tools;

namespace Ixviro.Media
{
	/// <summary>
	/// Wraps either a managed assembly, read through its manifest resources, or a native module
	/// loaded with LoadLibrary; the constructor picks one, and the other path's fields stay unset.
	/// </summary>
	public class ResourceExtractor : IDisposable
	{
		/// <summary>
		/// The numeric values are the Win32 resource type ids. They are passed unchanged as the
		/// lpType of EnumResourceNames and FindResource, so they must not be renumbered.
		/// </summary>
		public enum ResourceTypes
		{
			Undefined = 0,

			Bitmap = 2,
			Icon = 3,
			String = 6,
			Font = 8,

			ApplicationDefinedRawData = 10,

			/// <summary>
			/// Used for the icon group resource, whose entries point at separate Icon (3) resources
			/// by id rather than holding the image bytes.
			/// </summary>
			DeviceIndependantIcon = 14,
		}

		// Provide a common interface for reading the resources in both managed and
		// unmanaged windows dlls/exes/etc.  It provides just the resource name,
		// and the type enumeration.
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

		protected class ResourceName : IResourceName
		{
			private bool isManaged;
			private IntPtr id = IntPtr.Zero, unmanagedValue = IntPtr.Zero;
			private string name, containerName;
			private ResourceTypes resourceType;
			private FileFormat format;

			/// <summary>
			/// Native name from EnumResourceNames: either an integer id packed in the pointer or a
			/// pointer to a string that is only valid during the callback, so it is copied out
			/// here.
			/// </summary>
			public ResourceName(IntPtr lpName, ResourceTypes type, FileFormat format)
			{
				this.IsManaged = false;
				this.ResourceType = type;
				this.Format = format;

				// IS_INTRESOURCE(x) (((ULONG_PTR)(x) >> 16) == 0)
				if ((((ulong)lpName.ToInt64()) >> 16) == 0)
				{
					// It's an int resource.
					this.Id = lpName;
					this.Name = null;
				}
				else
				{
					this.Id = IntPtr.Zero;
					this.Name = Marshal.PtrToStringAuto(lpName);
				}
			}

			/// <summary>
			/// Managed name. containerName is the .resources stream holding the entry, or null when
			/// the name is itself a manifest resource.
			/// </summary>
			public ResourceName(string name, string containerName, ResourceTypes type, FileFormat format)
			{
				this.IsManaged = true;
				this.Name = name;
				this.ContainerName = containerName;
				this.ResourceType = type;
				this.Format = format;
			}

			public bool IsManaged
			{
				get { return this.isManaged; }
				protected set { this.isManaged = value; }
			}

			public IntPtr Id
			{
				get { return this.id; }
				protected set { this.id = value; }
			}

			public string Name
			{
				get { return this.name; }
				protected set { this.name = value; }
			}

			public string ContainerName
			{
				get { return this.containerName; }
				protected set { this.containerName = value; }
			}

			public ResourceTypes ResourceType
			{
				get { return this.resourceType; }
				protected set { this.resourceType = value; }
			}

			public FileFormat Format
			{
				get { return this.format; }
				protected set { this.format = value; }
			}

			/// <summary>
			/// For string names this allocates unmanaged memory that stays owned by this object
			/// until Free; integer ids are returned as they are, with nothing allocated.
			/// </summary>
			public IntPtr GetUnmanagedValue()
			{
				if (this.Name == null)
					return this.Id;
				this.unmanagedValue = Marshal.StringToHGlobalAuto(this.Name);
				return this.unmanagedValue;
			}

			/// <summary>
			/// Only memory from GetUnmanagedValue is released, so calling this repeatedly or on
			/// id-based names does nothing.
			/// </summary>
			public void Free()
			{
				if (this.unmanagedValue != IntPtr.Zero)
				{
					try { Marshal.FreeHGlobal(this.unmanagedValue); }
					catch { }
					this.unmanagedValue = IntPtr.Zero;
				}
			}
		}

		// Encapsulates enumerated resource information we're interested in.
		public class ResourceListInfo
		{
			protected readonly List<IResourceName> names;

			public ResourceListInfo()
			{
				this.names = new List<IResourceName>();
			}

			public IList<IResourceName> Names
			{
				get { return this.names; }
			}
		}

		// Callback definition used by the unmanaged method EnumResourceNames.
		[UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
		private delegate bool EnumResNameProc(IntPtr hModule, int lpszType, IntPtr lpszName, IntPtr lParam);

		// Native methods
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, int dwFlags);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool FreeLibrary(IntPtr hModule);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int GetModuleFileName(IntPtr hModule, StringBuilder lpFilename, int nSize);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool EnumResourceNames(IntPtr hModule, int lpszType, EnumResNameProc lpEnumFunc, IntPtr lParam);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr FindResource(IntPtr hModule, IntPtr lpName, int lpType);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr LockResource(IntPtr hResData);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int SizeofResource(IntPtr hModule, IntPtr hResInfo);

		private Assembly managedAssembly;

		private IntPtr libraryHandle = IntPtr.Zero;

		private readonly ResourceListInfo resources = new ResourceListInfo();

		private string filename;

		/// <summary>
		/// Throws on a null, empty or missing path. Any other file is tried as a managed assembly
		/// first, then as a native module.
		/// </summary>
		public ResourceExtractor(string filename)
		{
			if (String.IsNullOrEmpty(filename))
				throw new InvalidArgumentException("filename", "argument cannot be null or empty.");

			FileInfo fi = new FileInfo(filename);
			if (!fi.Exists)
				throw new InvalidArgumentException("filename", String.Format("file '{0}' doesn't exists.", filename));

			// Assembly.LoadFile throws BadImageFormatException for native images, so that
			// exception is the signal to use the Win32 resource API instead.
			try
			{
				this.managedAssembly = Assembly.LoadFile(filename);
				this.LoadManagedAssembly();
			}
			catch (FileLoadException)
			{
				this.LoadUnmanagedAssembly(filename);
			}
			catch (BadImageFormatException)
			{
				this.LoadUnmanagedAssembly(filename);
			}
		}

		public ResourceListInfo Resources
		{
			get { return this.resources; }
		}

		public string Filename
		{
			get { return this.filename; }
			protected set { this.filename = value; }
		}

		public int ResourceCount
		{
			get { return this.Resources.Names.Count; }
		}

		~ResourceExtractor()
		{
			this.Dispose();
		}

		/// <summary>
		/// Also runs from the finalizer. It clears the list and zeroes the handle, so a second call
		/// finds nothing to release.
		/// </summary>
		public void Dispose()
		{
			// Names are freed before the library is unloaded, and the list is cleared, so later
			// lookups on this instance find nothing.
			foreach (ResourceName rn in this.Resources.Names)
				rn.Free();

			this.Resources.Names.Clear();

			if (this.libraryHandle != IntPtr.Zero)
			{
				try
				{
					FreeLibrary(this.libraryHandle);
				}
				catch
				{
				}
				this.libraryHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns null for a null name or a managed entry that cannot be found. Native lookups
		/// throw when FindResource and the calls after it fail.
		/// </summary>
		public object GetResourceByName(IResourceName name)
		{
			if (name == null)
				return null;

			if (name.IsManaged)
			{
				// If the resource is zipped up inside a .resources file then we have
				// to walk the collection instead of just fetching it.
				if (!String.IsNullOrEmpty(name.ContainerName))
				{
					using (Stream resourceFileStream = this.managedAssembly.GetManifestResourceStream(name.ContainerName))
					using (IResourceReader resourceReader = new ResourceReader(resourceFileStream))
					{
						IDictionaryEnumerator de = resourceReader.GetEnumerator();
						while (de.MoveNext())
						{
							if ((string)de.Key != name.Name)
								continue;
							// Entries in a .resources container come back as Streams only for
							// stream-typed values; other value types are skipped, and the result
							// falls through to null.
							using (Stream s = (de.Value as Stream))
							{
								if (s != null)
								{
									using (MemoryStream data = this.WrapStream(s))
										return this.GetManagedResource(name, data);
								}
							}
						}
					}
				}
				// Else it's a normal resource by name.
				else
				{
					using (Stream s = this.managedAssembly.GetManifestResourceStream(name.Name))
					{
						if (s != null)
						{
							using (MemoryStream data = this.WrapStream(s))
								return this.GetManagedResource(name, data);
						}
					}
				}
			}
			else
			{
				// Try to fetch the data and then build the resource data type.
				byte[] data = this.GetResourceData(this.libraryHandle, name);
				return this.GetUnmanagedResource(name, data);
			}

			return null;
		}

		/// <summary>
		/// Saves the resource to path, replacing an existing file.
		/// </summary>
		public bool SaveResourceByName(IResourceName name, string path)
		{
			if (name == null)
				return false;

			if (name.IsManaged)
			{
				// If the resource is zipped up inside a .resources file then we have
				// to walk the collection instead of just fetching it.
				if (!String.IsNullOrEmpty(name.ContainerName))
				{
					using (Stream resourceFileStream = this.managedAssembly.GetManifestResourceStream(name.ContainerName))
					using (IResourceReader resourceReader = new ResourceReader(resourceFileStream))
					{
						IDictionaryEnumerator de = resourceReader.GetEnumerator();
						while (de.MoveNext())
						{
							if ((string)de.Key != name.Name)
								continue;
							
							using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
							{
								// A managed icon is already an .ico file, loaded and saved as such;
								// any other format is copied raw.
								if (name.Format != null && name.Format.Format == Ixviro.Core.Enums.FileFormats.Ico)
								{
									Icon ico = de.Value is Stream ? new Icon(this.WrapStream((Stream)de.Value)) : null;
									if (ico != null)
									{
										ico.Save(fs);
										return true;
									}
								}

								using (Stream s = (de.Value as Stream))
									return this.CopyStream(s, fs);
							}
						}
					}
				}
				// Else it's a normal resource by name.
				else
				{
					using (Stream s = this.managedAssembly.GetManifestResourceStream(name.Name))
					using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
					{
						if (name.Format != null && name.Format.Format == Ixviro.Core.Enums.FileFormats.Ico)
						{
							Icon ico = s != null ? new Icon(this.WrapStream(s)) : null;
							if (ico != null)
							{
								ico.Save(fs);
								return true;
							}
						}

						return this.CopyStream(s, fs);
					}
				}
			}
			else
			{
				// Try to fetch the data and then build the resource data type.
				byte[] data = this.GetResourceData(this.libraryHandle, name);
				using (MemoryStream ms = new MemoryStream(data))
				using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					// Native icon data, a single image or a group directory, is not an .ico file,
					// so it has to be rebuilt before saving; GDI+ formats are re-encoded, and
					// everything else is written byte for byte.
					if (name.Format != null)
					{
						if (name.Format.Format == Ixviro.Core.Enums.FileFormats.Ico)
						{
							Icon ico = name.ResourceType == ResourceTypes.Icon ? this.BuildIconFromImage(data) : this.BuildIconFromStream(ms);
							if (ico != null)
							{
								ico.Save(fs);
								return true;
							}
						}
						else if (name.Format.IsGDISupported)
						{
							Bitmap bmp = Image.FromStream(ms) as Bitmap;
							if (bmp != null)
							{
								bmp.Save(fs, name.Format.GDIFileFormat);
								return true;
							}
						}
					}

					return this.CopyStream(ms, fs);
				}
			}

			return false;
		}

		// Split a single .Net icon (which may contain multiple icons of different resolutions and formats inside) and returns an array of Icons (single ressource type)
		public static Icon[] SplitIcon(Icon icon)
		{
			if (icon == null)
				throw new ArgumentNullException("icon");

			byte[] srcBuf = null;
			using (MemoryStream stream = new MemoryStream())
			{
				icon.Save(stream);
				srcBuf = stream.ToArray();
			}

			List<Icon> splitIcons = new List<Icon>();
			// ImageCount is the 16-bit field at byte 4 of the header.
			int iconCount = BitConverter.ToInt16(srcBuf, 4);

			for (int i = 0; i < iconCount; i++)
			{
				using (MemoryStream dstStream = new MemoryStream())
				using (BinaryWriter writer = new BinaryWriter(dstStream))
				{
					writer.Write(srcBuf, 0, 4);// ICONDIR: Reserved (must be 0), ResourceType, ...
					writer.Write((short)1);// ...ImageCount (must be 1)
					// Entry i starts at 6 + 16*i; for i = 2 that is 38, with the size at 46 and
					// the offset at 50.
					writer.Write(srcBuf, 6 + 16 * i, 12);// ICONDIRENTRY without its offset
					// With one entry the image always starts at 6 + 16 = 22.
					writer.Write((int)22);// ICONDIRENTRY : Offset = 6 + 16 bytes, always at the same place
					int size = BitConverter.ToInt32(srcBuf, 6 + 16 * i + 8);// ICONDIRENTRY : image size
					int offset = BitConverter.ToInt32(srcBuf, 6 + 16 * i + 12);
					writer.Write(srcBuf, offset, size);
					dstStream.Seek(0, SeekOrigin.Begin);
					splitIcons.Add(new Icon(dstStream));
				}
			}

			return splitIcons.ToArray();
		}

		/// <summary>
		/// Turns a group icon resource into an .ico stream. Returns null for a null or empty
		/// stream; image bytes are loaded from this module's Icon resources.
		/// </summary>
		protected Icon BuildIconFromStream(MemoryStream stream)
		{
			if (stream == null || stream.Length == 0)
				return null;

			byte[] data = stream.ToArray();

			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(ms))
			{
				// Group entries are 14 bytes with a 2-byte resource id at the end, while file
				// entries are 16 bytes with a 4-byte offset. For count = 3 the image data starts
				// at 6 + 48 = 54.
				int count = BitConverter.ToUInt16(data, 4);
				int offset = 6 + 16 * count;

				writer.Write(data, 0, 6);

				for (int i = 0; i < count; ++i)
				{
					// Each file entry is written in place, then the writer seeks forward to append
					// the image. Offset tracks the running end of the image data.
					writer.BaseStream.Seek(6 + 16 * i, SeekOrigin.Begin);
					writer.Write(data, 6 + 14 * i, 12);
					writer.Write(offset);

					// The last 2 bytes of a group entry are the id of the Icon resource that holds
					// the image.
					IntPtr iconOffset = (IntPtr)BitConverter.ToUInt16(data, 6 + 14 * i + 12);

					byte[] iconData = this.GetResourceData(this.libraryHandle, iconOffset, (int)ResourceTypes.Icon);
					writer.BaseStream.Seek(offset, SeekOrigin.Begin);
					writer.Write(iconData, 0, iconData.Length);
					offset += iconData.Length;
				}

				ms.Seek(0, SeekOrigin.Begin);

				return new Icon(ms);
			}
		}

		protected void LoadManagedAssembly()
		{
			// Every manifest resource is tried as a .resources container; a stream that is not one
			// makes ResourceReader throw ArgumentException, and it is listed on its own.
			string[] resNames = this.managedAssembly.GetManifestResourceNames();
			foreach (string resource in resNames)
			{
				using (Stream stream = this.managedAssembly.GetManifestResourceStream(resource))
				{
					try
					{
						using (IResourceReader rr = new ResourceReader(stream))
						{
							IDictionaryEnumerator de = rr.GetEnumerator();
							while (de.MoveNext()) this.AddManagedResourceFromName((string)de.Key, resource);
						}
					}
					catch (ArgumentException)
					{
						// If this is not a resource file container, just add it with a null container.
						this.AddManagedResourceFromName(resource, null);
					}
				}
			}
		}

		/// <summary>
		/// Only names whose extension maps to a known FileFormat that WPF supports are listed;
		/// names without an extension, such as "a" or "a.", are ignored.
		/// </summary>
		protected void AddManagedResourceFromName(string name, string containerName)
		{
			if (String.IsNullOrEmpty(name))
				return;

			string extension = new FileInfo(name).Extension;
			if (extension.Length < 2)
				return;

			FileFormat format = FileFormat.GetFromFileExtension(extension.Substring(1));

			if (format == null)
				return;

			ResourceExtractor.ResourceTypes rt = ResourceTypes.Undefined;
			if (format.IsWPFSupported)
			{
				rt = format.Format == Ixviro.Core.Enums.FileFormats.Ico ? ResourceTypes.Icon : ResourceTypes.Bitmap;
				this.Resources.Names.Add(new ResourceName(name, containerName, rt, format));
			}
		}

		/// <summary>
		/// Copies from the current position to the end, then rewinds, so the result can be read
		/// from the start after the source is disposed. A null input gives null.
		/// </summary>
		protected MemoryStream WrapStream(Stream stream)
		{
			if (stream == null)
				return null;

			MemoryStream ms = new MemoryStream();
			for (int i = stream.ReadByte(); i >= 0; i = stream.ReadByte())
				ms.WriteByte((byte)i);
			ms.Seek(0, SeekOrigin.Begin);

			return ms;
		}

		/// <summary>
		/// Copies from the current position of source and leaves both streams open. Returns false
		/// only when either one is null.
		/// </summary>
		protected bool CopyStream(Stream source, Stream destination)
		{
			if (source == null || destination == null)
				return false;

			for (int i = source.ReadByte(); i >= 0; i = source.ReadByte())
				destination.WriteByte((byte)i);

			return true;
		}

		/// <summary>
		/// Returns a WPF BitmapImage for WPF-supported formats, a GDI+ Image for other
		/// GDI-supported formats and null for the rest. Any failure in decoding gives back the
		/// raw bytes instead.
		/// </summary>
		protected object GetManagedResource(IResourceName name, MemoryStream stream)
		{
			if (name == null || stream == null || !name.IsManaged)
				return null;

			try
			{
				if (name.Format != null)
				{
					if (name.Format.IsWPFSupported)
					{
						// Here we need to convert the image to a supported WPF file format.
						BitmapImage image = new BitmapImage();
						image.CacheOption = BitmapCacheOption.OnLoad;
						image.BeginInit();
						using (Stream s = WpfBitmapTools.ConvertBitmap(stream, name.Format.Format, null, null))
						{
							// ConvertBitmap leaves the stream at its end; OnLoad decodes it all
							// in EndInit, so it can be disposed afterwards.
							s.Seek(0, SeekOrigin.Begin);
							image.StreamSource = s;
							image.EndInit();
						}
						return image;
					}

					// GDI+ reads its stream for the image's lifetime, so it gets a copy that the
					// caller's using does not dispose.
					if (name.Format.IsGDISupported)
						return Image.FromStream(new MemoryStream(stream.ToArray()));
				}

				return null;
			}
			catch (Exception)
			{
				// Just return the data if we couldn't processes it.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Loads a native module and lists its resources for every non-zero ResourceTypes value.
		/// </summary>
		protected void LoadUnmanagedAssembly(string filename)
		{
			this.libraryHandle = LoadLibrary(filename);
			if (this.libraryHandle == IntPtr.Zero)
			{
				// Flag 2 is LOAD_LIBRARY_AS_DATAFILE, which maps the file for resource access
				// without running its code. It is the retry when a normal load fails.
				this.libraryHandle = LoadLibraryEx(filename, IntPtr.Zero, 2);
				if (this.libraryHandle == IntPtr.Zero)
				{
					switch (Marshal.GetLastWin32Error())
					{
						// Win32 error 2 is ERROR_FILE_NOT_FOUND and 193 is ERROR_BAD_EXE_FORMAT.
						case 2:
							throw new InvalidArgumentException("filename", String.Format("file '{0}' doesn't exists.", filename));
						case 193:
							throw new InvalidArgumentException("filename", String.Format("file '{0}' is not a valid 32 bit module.", filename));
						default:
							throw new Ixviro.Core.Exceptions.InvalidOperationException("InvalidFile", String.Format("unable to load file '{0}'.", filename));
					}
				}
			}

			// Get the filename of the library through a system call.
			StringBuilder sb = new StringBuilder(260);
			int ret = GetModuleFileName(this.libraryHandle, sb, sb.Capacity + 1);
			if (ret != 0)
			{
				this.Filename = sb.ToString();
			}
			else
			{
				// If it failed fetching the full filename, we assume just that.
				if (Marshal.GetLastWin32Error() == 0)
					this.Filename = filename;
				else
					throw new Ixviro.Core.Exceptions.InvalidOperationException("InvalidFile", String.Format("unable to load file '{0}'.", filename));
			}

			// Find the resources of each type and add them to the list.
			foreach (int t in Enum.GetValues(typeof(ResourceTypes)))
			{
				if (t == 0)
					continue;
				// The callback appends to this.Resources; lParam is unused. Types with no resources
				// just return false, and that result is not checked.
				EnumResourceNames(this.libraryHandle, t, new EnumResNameProc(this.EnumResNameCallBack), IntPtr.Zero);
			}
		}

		/// <summary>
		/// Any exception is swallowed because it must not unwind into the native EnumResourceNames
		/// caller. A name that fails is simply left out of the list.
		/// </summary>
		protected bool EnumResNameCallBack(IntPtr hmodule, int lpszType, IntPtr lpszName, IntPtr lParam)
		{
			try
			{
				Ixviro.Core.Enums.FileFormats ff = Ixviro.Core.Enums.FileFormats.Undefined;
				switch ((ResourceTypes)lpszType)
				{
					case ResourceTypes.Bitmap:
						ff = Ixviro.Core.Enums.FileFormats.Bitmap;
						break;
					case ResourceTypes.Icon:
					case ResourceTypes.DeviceIndependantIcon:
						ff = Ixviro.Core.Enums.FileFormats.Ico;
						break;
				}

				FileFormat fmt = null;
				if (ff != Ixviro.Core.Enums.FileFormats.Undefined)
					fmt = FileFormat.Get(ff);

				this.Resources.Names.Add(new ResourceName(lpszName, (ResourceTypes)lpszType, fmt));
			}
			catch
			{
			}

			// Keep enumerating.
			return true;
		}

		protected Icon BuildIconFromData(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(ms))
			{
				int count = BitConverter.ToUInt16(data, 4);
				int offset = 6 + 16 * count;

				writer.Write(data, 0, 6);

				for (int i = 0; i < count; ++i)
				{
					writer.BaseStream.Seek(6 + 16 * i, SeekOrigin.Begin);
					writer.Write(data, 6 + 14 * i, 12);
					writer.Write(offset);

					IntPtr iconOffset = (IntPtr)BitConverter.ToUInt16(data, 6 + 14 * i + 12);

					byte[] iconData = this.GetResourceData(this.libraryHandle, iconOffset, (int)ResourceTypes.Icon);
					writer.BaseStream.Seek(offset, SeekOrigin.Begin);
					writer.Write(iconData, 0, iconData.Length);
					offset += iconData.Length;
				}

				ms.Seek(0, SeekOrigin.Begin);

				return new Icon(ms);
			}
		}

		/// <summary>
		/// Turns a single Icon resource, a DIB or a PNG image, into a one-image .ico stream.
		/// </summary>
		protected Icon BuildIconFromImage(byte[] data)
		{
			// The entry takes its width and height from the image header, where a DIB's height
			// counts both masks; a DIB's planes and bit count (bytes 12 to 15) match the entry's.
			bool png = data[0] == 0x89;

			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(ms))
			{
				writer.Write(new byte[] { 0, 0, 1, 0, 1, 0, png ? data[19] : data[4], png ? data[23] : (byte)(BitConverter.ToInt32(data, 8) / 2), 0, 0 });
				writer.Write(png ? 0 : BitConverter.ToInt32(data, 12));
				writer.Write(data.Length);
				// The image follows the 6-byte header and the one 16-byte entry.
				writer.Write(22);
				writer.Write(data);
				ms.Seek(0, SeekOrigin.Begin);

				return new Icon(ms);
			}
		}

		protected Bitmap BuildBitmapFromData(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream(data))
			{
				return (Bitmap)Image.FromStream(ms);
			}
		}

		/// <summary>
		/// FindResource, LoadResource and LockResource must run in this order; each throws on a
		/// zero result. The bytes are copied because the locked pointer is only valid while the
		/// module stays loaded.
		/// </summary>
		protected byte[] GetResourceData(IntPtr hModule, IntPtr lpName, int lpType)
		{
			IntPtr hResInfo = FindResource(hModule, lpName, lpType);
			if (hResInfo == IntPtr.Zero)
				throw new Ixviro.Core.Exceptions.InvalidOperationException("FindResourceFailed", "Call to FindResource() failed.");
			IntPtr hResData = LoadResource(hModule, hResInfo);
			if (hResData == IntPtr.Zero)
				throw new Ixviro.Core.Exceptions.InvalidOperationException("LoadResourceFailed", "Call to LoadResource() failed.");
			IntPtr pResData = LockResource(hResData);
			if (pResData == IntPtr.Zero)
				throw new Ixviro.Core.Exceptions.InvalidOperationException("LockResourceFailed", "Call to LockResource() failed.");
			int size = SizeofResource(hModule, hResInfo);
			// A zero size is treated as a failure, so empty resources cannot be read.
			if (size == 0)
				throw new Ixviro.Core.Exceptions.InvalidOperationException("SizeofResourceFailed", "Call to SizeofResource() failed.");
			byte[] buf = new byte[size];
			Marshal.Copy(pResData, buf, 0, buf.Length);

			return buf;
		}

		protected byte[] GetResourceData(IntPtr hModule, IResourceName name)
		{
			// Get the unmanaged value for it and call the static.
			IntPtr unmanagedValue = name.GetUnmanagedValue();
			return this.GetResourceData(hModule, unmanagedValue, (int)name.ResourceType);
		}

		/// <summary>
		/// Returns null for null, managed or empty input. Types other than the ones handled here,
		/// and any decode failure, give the raw bytes back.
		/// </summary>
		protected object GetUnmanagedResource(IResourceName name, byte[] data)
		{
			if (name == null || name.IsManaged || data == null || data.Length == 0)
				return null;

			try
			{
				switch (name.ResourceType)
				{
					case ResourceTypes.Bitmap:
						return this.BuildBitmapFromData(data);

					case ResourceTypes.Icon:
						return this.BuildIconFromImage(data);

					case ResourceTypes.DeviceIndependantIcon:
						return this.BuildIconFromData(data);

					case ResourceTypes.String:
						// A string block holds 16 entries, each a UTF-16 character count followed
						// by that many UTF-16 characters; they are returned one per line, empty
						// entries included.
						List<string> strings = new List<string>();
						for (int i = 0; strings.Count < 16 && i + 2 <= data.Length; i += 2 + BitConverter.ToUInt16(data, i) * 2)
							strings.Add(Encoding.Unicode.GetString(data, i + 2, BitConverter.ToUInt16(data, i) * 2));
						return String.Join(Environment.NewLine, strings);
				}

				return data;
			}
			catch (Exception)
			{
				// Just return the data if we couldn't processes it.
				return data;
			}
		}
	}
}
