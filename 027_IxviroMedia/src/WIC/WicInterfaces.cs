using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Ixviro.Media.WIC
{
    // Windows Imaging Component interfaces as the Windows SDK (wincodec.idl) declares them. COM
    // calls go through the vtable by position, so every slot before the last one called is
    // declared in the SDK's order; slots this code never calls keep a placeholder signature.

    [ComImport]
    [Guid("cacaf262-9370-4615-a13b-9f5539da4c0a")]
    public class WICImagingFactory
    {
    }

    /// <summary>
    /// COM calls go by slot, so the IWICImagingFactory slots come first, in the SDK's order, before
    /// any slot of this interface.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("412d0c3a-9650-44fa-af7b-dd2a06c8e8fb")]
    public interface IWICComponentFactory
    {
        // IWICImagingFactory
        void CreateDecoderFromFilename();
        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing, so a stream that is not an image is
        /// reported as a failure code the caller must test.
        /// </summary>
        [PreserveSig]
        int CreateDecoderFromStream([In, MarshalAs(UnmanagedType.Interface)] IWICStream pIStream,
            [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pguidVendor,
            [In] WICDecodeOptions metadataOptions,
            [Out, MarshalAs(UnmanagedType.Interface)] out IWICBitmapDecoder ppIDecoder);
        /// <summary>
        /// A placeholder slot keeps the vtable position only. Give it its real signature before
        /// calling it, or its arguments will not be passed.
        /// </summary>
        void CreateDecoderFromFileHandle();
        void CreateComponentInfo();
        void CreateDecoder();
        /// <summary>
        /// Without PreserveSig, a failing HRESULT comes back as a COMException.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IWICBitmapEncoder CreateEncoder([In] ref Guid guidContainerFormat,
            [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pguidVendor);
        void CreatePalette();
        void CreateFormatConverter();
        [return: MarshalAs(UnmanagedType.Interface)]
        IWICBitmapScaler CreateBitmapScaler();
        void CreateBitmapClipper();
        void CreateBitmapFlipRotator();
        /// <summary>
        /// Gives an uninitialized stream; it must be initialized, for example with
        /// InitializeFromMemory, before a decoder reads it.
        /// </summary>
        void CreateStream([Out, MarshalAs(UnmanagedType.Interface)] out IWICStream ppIWICStream);
        [return: MarshalAs(UnmanagedType.Interface)]
        IWICColorContext CreateColorContext();
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000120-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICBitmapSource
    {
        void GetSize(out uint puiWidth, out uint puiHeight);
        void GetPixelFormat(out Guid pPixelFormat);
        void GetResolution(out double pDpiX, out double pDpiY);
        void CopyPalette([In, MarshalAs(UnmanagedType.Interface)] IWICPalette pIPalette);
        /// <summary>
        /// SizeParamIndex 2 takes the marshalled buffer length from cbBufferSize, so it must not
        /// exceed pbBuffer.Length. A null rectangle copies the whole bitmap.
        /// </summary>
        void CopyPixels(WICRect prc, uint cbStride, uint cbBufferSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pbBuffer);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3b16811b-6a43-4ec9-a813-3d930c13b940")]
    public interface IWICBitmapFrameDecode : IWICBitmapSource
    {
        /// <summary>
        /// Interop does not lay out the slots of a base COM interface, so the base methods are
        /// declared again with new, in the base's order, ahead of this interface's own.
        /// </summary>
        new void GetSize(out uint puiWidth, out uint puiHeight);
        new void GetPixelFormat(out Guid pPixelFormat);
        new void GetResolution(out double pDpiX, out double pDpiY);
        new void CopyPalette([In, MarshalAs(UnmanagedType.Interface)] IWICPalette pIPalette);
        new void CopyPixels(WICRect prc, uint cbStride, uint cbBufferSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pbBuffer);
        void GetMetadataQueryReader([Out, MarshalAs(UnmanagedType.Interface)] out IWICMetadataQueryReader ppIMetadataQueryReader);
        uint GetColorContexts([In] uint cCount, [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IWICColorContext[] ppIColorContexts);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000302-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICBitmapScaler : IWICBitmapSource
    {
        new void GetSize(out uint puiWidth, out uint puiHeight);
        new void GetPixelFormat(out Guid pPixelFormat);
        new void GetResolution(out double pDpiX, out double pDpiY);
        new void CopyPalette([In, MarshalAs(UnmanagedType.Interface)] IWICPalette pIPalette);
        new void CopyPixels(WICRect prc, uint cbStride, uint cbBufferSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pbBuffer);
        /// <summary>
        /// The scaler reads from pISource, so the source must stay alive for as long as the scaler
        /// is used.
        /// </summary>
        void Initialize([In, MarshalAs(UnmanagedType.Interface)] IWICBitmapSource pISource, [In] uint uiWidth, [In] uint uiHeight, [In] WICBitmapInterpolationMode mode);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9edde9e7-8dee-47ea-99df-e6faf2ed44bf")]
    public interface IWICBitmapDecoder
    {
        /// <summary>
        /// Placeholders; only GetFrameCount and GetFrame are called, and those two must stay at
        /// slots ten and eleven.
        /// </summary>
        void QueryCapability();
        void Initialize();
        void GetContainerFormat();
        void GetDecoderInfo();
        void CopyPalette();
        void GetMetadataQueryReader();
        void GetPreview();
        void GetColorContexts();
        void GetThumbnail();
        uint GetFrameCount();
        /// <summary>
        /// Returns the HRESULT, so an index at or beyond GetFrameCount gives a failure code and no
        /// exception.
        /// </summary>
        [PreserveSig]
        int GetFrame([In] uint index, [Out, MarshalAs(UnmanagedType.Interface)] out IWICBitmapFrameDecode ppIBitmapFrame);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000103-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICBitmapEncoder
    {
        /// <summary>
        /// The encoder writes into pIStream, for example a MemoryIStream; it must be initialized
        /// before CreateNewFrame.
        /// </summary>
        void Initialize([In, MarshalAs(UnmanagedType.Interface)] IStream pIStream, [In] WICBitmapEncoderCacheOption cacheOption);
        void GetContainerFormat(out Guid pguidContainerFormat);
        void GetEncoderInfo();
        void SetColorContexts();
        void SetPalette();
        void SetThumbnail();
        void SetPreview();
        /// <summary>
        /// The options array is filled by the encoder; it must hold at least one element to receive
        /// the property bag.
        /// </summary>
        void CreateNewFrame([Out, MarshalAs(UnmanagedType.Interface)] out IWICBitmapFrameEncode ppIFrameEncode,
            [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface)] IPropertyBag2[] ppIEncoderOptions);
        /// <summary>
        /// Call only after every frame has been committed; the encoded data is complete in the
        /// stream only after this.
        /// </summary>
        void Commit();
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000105-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICBitmapFrameEncode
    {
        /// <summary>
        /// Frame order: Initialize, then size, format and resolution, then the pixels, then Commit.
        /// </summary>
        void Initialize([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag2 pIEncoderOptions);
        void SetSize([In] uint uiWidth, [In] uint uiHeight);
        void SetResolution([In] double dpiX, [In] double dpiY);
        /// <summary>
        /// The encoder may replace the requested format with the nearest one it supports, so read
        /// the Guid back after the call.
        /// </summary>
        void SetPixelFormat([In, Out] ref Guid pPixelFormat);
        void SetColorContexts([In] uint cCount, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IWICColorContext[] ppIColorContext);
        void SetPalette([In, MarshalAs(UnmanagedType.Interface)] IWICPalette pIPalette);
        void SetThumbnail([In, MarshalAs(UnmanagedType.Interface)] IWICBitmapSource pIThumbnail);
        /// <summary>
        /// cbStride is the bytes in one row: 100 pixels at 32 bits per pixel gives 400; ten lines
        /// then need cbBufferSize 4000.
        /// </summary>
        void WritePixels([In] uint lineCount, [In] uint cbStride, [In] uint cbBufferSize, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pbPixels);
        void WriteSource([In, MarshalAs(UnmanagedType.Interface)] IWICBitmapSource pIBitmapSource, [In] WICRect prc);
        void Commit();
    }

    /// <summary>
    /// IWICStream derives from IStream, so all eleven IStream slots come before its own.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("135ff860-22b7-4ddf-b0f6-218f4f299a43")]
    public interface IWICStream
    {
        // ISequentialStream and IStream
        void Read();
        void Write();
        void Seek();
        void SetSize();
        void CopyTo();
        void Commit();
        void Revert();
        void LockRegion();
        void UnlockRegion();
        void Stat();
        void Clone();
        // IWICStream
        void InitializeFromIStream();
        void InitializeFromFilename();
        /// <summary>
        /// The stream reads from the memory at pbBuffer, so the buffer must stay pinned and alive
        /// while the stream or a decoder on it is in use.
        /// </summary>
        void InitializeFromMemory([In] IntPtr pbBuffer, [In] uint cbBufferSize);
    }

    /// <summary>
    /// No methods are declared; these interfaces are only passed on as pointers.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3c613a02-34b2-44ea-9a7c-45aea9c6fd6d")]
    public interface IWICColorContext
    {
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000040-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICPalette
    {
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000123-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICBitmapLock
    {
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("30989668-e1c9-4597-b395-458eed8b4df4")]
    public interface IWICMetadataQueryReader
    {
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("a721791a-0def-4d06-bd91-2118bf1db10b")]
    public interface IWICMetadataQueryWriter
    {
    }

    public enum WICDecodeOptions : uint
    {
        /// <summary>
        /// Only the members used are declared; their values must match the SDK.
        /// </summary>
        WICDecodeMetadataCacheOnLoad = 1
    }

    public enum WICBitmapEncoderCacheOption : uint
    {
        WICBitmapEncoderNoCache = 2
    }

    public enum WICBitmapInterpolationMode : uint
    {
        WICBitmapInterpolationModeCubic = 2,
        WICBitmapInterpolationModeFant = 3
    }

    [Flags]
    public enum WICBitmapLockFlags : uint
    {
    }

    /// <summary>
    /// A rectangle in pixels; a class, so that null stands for "the whole bitmap".
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class WICRect
    {
        /// <summary>
        /// Four ints in sequence, 16 bytes, matching the native WICRect.
        /// </summary>
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// The PROPVARIANT a metadata query reads into or writes from (a class, passed by reference).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class PropVariant
    {
        /// <summary>
        /// An 8-byte header, then the union: 4 + 4 bytes gives 16 bytes on 32-bit, and 8 + 4 bytes
        /// padded to 8 gives 24 on 64-bit, as PROPVARIANT has.
        /// </summary>
        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public IntPtr p;
        public int p2;
    }

    /// <summary>
    /// Container format GUIDs of the Windows codecs (GUID_ContainerFormat* in wincodec.h).
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Not readonly, because CreateEncoder takes the Guid by ref. An assignment to one of these
        /// changes it for every later caller.
        /// </summary>
        public static Guid GUID_ContainerFormatBmp = new Guid("0af1d87e-fcfe-4188-bdeb-a7906471cbe3");
        public static Guid GUID_ContainerFormatPng = new Guid("1b7cfaf4-713f-473c-bbcd-6137425faeaf");
        public static Guid GUID_ContainerFormatIco = new Guid("a3a860c4-338f-4c17-919a-fba4b5628f21");
        public static Guid GUID_ContainerFormatJpeg = new Guid("19e4a5aa-5662-4fc5-a0c0-1758028e1057");
        public static Guid GUID_ContainerFormatTiff = new Guid("163bcc30-e2e9-4f0b-961d-a3e9fdb788a3");
        public static Guid GUID_ContainerFormatGif = new Guid("1f8a5601-7d4d-4cbd-9c82-1bc8d4eeb9a5");
    }

    /// <summary>
    /// A growable in-memory stream that a WIC encoder writes into through IStream.
    /// </summary>
    public class MemoryIStream : MemoryStream, IStream
    {
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // pcbRead may be a null pointer when the caller does not want the count.
            int read = base.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            // MemoryStream writes all cb bytes or throws, so cb is reported as written.
            base.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast holds because the IStream seek origins 0, 1 and 2 equal SeekOrigin.Begin,
            // Current and End.
            long position = base.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            // When the new length is shorter than the position, MemoryStream moves the position to
            // the end.
            SetLength(libNewSize);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            // The whole span is buffered at once, so cb must fit an int.
            var buffer = new byte[cb];
            int read = base.Read(buffer, 0, (int)cb);
            pstm.Write(buffer, read, pcbWritten);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt64(pcbRead, read);
        }

        /// <summary>
        /// A memory stream has no transactions, so there is nothing to commit or revert.
        /// </summary>
        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            // Only the type and the size are filled in; the name and times stay empty, and
            // grfStatFlag is ignored.
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { type = 2, cbSize = Length };
        }

        public void Clone(out IStream ppstm)
        {
            var clone = new MemoryIStream();
            // The clone gets a copy of all the content plus the same position. Writes to either
            // stream are not seen by the other.
            WriteTo(clone);
            clone.Position = Position;
            ppstm = clone;
        }
    }
}
