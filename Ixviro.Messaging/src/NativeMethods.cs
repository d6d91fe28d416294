using System;
using System.Runtime.InteropServices;

namespace Ixviro.Messaging
{
    /// <summary>
    /// The user32 calls of the Windows messages transport.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_COPYDATA = 0x004A;
        public const int SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// Parent of message-only windows.
        /// </summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        /// <summary>
        /// Whether user32 is there. Elsewhere (Mono on Linux) there is no desktop to reach: the
        /// transport sends to no window and its listeners receive nothing.
        /// </summary>
        public static readonly bool IsAvailable = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetProp(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr RemoveProp(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam, int fuFlags, int uTimeout, out IntPtr lpdwResult);
    }
}
