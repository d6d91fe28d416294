#pragma warning disable 1591

namespace SHDocVw {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Embedded COM interop type of the shell's ActiveX web browser (Internet Explorer's
    /// IWebBrowser interface), declared here the way the compiler embeds it, like the
    /// BeforeNavigate delegate beside it. The windows only hold an instance of it.
    /// </summary>
    [ComImport]
    [Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.WebBrowser_V1")]
    public interface WebBrowser_V1 {
    }
}

#pragma warning restore 1591
