/*
 * Throttled memory trim. Every fifth ClearMemory call runs a full garbage collection, waits for
 * finalizers and, on Windows NT, asks the OS to trim the working set; calls one to four only
 * increment the counter.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

public class MemoryManager
{
    private const int m_MaxNum = 5;
    private static int m_Sum = 0;

    /// <summary>
    /// 清除内存
    /// </summary>
    public static void ClearMemory()
    {
        m_Sum++;
        if (m_Sum == m_MaxNum)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes tells Windows to remove as many pages as possible from
                // the process working set.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }

            m_Sum = 0;
        }
    }

    [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
    public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);
}
