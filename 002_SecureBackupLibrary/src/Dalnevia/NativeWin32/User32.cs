using System;
namespace Dalnevia.NativeWin32
{
    public abstract class User32
    {
        /// <summary>
        /// The handle that the Win32 calls return on failure.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE_IntPtr = new IntPtr(-1);
    }
}
