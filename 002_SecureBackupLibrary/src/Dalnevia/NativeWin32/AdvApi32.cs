/*
 * Declares the advapi32 entry points and structures used to read the user of a process token and
 * to turn that user's SID into text.
 */
using System;
using System.Runtime.InteropServices;
namespace Dalnevia.NativeWin32
{
    /// <summary>
    /// Only static P/Invoke declarations of advapi32, so the class is never instantiated.
    /// </summary>
    public abstract class AdvApi32
    {
        public enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_USER
        {
            /// <summary>
            /// The Sid pointer points into the buffer that GetTokenInformation filled, so it must
            /// be read before that buffer is freed.
            /// </summary>
            public SID_AND_ATTRIBUTES User;
        }

        [DllImport("advapi32", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);
        /// <summary>
        /// When the buffer is too small the call fails and ReturnLength receives the size needed,
        /// which allows a first call with length 0.
        /// </summary>
        [DllImport("advapi32", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass,
            IntPtr TokenInformation, int TokenInformationLength, ref int ReturnLength);
        [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ConvertSidToStringSid(IntPtr pSID, [MarshalAs(UnmanagedType.LPWStr)] ref string pStringSid);
    }
}
