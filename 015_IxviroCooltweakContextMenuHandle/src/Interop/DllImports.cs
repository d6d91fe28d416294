using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Ixviro.Cooltweak.ContextMenuHandler.Interop
{
    /// <summary>
    /// The Win32 functions the shell extension calls.
    /// </summary>
    public static class DllImports
    {
        /// <summary>
        /// Gets the high-order word of a value (HIWORD).
        /// </summary>
        public static int HighWord(int value)
        {
            return (value >> 16) & 0xFFFF;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "DragQueryFileW")]
        public static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder pszFile, int cch);

        [DllImport("ole32.dll")]
        public static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        [DllImport("user32.dll")]
        public static extern IntPtr CreatePopupMenu();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "InsertMenuItemW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, [MarshalAs(UnmanagedType.Bool)] bool fByPosition, ref MENUITEMINFO lpmii);
    }

    /// <summary>
    /// COM result codes.
    /// </summary>
    public static class COMCodes
    {
        /// <summary>
        /// Builds an HRESULT from its severity, facility and code (MAKE_HRESULT).
        /// </summary>
        public static int MakeHRESULT(int severity, int facility, int code)
        {
            return unchecked((severity << 31) | (facility << 16) | code);
        }
    }
}
