using System;

namespace JaldeMex.SutBrick {
    /// <summary>
    /// Carries the upload-allowed state; it is fixed at construction and has no setter.
    /// </summary>
    public class SutUploadAllowedChangedEventArgs : EventArgs
    {
        private readonly bool uploadAllowed;
        public SutUploadAllowedChangedEventArgs( bool uploadAllowed ) {
            this.uploadAllowed = uploadAllowed;
        }

        /// <summary>
        /// This indicates whether Improvement Program is allowed
        /// and upload of Scorecard and SUT events should proceed
        /// </summary>
        /// <returns>true if upload is allowed</returns>
        public bool UploadAllowed {
            get {
                return uploadAllowed;
            }
        }
    } // end-of-class SutUploadAllowedChangedEventArgs
} // end-of-namespace JaldeMex.SutBrick
