/*
 * Delegate signature for the COM browser BeforeNavigate event; strings arrive as BSTRs and
 * PostData as a VARIANT.
 */
#pragma warning disable 1591

namespace SHDocVw {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Cancel is passed in and out, so a handler can set it to true to stop the navigation.
    /// </summary>
    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.DWebBrowserEvents_BeforeNavigateEventHandler")]
    public delegate void DWebBrowserEvents_BeforeNavigateEventHandler([MarshalAs(UnmanagedType.BStr)] [In()] string URL, int Flags, [MarshalAs(UnmanagedType.BStr)] string TargetFrameName, [MarshalAs(UnmanagedType.Struct)] ref object PostData, [MarshalAs(UnmanagedType.BStr)] string Headers, [In()] [Out()] ref bool Cancel);
}

#pragma warning restore 1591
