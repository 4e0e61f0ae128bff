using System.Runtime.InteropServices;

namespace BralaZa.LandeNor.Hardware
{
    
    /// <summary>
    /// P/Invoke wrapper over spnxreader.dll for a Wiegand-26 reader; the handle from Open must be
    /// passed to the receive calls and finally to Close.
    /// </summary>
    public class SphinxReader_SDK
    {
        // bool _cdecl SpnxReaderOpen(SPNXREADER_HANDLE** pxHandle);
        [DllImport("spnxreader.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SpnxReaderOpen(ref System.IntPtr pxHandle);

        // void _cdecl SpnxReaderClose(SPNXREADER_HANDLE** pxHandle);
        [DllImport("spnxreader.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SpnxReaderClose(ref System.IntPtr pxHandle);

        // bool _cdecl SpnxReaderReceiveW26(SPNXREADER_HANDLE* xHandle, unsigned char* sbuf, int nBufferSize)
        [DllImport("spnxreader.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SpnxReaderReceiveW26(System.IntPtr xHandle, [MarshalAs(UnmanagedType.LPArray)] byte[] sbuf, int nBufferSize);

        // int _cdecl SpnxReaderReceiveW26T(SPNXREADER_HANDLE* xHandle, unsigned char* sbuf, int nBufferSize, int nTimeout);
        [DllImport("spnxreader.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SpnxReaderReceiveW26T(System.IntPtr xHandle, [MarshalAs(UnmanagedType.LPArray)] byte[] sbuf, int nBufferSize, int nTimeout);
    }
}
