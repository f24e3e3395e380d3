namespace JaldeMex.SoftwareUpdate
{
    using System;

    /// <summary>
    /// The kinds of updates to inform the user on, combined as flags. The application's Tests tab
    /// names the same kinds <see cref="NewCriticalUpdate"/>, <see cref="AvailableCriticalUpdate"/>
    /// and <see cref="NewNormalUpdate"/>.
    /// </summary>
    [Flags]
    public enum InformOnUpdateKind
    {
        /// <summary>
        /// Do not inform.
        /// </summary>
        DoNotInform = 0,

        /// <summary>
        /// Inform on new critical updates.
        /// </summary>
        InformOnNewCritical = 1,

        /// <summary>
        /// Inform on critical updates that are already notified to the user.
        /// </summary>
        InformOnAvailableCritical = 2,

        /// <summary>
        /// Inform on new normal updates.
        /// </summary>
        InformOnNewNormal = 4,

        /// <summary>
        /// Same as <see cref="InformOnNewCritical"/>.
        /// </summary>
        NewCriticalUpdate = InformOnNewCritical,

        /// <summary>
        /// Same as <see cref="InformOnAvailableCritical"/>.
        /// </summary>
        AvailableCriticalUpdate = InformOnAvailableCritical,

        /// <summary>
        /// Same as <see cref="InformOnNewNormal"/>.
        /// </summary>
        NewNormalUpdate = InformOnNewNormal
    }

    /// <summary>
    /// Event data of <see cref="UpdateManager.InformOnUpdate"/>.
    /// </summary>
    public class InformOnUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InformOnUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="kind">The kinds of updates to inform on.</param>
        public InformOnUpdateEventArgs(InformOnUpdateKind kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// Gets the kinds of updates to inform on.
        /// </summary>
        public InformOnUpdateKind Kind { get; private set; }
    }
}
