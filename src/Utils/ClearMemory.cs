/*
 * Frees memory on request: it forces a full garbage collection, waits for finalizers, and then, on
 * Windows NT, asks the OS to trim the working set.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PelroLor.Utils
{
    class ClearMemory
    {
        [DllImport("kernel32.dll")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);
        /// <summary>
        /// 释放内存
        /// </summary>
        public static void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // the process working set.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
    }
}
