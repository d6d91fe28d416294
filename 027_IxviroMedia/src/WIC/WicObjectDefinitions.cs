/*
 * Declares EXIF color space values and the COM interface of an in-memory WIC bitmap.
 */
using System.Runtime.InteropServices;

namespace Ixviro.Media.WIC
{
    public enum ExifColorSpace : uint
    {
        sRGB = 1,
        AdobeRGB = 2
    };

    /// <summary>
    /// A ComImport interface does not inherit its base's vtable slots, so the five source methods
    /// are repeated first, in native order, before the bitmap's own Lock, SetPalette and
    /// SetResolution.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000121-a8f2-4877-ba0a-fd2b6645fb94")]
    public interface IWICBitmap : IWICBitmapSource
    {
        void GetSize(out uint puiWidth, out uint puiHeight);
        void GetPixelFormat(out System.Guid pPixelFormat);
        void GetResolution(out double pDpiX, out double pDpiY);
        void CopyPalette([In, MarshalAs(UnmanagedType.Interface)] IWICPalette pIPalette);
        void CopyPixels(WICRect prc, uint cbStride, uint cbBufferSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] byte[] pbBuffer);
        IWICBitmapLock Lock(WICRect prcLock, [In, MarshalAs(UnmanagedType.U4)] WICBitmapLockFlags flags);
        void SetPalette([In, MarshalAs(UnmanagedType.Interface)] IWICPalette pIPalette);
        void SetResolution(double dpiX, double dpiY);
    }
}
