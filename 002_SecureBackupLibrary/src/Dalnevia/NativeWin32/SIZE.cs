/*
 * Sequential layout keeps the two integer fields, width then height, in declared order for native
 * interop.
 */
using System.Runtime.InteropServices;

namespace Dalnevia.NativeWin32
{
    [StructLayout( LayoutKind.Sequential )]
    public struct SIZE
    {
        public int cx;
        public int cy;

        public SIZE( int cx, int cy )
        {
            this.cx = cx;
            this.cy = cy;
        }
    }
}
