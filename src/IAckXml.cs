namespace HeadSets.Fenlanix
{
    /// <summary>
    /// Message carrying a return code
    /// </summary>
    public interface IAckXml
    {
        /// <summary>
        /// Return Code
        /// </summary>
        int ReturnCode { get; set; }
    }
}
