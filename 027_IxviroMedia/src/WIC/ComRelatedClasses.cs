/*
 * Declares COM interfaces for property bags, error logs and enumerators of IUnknown objects, so
 * managed code can call them through runtime wrappers. Each is a ComImport interface based on
 * IUnknown, so its GUID must match the native interface ID and its methods must stay in native
 * vtable order; reordering or inserting a method would call the wrong native slot.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.WIC
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("22F55882-280B-11d0-A8A9-00A0C90C2004")]
    public interface IPropertyBag2
    {
        /// <summary>
        /// The arrays are sized by cProperties, and phrError receives one HRESULT per requested
        /// property.
        /// </summary>
        void Read(uint cProperties, [MarshalAs(UnmanagedType.LPArray, SizeConst = 0), In()] PROPBAG2[] pPropBag, IErrorLog pErrLog, [Out(), MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] object[] pvarValue, [Out(), MarshalAs(UnmanagedType.LPArray, SizeConst = 0, ArraySubType = UnmanagedType.Error)] int[] phrError);

        void Write(uint cProperties, [In(), MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] PROPBAG2[] pPropBag, [In(), MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] object[] pvarValue);

        uint CountProperties();

        void GetPropertyInfo(uint iProperty, uint cProperties, [Out(), MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] PROPBAG2[] pPropBag, out uint pcProperties);

      void LoadObject([MarshalAs(UnmanagedType.LPWStr)] string pstrName, uint dwHint, [MarshalAs(UnmanagedType.IUnknown)]object pUnkObject, IErrorLog pErrLog);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3127CA40-446E-11CE-8135-00AA004BB851")]
    public interface IErrorLog
    {
        void AddError([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In] ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo);
    }

    [ComImport]
    [Guid("00000100-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumUnknown
    {
        /// <summary>
        /// These methods return their HRESULT instead of throwing, so a Next call that fetches
        /// fewer items than requested can be told apart from a failure by its code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int Next(
            [In] uint celt,
            [Out]
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown,
            SizeConst = 0)] object[] rgelt,
            ref uint celtFetched);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Skip([In] uint celt);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Reset();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Clone([Out] out IEnumUnknown enumUnknown);

    }
}
