using System;
using System.Windows;


namespace JaldeMex.BrandIdentity.Controls.StatusControlStates
{
    internal interface IStatusControl
    {
        /// <summary>
        /// Is the AutoReversal Feature enabled ?
        /// </summary>
        bool IsAutoReversalEnabled { get; }

        /// <summary>
        /// Required delay in seconds for AutoReversal
        /// </summary>
        TimeSpan AutoReversalInterval { get; }

        /// <summary>
        /// Is the Control been loaded
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Content for Idle state
        /// </summary>
        FrameworkElement ContentIdle { get; }

        /// <summary>
        /// Content for Busy state
        /// </summary>
        FrameworkElement ContentBusy { get; }

        /// <summary>
        /// Content for Error state
        /// </summary>
        FrameworkElement ContentError { get; }

        /// <summary>
        /// Content for Success state
        /// </summary>
        FrameworkElement ContentSuccess { get; }

        /// <summary>
        /// Toggles the BrandIdentityControl State
        /// </summary>
        /// <param name="newStatus">A new state for BrandIdentityControl</param>
        void ToggleState(StatusControl.ControlStatus newStatus);
    }
}
