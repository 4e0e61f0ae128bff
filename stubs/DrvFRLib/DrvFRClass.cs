namespace DrvFRLib
{
    public enum TBarcodeAlignment { baCenter = 0, baLeft = 1, baRight = 2 }

    public class DrvFRClass
    {
        public int PortNumber { get; set; }
        public int Password { get; set; }
        public int ECRMode { get; private set; }
        public string ResultCodeDescription { get; private set; }
        public double Quantity { get; set; }
        public decimal Price { get; set; }
        public string StringForPrinting { get; set; }
        public int TaxType { get; set; }
        public int CheckType { get; set; }
        public decimal Summ1 { get; set; }
        public decimal Summ2 { get; set; }
        public int Tax1 { get; set; }
        public int PaymentItemSign { get; set; }
        public int Department { get; set; }
        public bool CutType { get; set; }
        public string BarCode { get; set; }
        public int PrintBarcodeText { get; set; }
        public int BarcodeType { get; set; }
        public int BlockType { get; set; }
        public string BlockDataHex { get; set; }
        public int BarcodeDataLength { get; set; }
        public int BarcodeStartBlockNumber { get; set; }
        public TBarcodeAlignment BarcodeAlignment { get; set; }
        public int BarcodeParameter1 { get; set; }
        public int BarcodeParameter2 { get; set; }
        public int BarcodeParameter3 { get; set; }
        public int BarcodeParameter4 { get; set; }
        public int BarcodeParameter5 { get; set; }

        public int FindDevice() { return 0; }
        public int Connect() { return 0; }
        public int Disconnect() { return 0; }
        public int GetECRStatus() { return 0; }
        public int OpenSession() { return 0; }
        public int OpenCheck() { return 0; }
        public int FNOperation() { return 0; }
        public int FNCloseCheckEx() { return 0; }
        public int CancelCheck() { return 0; }
        public int PrintReportWithCleaning() { return 0; }
        public int PrintReportWithoutCleaning() { return 0; }
        public int PrintWideString() { return 0; }
        public int PrintString() { return 0; }
        public int FeedDocument() { return 0; }
        public int FinishDocument() { return 0; }
        public int LoadBlockData() { return 0; }
        public int Print2DBarcode() { return 0; }
        public int PrintBarcodeGraph() { return 0; }
        public int CashIncome() { return 0; }
        public int CashOutcome() { return 0; }
    }
}
