/*
 * Declares the COM interfaces, structs and flag values of the shell's context menu contract.
 * Explorer hands the selection to IShellExtInit, asks IContextMenu to fill the menu, then runs or
 * describes a chosen command. The structs use sequential layout, so their field order and types
 * must match the native layouts exactly. Each enum holds only the flag values this handler reads
 * or sets.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixviro.Cooltweak.ContextMenuHandler.Interop
{
    /// <summary>
    /// Shell extension initialization (shobjidl.h), called by Explorer with the selection.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214E8-0000-0000-C000-000000000046")]
    public interface IShellExtInit
    {
        /// <summary>
        /// pDataObj is a raw data object pointer. Files are read from it in the CF_HDROP format.
        /// </summary>
        void Initialize(IntPtr pidlFolder, IntPtr pDataObj, IntPtr hKeyProgID);
    }

    /// <summary>
    /// Shortcut menu extension (shobjidl.h).
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214E4-0000-0000-C000-000000000046")]
    public interface IContextMenu
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as is. For this method, the code part of a success
        /// HRESULT carries the number of ids used.
        /// </summary>
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);

        /// <summary>
        /// pici points to either struct below. cbSize and CMIC_MASK_UNICODE tell which one it is.
        /// </summary>
        void InvokeCommand(IntPtr pici);

        void GetCommandString(UIntPtr idCmd, uint uFlags, IntPtr pwReserved, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, uint cchMax);
    }

    /// <summary>
    /// CMINVOKECOMMANDINFO: the command Explorer asks the handler to run.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CMINVOKECOMMANDINFO
    {
        public int cbSize;
        public CMIC fMask;
        public IntPtr hwnd;
        /// <summary>
        /// Holds either a command offset in its low word, with the high word zero, or a pointer to
        /// an ANSI verb string. DllImports.HighWord tells these apart.
        /// </summary>
        public IntPtr verb;
        [MarshalAs(UnmanagedType.LPStr)] public string parameters;
        [MarshalAs(UnmanagedType.LPStr)] public string directory;
        public int nShow;
        public int hotKey;
        public IntPtr hIcon;
    }

    /// <summary>
    /// CMINVOKECOMMANDINFOEX: CMINVOKECOMMANDINFO followed by the Unicode fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CMINVOKECOMMANDINFOEX
    {
        public int cbSize;
        public CMIC fMask;
        public IntPtr hwnd;
        public IntPtr verb;
        [MarshalAs(UnmanagedType.LPStr)] public string parameters;
        [MarshalAs(UnmanagedType.LPStr)] public string directory;
        public int nShow;
        public int hotKey;
        public IntPtr hIcon;
        /// <summary>
        /// The fields up to here repeat CMINVOKECOMMANDINFO, so the base part reads the same
        /// through either struct.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)] public string title;
        public IntPtr verbW;
        [MarshalAs(UnmanagedType.LPWStr)] public string parametersW;
        [MarshalAs(UnmanagedType.LPWStr)] public string directoryW;
        [MarshalAs(UnmanagedType.LPWStr)] public string titleW;
        /// <summary>
        /// The invoke point, laid out as the two ints of a POINT.
        /// </summary>
        public int invokePointX;
        public int invokePointY;
    }

    /// <summary>
    /// CMINVOKECOMMANDINFO.fMask flags.
    /// </summary>
    [Flags]
    public enum CMIC : uint
    {
        /// <summary>
        /// Set when the Unicode fields of the extended struct are filled in.
        /// </summary>
        CMIC_MASK_UNICODE = 0x00004000
    }

    /// <summary>
    /// IContextMenu.GetCommandString flags.
    /// </summary>
    public enum GCS : uint
    {
        /// <summary>
        /// Ask for the wide-character verb or help text, written into pszName up to cchMax
        /// characters.
        /// </summary>
        VERBW = 0x00000004,
        HELPTEXTW = 0x00000005
    }

    /// <summary>
    /// IContextMenu.QueryContextMenu flags.
    /// </summary>
    [Flags]
    public enum CMF : uint
    {
        CMF_DEFAULTONLY = 0x00000001
    }

    /// <summary>
    /// Standard clipboard formats.
    /// </summary>
    public enum CLIPBOARD_FORMAT : short
    {
        CF_HDROP = 15
    }

    /// <summary>
    /// MENUITEMINFO (winuser.h), Unicode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MENUITEMINFO
    {
        /// <summary>
        /// Must be set to Marshal.SizeOf of this struct before InsertMenuItem is called.
        /// </summary>
        public int cbSize;
        public MIIM fMask;
        public MFT fType;
        public uint fState;
        public uint wID;
        public IntPtr hSubMenu;
        public IntPtr hbmpChecked;
        public IntPtr hbmpUnchecked;
        public IntPtr dwItemData;
        /// <summary>
        /// Marshalled as a Unicode string pointer because of the struct's CharSet. It is read only
        /// when MIIM_STRING is set.
        /// </summary>
        public string dwTypeData;
        public uint cch;
        public IntPtr hbmpItem;
    }

    /// <summary>
    /// MENUITEMINFO.fMask flags.
    /// </summary>
    [Flags]
    public enum MIIM : uint
    {
        MIIM_ID = 0x00000002,
        MIIM_SUBMENU = 0x00000004,
        MIIM_STRING = 0x00000040,
        MIIM_BITMAP = 0x00000080,
        MIIM_FTYPE = 0x00000100
    }

    /// <summary>
    /// MENUITEMINFO.fType flags.
    /// </summary>
    [Flags]
    public enum MFT : uint
    {
        /// <summary>
        /// Zero, so a text item is simply one with no other type bits set.
        /// </summary>
        MFT_STRING = 0x00000000,
        MFT_SEPARATOR = 0x00000800
    }
}
