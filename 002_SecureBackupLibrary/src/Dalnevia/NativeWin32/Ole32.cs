using System;
using System.Runtime.InteropServices;
namespace Dalnevia.NativeWin32
{
    /// <summary>
    /// Only static P/Invoke declarations, so the class is never instantiated.
    /// </summary>
    public abstract class Ole32
    {
/// <summary>
/// Initializes the OLE library on the current thread; needed for some common dialogs and Interop.ComTypes usage.
/// </summary>
/// <param name="vbNullString"></param>
/// <returns></returns>
        [DllImport("ole32", EntryPoint="OleInitialize")]
        public static extern int OleInitialize(nint vbNullString);
        [DllImport("ole32", EntryPoint="CoTaskMemFree")]
        public static extern void CoTaskMemFree(IntPtr hMem);
        /// <summary>
        /// Each successful OleInitialize on a thread must be balanced by one OleUninitialize on
        /// that thread.
        /// </summary>
        [DllImport("ole32", EntryPoint="OleUninitialize")]
        public static extern void OleUninitialize();
    }
}
