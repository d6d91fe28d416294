using System;

namespace Ixviro.Messaging.Channel
{
    /// <summary>
    /// A listener window is registered on a channel by a window property named after the channel;
    /// broadcasters of any process read it to find the windows of a channel.
    /// </summary>
    internal static class ChannelProperties
    {
        private const string PropertyPrefix = "Ixviro.Messaging.Channel:";

        public static string GetPropertyName(string channel)
        {
            return PropertyPrefix + channel;
        }

        public static void Set(IntPtr hwnd, string channel)
        {
            NativeMethods.SetProp(hwnd, GetPropertyName(channel), new IntPtr(1));
        }

        public static void Remove(IntPtr hwnd, string channel)
        {
            NativeMethods.RemoveProp(hwnd, GetPropertyName(channel));
        }

        public static bool IsSet(IntPtr hwnd, string channel)
        {
            return NativeMethods.GetProp(hwnd, GetPropertyName(channel)) != IntPtr.Zero;
        }
    }
}
