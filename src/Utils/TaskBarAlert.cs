using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PelroLor.Utils
{
    /// <summary>
    /// 任务栏闪烁提醒
    /// </summary>
    public class TaskBarAlert
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static bool StopFlashingWindow(Window win)
        {
            var info = new FLASHWINFO
            {
                hwnd = new WindowInteropHelper(win).Handle,
                dwFlags = FLASHW_STOP
            };
            info.cbSize = (uint)Marshal.SizeOf(info);
            return FlashWindowEx(ref info);
        }
    }
}
