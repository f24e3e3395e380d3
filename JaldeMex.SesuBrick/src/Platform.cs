namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Specifies the product platform.
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// attribute indicates the version of the software supports 
        /// a WOW64 (Windows-On-Windows 64) Windows 64-bit architecture.
        /// </summary>
        Windows32Bit,

        /// <summary>
        /// attribute indicates the version of the software supports 
        /// a Windows 64-bit architecture.
        /// </summary>
        Windows64Bit,

        /// <summary>
        /// attribute indicates the version of the software supports 
        /// platform is automatically detected from where software is executed.
        /// </summary>
        DetectAutomatically
    }
}
