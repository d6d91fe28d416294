using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ixviro.Messaging.Manager
{
    /// <summary>
    /// The hidden message-only window of one listener. It lives on the thread that creates it,
    /// which must pump messages (a UI thread does), and hands the text of each WM_COPYDATA sent
    /// by a broadcaster to its owner.
    /// </summary>
    internal sealed class ListenerWindow : NativeWindow
    {
        /// <summary>
        /// Title shared by all listener windows, by which broadcasters find them.
        /// </summary>
        private const string WindowName = "Ixviro.Messaging.Listener";

        /// <summary>
        /// Marks the WM_COPYDATA messages of this transport among others a window may get.
        /// </summary>
        public static readonly IntPtr CopyDataTag = new IntPtr(0x49584D47);

        private readonly Action<string> received;

        public ListenerWindow(Action<string> received)
        {
            this.received = received;

            CreateHandle(new CreateParams { Caption = WindowName, Parent = NativeMethods.HWND_MESSAGE });
        }

        /// <summary>
        /// The listener windows of all processes on this user's desktop.
        /// </summary>
        public static IList<IntPtr> FindAll()
        {
            List<IntPtr> handles = new List<IntPtr>();
            IntPtr hwnd = IntPtr.Zero;

            while ((hwnd = NativeMethods.FindWindowEx(NativeMethods.HWND_MESSAGE, hwnd, null, WindowName)) != IntPtr.Zero)
            {
                handles.Add(hwnd);
            }

            return handles;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_COPYDATA)
            {
                NativeMethods.COPYDATASTRUCT data = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.COPYDATASTRUCT));

                if (data.dwData == CopyDataTag)
                {
                    received(Marshal.PtrToStringUni(data.lpData, data.cbData / 2));
                    m.Result = new IntPtr(1);
                    return;
                }
            }

            base.WndProc(ref m);
        }
    }
}
