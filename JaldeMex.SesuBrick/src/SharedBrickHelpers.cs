/*
 * Reads a per-user registry flag that decides whether files with a bad signature are kept,
 * answering false whenever the flag cannot be read.
 */
using System;
using Microsoft.Win32;

namespace JaldeMex.SesuBrick
{
    public class SharedBrickHelpers
    {
        public SharedBrickHelpers()
        {
        }


        public static bool KeepFilesWithBadSignature()
        {
            bool retVal = false;

            try
            {
                using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\JaldeMex\EPS"))
                {
                    if (reg != null)
                    {
                        // A value that is not a string makes this cast throw, which the catch
                        // below turns into false.
                        string answer = (string)reg.GetValue("KeepFilesWithBadSignature");

                        // Case is ignored, so "TRUE" also counts; any other text leaves false.
                        if (answer != null && string.Equals(answer, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            retVal = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // no measures may be taken
                // must avoid exceptions here
            }
            return retVal;
        }
    }
}
