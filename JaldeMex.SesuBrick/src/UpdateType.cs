namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Type of update surce data
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Type unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// A single file
        /// </summary>
        SingleFile,

        /// <summary>
        /// FNC "File sync"
        /// </summary>
        FileSync,

        /// <summary>
        /// FNC manifest
        /// </summary>
        Manifest,

        /// <summary>
        /// FNC web update
        /// </summary>
        WebUpdate
    }
}
