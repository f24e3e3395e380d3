/*
 * Sorts license entries into five static lists of code ids, based on each entry's status and
 * flags, and defines an exception type for this area. ReadOneLicensingIds replaces every list with
 * a new empty one before its loop, so the properties hold only the result of the latest call and
 * are null until the first call. An entry whose status is not 7 goes to UntrustedIds with its
 * status appended as text. Any other entry lands in exactly one of the remaining four lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace JaldeMex.SoftwareUpdate
{
    public static class IdManager
    {
        public static List<string> FullCodeIds { get; private set; }
        public static List<string> ShortCodeIds { get; private set; }
        public static List<string> TrialIds { get; private set; }
        public static List<string> DisabledIds { get; private set; }
        /// <summary>
        /// Unlike the other four lists, entries here are not bare ids: each is the code id followed
        /// by decoded text, the formatted status and more decoded text.
        /// </summary>
        public static List<string> UntrustedIds { get; private set; }

        public static void ReadOneLicensingIds()
        {
            FullCodeIds = new List<string>();
            ShortCodeIds = new List<string>();
            TrialIds = new List<string>();
            DisabledIds = new List<string>();
            UntrustedIds = new List<string>();

            foreach (var licenseEntry in new List<LicenseEntry>())
            {
                // The status test comes before the flag tests, so an entry with a status other
                // than 7 is never also counted as disabled, short code, trial or full, whatever
                // its flags say.
                if (licenseEntry.GetStatus() != 7)
                {
                    UntrustedIds.Add(licenseEntry.GetCodeId() + StringResources.DecodeString(50139683) +
                                     string.Format(StringResources.DecodeString(50139691), licenseEntry.GetStatus()) +
                                     StringResources.DecodeString(50139709));

                    continue;
                }

                // The order of these tests sets precedence: an entry flagged both disabled and
                // trial goes only to DisabledIds, and full code is the fallback when no flag is
                // set.
                if (licenseEntry.IsDisabled())
                {
                    DisabledIds.Add(licenseEntry.GetCodeId());
                }
                else if (licenseEntry.IsShortCode())
                {
                    ShortCodeIds.Add(licenseEntry.GetCodeId());
                }
                else if (licenseEntry.IsTrial())
                {
                    TrialIds.Add(licenseEntry.GetCodeId());
                }
                else
                {
                    FullCodeIds.Add(licenseEntry.GetCodeId());
                }
            }
        } /* ReadOneLicensingIds */
    } /* IdManager */

    /// <summary>
    /// Provides the usual message, inner-exception and parameterless constructors, plus the
    /// protected serialization constructor that lets the exception be rebuilt from
    /// SerializationInfo.
    /// </summary>
    [Serializable]
    public class IdManagerException : Exception
    {
        public IdManagerException(string message)
            : base(message)
        {
        }

        public IdManagerException(string message, Exception exception)
            : base(message, exception)
        {
        }

        public IdManagerException()
        {
        }

        protected IdManagerException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    } /* IdManagerException */
} /* JaldeMex.SoftwareUpdate */
