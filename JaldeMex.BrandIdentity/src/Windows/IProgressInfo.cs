/*
 * Declares progress state (completed value, message, suspended flag with change event) and
 * overloads updating value, message or both.
 */
using System;

namespace JaldeMex.BrandIdentity.Windows
{
    public interface IProgressInfo
    {
        event EventHandler SuspendedChanged;

        double ValueCompleted { get; }

        string Message { get; }

        bool IsSuspended { get; set; }

        void UpdateProgress(double value, string message);

        void UpdateProgress(double value);

        void UpdateProgress(string message);
    }
}
