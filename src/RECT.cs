/*
 * Rectangle of four integer edges with sequential layout, so native interop code can fill or read
 * it.
 */
using System.Runtime.InteropServices;


namespace TB_Client
{
    [StructLayout(LayoutKind.Sequential)]

    public struct RECT

    {

        public int Left;



        public int Top;



        public int Right;



        public int Bottom;

    }

 

}
