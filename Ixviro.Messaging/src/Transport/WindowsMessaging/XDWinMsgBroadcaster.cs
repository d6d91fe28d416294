/*
 * Serializes the channel and message into one DataGram, copies that text into a single unmanaged
 * UTF-16 buffer, and sends the same WM_COPYDATA to each listener window whose channel property is
 * set. Hung windows are skipped and each send waits at most a second. The buffer is freed after
 * the loop, even if a send throws. Without user32 nothing is sent.
 */
using System;
using System.Runtime.InteropServices;
using Ixviro.Messaging.Channel;
using Ixviro.Messaging.Manager;
using Ixviro.Messaging.Messages;
using Ixviro.Messaging.Utils.Serialization;

namespace Ixviro.Messaging.Transport.WindowsMessaging
{
    /// <summary>
    /// Sends a message, as a serialized <see cref="DataGram"/> in a WM_COPYDATA, to each listener
    /// window of this user's desktop registered on the channel.
    /// </summary>
    public class XDWinMsgBroadcaster : IXDBroadcaster
    {
        /// <summary>
        /// Longest wait for one listener, in milliseconds.
        /// </summary>
        private const int SendTimeout = 1000;

        private readonly ISerializer serializer;

        public XDWinMsgBroadcaster(ISerializer serializer)
        {
            this.serializer = serializer;
        }

        public void SendToChannel(string channel, string message)
        {
            if (!NativeMethods.IsAvailable)
            {
                return;
            }

            string payload = serializer.Serialize(new DataGram(channel, message));
            IntPtr buffer = Marshal.StringToHGlobalUni(payload);

            try
            {
                // cbData counts only the characters, not the null that StringToHGlobalUni appends:
                // "ab" gives 4 bytes, which the listener divides by 2 to read exactly 2
                // characters.
                NativeMethods.COPYDATASTRUCT data = new NativeMethods.COPYDATASTRUCT
                {
                    dwData = ListenerWindow.CopyDataTag,
                    cbData = payload.Length * 2,
                    lpData = buffer
                };

                foreach (IntPtr hwnd in ListenerWindow.FindAll())
                {
                    if (ChannelProperties.IsSet(hwnd, channel))
                    {
                        IntPtr result;
                        // The result is ignored, so a window that times out or fails does not stop
                        // the sends to the others.
                        NativeMethods.SendMessageTimeout(hwnd, NativeMethods.WM_COPYDATA, IntPtr.Zero, ref data, NativeMethods.SMTO_ABORTIFHUNG, SendTimeout, out result);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
