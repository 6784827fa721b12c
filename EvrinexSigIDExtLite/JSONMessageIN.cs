namespace Evrinex.SigIDExtLite
{
    /// <summary>
    /// The request that the browser extension sends.
    /// </summary>
    public class JSONMessageIN
    {
        public int requestType { get; set; }
        public string enrollTemplateData { get; set; }
        public int validateRetryLimit { get; set; }
        public short winPositionMode { get; set; }
        public string xPos { get; set; }
        public string yPos { get; set; }
    }
}
