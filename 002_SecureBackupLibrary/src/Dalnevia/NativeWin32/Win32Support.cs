/*
 * Managed mirrors of Win32 structures for platform invoke. Each struct uses sequential layout, so
 * its fields keep their declared order and widths and must match the native definition field for
 * field. Native 32-bit values are mostly declared as Int32, and pointer-sized members as IntPtr,
 * so the same struct fits both 32-bit and 64-bit processes. Only WIN32_FIND_DATA contains strings,
 * and those are marshalled as Unicode.
 */
using System;
using System.Runtime.InteropServices;



namespace Dalnevia.NativeWin32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACCEL
    {
        /// <summary>
        /// fVirt holds flag bits, key holds the key code and cmd the command identifier sent when
        /// the accelerator fires.
        /// </summary>
        public byte fVirt;
        public short key;
        public short cmd;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACCESS_ALLOWED_ACE
    {
        /// <summary>
        /// The SID begins at SidStart and continues past the end of this struct. The entry's real
        /// length is therefore Header.AceSize, not the managed size.
        /// </summary>
        public ACE_HEADER Header;
        public Int32 Mask;
        public Int32 SidStart;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACCESS_DENIED_ACE
    {
        public ACE_HEADER Header;
        public Int32 Mask;
        public Int32 SidStart;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACE_HEADER
    {
        public byte AceType;
        public byte AceFlags;
        public Int16 AceSize;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACL
    {
        /// <summary>
        /// Header of an access control list: AceCount entries follow it in memory within AclSize
        /// bytes. Sbz1 and Sbz2 are padding.
        /// </summary>
        public byte AclRevision;
        public byte Sbz1;
        public Int16 AclSize;
        public Int16 AceCount;
        public Int16 Sbz2;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACL_REVISION_INFORMATION
    {
        public Int32 AclRevision;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ACL_SIZE_INFORMATION
    {
        public Int32 AceCount;
        public Int32 AclBytesInUse;
        public Int32 AclBytesFree;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct BROWSEINFO
    {
        public IntPtr hwndOwner;
        public IntPtr pIDLRoot;
        public IntPtr pszDisplayName;
        public IntPtr lpszTitle;
        public Int32 ulFlags;
        public IntPtr lpfnCallback;
        public IntPtr lParam;
        public Int32 iImage;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct BY_HANDLE_FILE_INFORMATION
    {
        public Int32 dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public Int32 dwVolumeSerialNumber;
        /// <summary>
        /// The 64-bit size is split into halves read as unsigned: size = (nFileSizeHigh &lt;&lt;
        /// 32) | nFileSizeLow, so high 1 and low 0 give 4294967296 bytes. The two index fields
        /// combine the same way.
        /// </summary>
        public Int32 nFileSizeHigh;
        public Int32 nFileSizeLow;
        public Int32 nNumberOfLinks;
        public Int32 nFileIndexHigh;
        public Int32 nFileIndexLow;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CBTACTIVATESTRUCT
    {
        public Int32 fMouse;
        public IntPtr hwndActive;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CBT_CREATEWND
    {
        public IntPtr lpcs;
        public IntPtr hwndInsertAfter;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CHAR_INFO
    {
        /// <summary>
        /// Char holds one UTF-16 code unit as a 16-bit integer, and Attributes holds the
        /// character's attribute bits.
        /// </summary>
        public Int16 Char;
        public Int16 Attributes;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CLIENTCREATESTRUCT
    {
        public IntPtr hWindowMenu;
        public Int32 idFirstChild;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct COMMCONFIG
    {
        public Int32 dwSize;
        public Int16 wVersion;
        public Int16 wReserved;
        public DCB dcbx;
        public Int32 dwProviderSubType;
        public Int32 dwProviderOffset;
        public Int32 dwProviderSize;
        /// <summary>
        /// Only the first element of the provider-specific data that lies after the struct in
        /// memory; its placement is described by dwProviderOffset and dwProviderSize.
        /// </summary>
        public byte wcProviderData;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CREATESTRUCT
    {
        public IntPtr lpCreateParams;
        public IntPtr hInstance;
        public IntPtr hMenu;
        public IntPtr hwndParent;
        /// <summary>
        /// The native order is cy, cx, y, x; swapping these fields would shift every later member.
        /// </summary>
        public Int32 cy;
        public Int32 cx;
        public Int32 y;
        public Int32 x;
        public Int32 style;
        public IntPtr lpszName;
        public IntPtr lpszClass;
        public Int32 dwExStyle;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DCB
    {
        public Int32 DCBlength;
        public Int32 BaudRate;
        /// <summary>
        /// Holds all of the native structure's one- and two-bit flags in one 32-bit value, since C#
        /// has no bit fields; they must be read and written with masks and shifts.
        /// </summary>
        public Int32 fBitFields;
        public Int16 wReserved;
        public Int16 XonLim;
        public Int16 XoffLim;
        public byte ByteSize;
        public byte Parity;
        public byte StopBits;
        public byte XonChar;
        public byte XoffChar;
        public byte ErrorChar;
        public byte EofChar;
        public byte EvtChar;
        public Int16 wReserved1;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public Int32 dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public UInt32 nFileSizeHigh;
        public UInt32 nFileSizeLow;
        public Int32 dwReserved0;
        public Int32 dwReserved1;
        /// <summary>
        /// ByValTStr places fixed-length character buffers inline in the struct, 260 and 14
        /// characters wide, as the native layout requires.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternate;
    }
}
