namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// File signature information
    /// </summary>
    public enum SecurityType
    {
        /// <summary>
        /// Updates are protected by JaldeMex Digital Signature.
        /// </summary>
        Signed = 0,
        /// <summary>
        /// Updates aren't protected by a Digital Signature.
        /// </summary>
        NotSigned = 1
    }
}
