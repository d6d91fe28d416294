/*
 * Binds WIC interface methods as flat functions exported by WindowsCodecs.dll, each taking the
 * interface pointer as its first argument, and defines the 16-bit clipboard format values.
 * WICBitmapTools uses CreateStream, InitializeFromMemory, CreateDecoderFromStream and GetFrame to
 * decode frames from memory, and checks some of the returned codes itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using Ixviro.Core.Exceptions;
using Ixviro.Medias.Tools;



namespace Ixviro.Media.WIC
{
    /// <summary>
    /// Calls WIC proxy entry points directly. Each returns an HRESULT without throwing, and 0 means
    /// success.
    /// </summary>
    public static class DllImports
    {
        /// <summary>
        /// Creates a WIC stream from the factory, which InitializeFromMemory then sets to read from
        /// a buffer.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateStream_Proxy")]
        internal static extern int CreateStream([In()] IWICComponentFactory p0, [Out(), MarshalAs(UnmanagedType.Interface)] out IWICStream p1);
        /// <summary>
        /// The arguments follow IWICBitmapSource::CopyPixels: a rectangle pointer, where zero
        /// selects the whole image, then the stride, the buffer size in bytes and the buffer.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICBitmapSource_CopyPixels_Proxy")]
        internal static extern int CopyPixels([In()] IWICBitmapSource p0, IntPtr p1, uint p2, uint p3, IntPtr p4);
        /// <summary>
        /// The arguments follow IWICImagingFactory::CreateBitmapFromMemory: width, height, pixel
        /// format GUID, stride, buffer size, the pixel buffer and the created bitmap.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateBitmapFromMemory_Proxy")]
        internal static extern int CreateBitmapFromMemory([In()] IWICComponentFactory p0, uint p1, uint p2, ref Guid p3, uint p4, uint p5, IntPtr p6, [Out(), MarshalAs(UnmanagedType.Interface)] out IWICBitmap p7);

        /// <summary>
        /// Points the stream at p2 bytes starting at p1; WICBitmapTools keeps that allocation in
        /// its list of objects to free, next to the stream.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICStream_InitializeFromMemory_Proxy")]
        internal static extern int InitializeFromMemory([In()] IWICStream p0, IntPtr p1, uint p2);

        /// <summary>
        /// WICBitmapTools passes p2 as null, so no decoder vendor is preferred; p3 chooses when
        /// metadata is read.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateDecoderFromStream_Proxy")]
        internal static extern int CreateDecoderFromStream([In()] IWICComponentFactory p0, [MarshalAs(UnmanagedType.Interface)] IWICStream p1, Guid[] p2, WICDecodeOptions p3, [Out(), MarshalAs(UnmanagedType.Interface)] out IWICBitmapDecoder p4);

        /// <summary>
        /// p1 is the zero-based frame index and must be below the decoder's frame count.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICBitmapDecoder_GetFrame_Proxy")]
        internal static extern int GetFrame([In()] IWICBitmapDecoder p0, uint p1, [Out(), MarshalAs(UnmanagedType.Interface)] out IWICBitmapFrameDecode p2);

        /// <summary>
        /// Gives the metadata query reader of a decoded frame, which is used with
        /// GetMetadataByName.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICBitmapFrameDecode_GetMetadataQueryReader_Proxy")]
        internal static extern int GetMetadataQueryReader([In()] IWICBitmapFrameDecode p0, out IWICMetadataQueryReader p1);

        /// <summary>
        /// p1 is a metadata query path, and the value found is written into p2, which is why p2 is
        /// marshalled both in and out.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICMetadataQueryReader_GetMetadataByName_Proxy")]
        internal static extern int GetMetadataByName([In()] IWICMetadataQueryReader p0, [MarshalAs(UnmanagedType.LPWStr)]string p1, [In(), Out()]PropVariant p2);

        /// <summary>
        /// Gives the metadata query writer of a frame being encoded, which is used with
        /// SetMetadataByName.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICBitmapFrameEncode_GetMetadataQueryWriter_Proxy")]
        internal static extern int GetMetadataQueryWriter([In()] IWICBitmapFrameEncode p0, out IWICMetadataQueryWriter p1);

        /// <summary>
        /// Writes the value in p2 at query path p1; p2 is input only.
        /// </summary>
        [DllImport(@"WindowsCodecs.dll", EntryPoint = "IWICMetadataQueryWriter_SetMetadataByName_Proxy")]
        internal static extern int SetMetadataByName([In()] IWICMetadataQueryWriter p0, [MarshalAs(UnmanagedType.LPWStr)]string p1, [In()]PropVariant p2);
    }

    /// <summary>
    /// A 16-bit enum of the standard clipboard format identifiers, matching the size of the native
    /// clipboard format type.
    /// </summary>
    public enum CLIPFORMAT : short
    {
        /// <summary>
        ///  CF_TEXT
        /// </summary>
        CF_TEXT = 1,
        /// <summary>
        ///  CF_BITMAP
        /// </summary>
        CF_BITMAP = 2,
        /// <summary>
        ///  CF_METAFILEPICT
        /// </summary>
        CF_METAFILEPICT = 3,
        /// <summary>
        ///  CF_SYLK
        /// </summary>
        CF_SYLK = 4,
        /// <summary>
        ///  CF_DIF
        /// </summary>
        CF_DIF = 5,
        /// <summary>
        ///  CF_TIFF
        /// </summary>
        CF_TIFF = 6,
        /// <summary>
        ///  CF_OEMTEXT
        /// </summary>
        CF_OEMTEXT = 7,
        /// <summary>
        ///  CF_DIB
        /// </summary>
        CF_DIB = 8,
        /// <summary>
        ///  CF_PALETTE
        /// </summary>
        CF_PALETTE = 9,
        /// <summary>
        ///  CF_PENDATA
        /// </summary>
        CF_PENDATA = 10,
        /// <summary>
        ///  CF_RIFF
        /// </summary>
        CF_RIFF = 11,
        /// <summary>
        ///  CF_WAVE
        /// </summary>
        CF_WAVE = 12,
        /// <summary>
        ///  CF_UNICODETEXT
        /// </summary>
        CF_UNICODETEXT = 13,
        /// <summary>
        ///  CF_ENHMETAFILE
        /// </summary>
        CF_ENHMETAFILE = 14,
        /// <summary>
        ///  CF_HDROP
        /// </summary>
        CF_HDROP = 15,
        /// <summary>
        ///  CF_LOCALE
        /// </summary>
        CF_LOCALE = 16,
        /// <summary>
        ///  CF_MAX
        /// </summary>
        CF_MAX = 17,
        /// <summary>
        ///  CF_OWNERDISPLAY
        /// </summary>
        CF_OWNERDISPLAY = 128,
        /// <summary>
        ///  CF_DSPTEXT
        /// </summary>
        CF_DSPTEXT = 129,
        /// <summary>
        ///  CF_DSPBITMAP
        /// </summary>
        CF_DSPBITMAP = 130,
        /// <summary>
        ///  CF_DSPMETAFILEPICT
        /// </summary>
        CF_DSPMETAFILEPICT = 131,
        /// <summary>
        ///  CF_DSPENHMETAFILE
        /// </summary>
        CF_DSPENHMETAFILE = 142
    }
}
