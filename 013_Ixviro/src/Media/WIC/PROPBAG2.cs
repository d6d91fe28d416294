/*
 * Sequential-layout struct describing one property for native interop; reordering or retyping
 * fields changes the unmanaged layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ixviro.Media.WIC
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PROPBAG2
    {
        public UInt32 dwType;
        /// <summary>
        /// Kept 16-bit for layout; vt casts it to and from VarEnum.
        /// </summary>
        private Int16 variantType;

        public VarEnum vt
        {
            get { return (VarEnum)this.variantType; }
            set { this.variantType = (Int16)value; }
        }

        public CLIPFORMAT cfType;
        public UInt32 dwHint;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrName;

        public Guid clsid;
    }
}
