namespace OposPOSPrinter_1_8_Lib
{
    public class OPOSPOSPrinter
    {
        public bool DeviceEnabled { get; set; }
        public int Open(string deviceName) { return 0; }
        public int ClaimDevice(int timeout) { return 0; }
        public int PrintNormal(int station, string data) { return 0; }
        public int PrintBarCode(int station, string data, int symbology, int height, int width, int alignment, int textPosition) { return 0; }
        public int CutPaper(int percentage) { return 0; }
        public int ReleaseDevice() { return 0; }
        public int Close() { return 0; }
    }
}
