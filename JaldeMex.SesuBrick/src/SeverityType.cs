namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Enumerates the severities of the updates:
    /// 'Normal' = Normal severity. This notification is not related to an issue.
    /// 'Critical' = Critical severity. This notification should be considered immediately if the concerned product version is used.
    /// </summary>
    public enum SeverityType
    {
        /// <summary>
        /// Critical severity. This notification should be considered immediately if the concerned product version is used.
        /// </summary>
        Critical = 0,
        /// <summary>
        /// Normal severity. This notification is not related to an issue.
        /// </summary>
        Normal = 1
    }

}
