namespace SBRFSRV
{
    public class Server
    {
        public void SParam(string name, object value) { }
        public int NFun(int function) { return 0; }
        public string GParamString(string name) { return ""; }
        public void Clear() { }
    }
}
