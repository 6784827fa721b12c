namespace Evrinex.SigIDExtLite
{
    /// <summary>
    /// The answer written back to the browser extension.
    /// </summary>
    public class JSONMessageOUT
    {
        public bool status { get; set; }
        public string message { get; set; }
        public string outputString { get; set; }
    }
}
