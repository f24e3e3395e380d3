namespace JaldeMex.SoftwareUpdate
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Checks that the libraries a program loads from its own folder are the ones it was built
    /// against.
    /// </summary>
    public static class IntegrityCheckForUsedDlls
    {
        /// <summary>
        /// Follows the references of the calling program through every assembly found in its
        /// folder, and compares each file's identity (name, version, culture and public key token)
        /// with the one recorded in the referencing assembly. Returns the files that differ; an
        /// empty list means every used library passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> DllIntegrityCheck()
        {
            List<string> suspiciousDlls = new List<string>();
            Assembly program = Assembly.GetCallingAssembly();
            string directory = Path.GetDirectoryName(program.Location);

            HashSet<string> checkedFiles = new HashSet<string>();
            Queue<Assembly> toVisit = new Queue<Assembly>();
            toVisit.Enqueue(program);

            while (toVisit.Count > 0)
            {
                foreach (AssemblyName reference in toVisit.Dequeue().GetReferencedAssemblies())
                {
                    string path = Path.Combine(directory, reference.Name + ".dll");
                    if (!File.Exists(path))
                    {
                        path = Path.Combine(directory, reference.Name + ".exe");
                    }

                    // Libraries from outside the folder (the framework, the GAC) are not checked.
                    if (!File.Exists(path) || !checkedFiles.Add(path))
                    {
                        continue;
                    }

                    AssemblyName found = AssemblyName.GetAssemblyName(path);
                    if (!IsSameIdentity(reference, found))
                    {
                        suspiciousDlls.Add(path);
                    }
                    else
                    {
                        toVisit.Enqueue(Assembly.LoadFrom(path));
                    }
                }
            }

            return suspiciousDlls;
        }

        private static bool IsSameIdentity(AssemblyName expected, AssemblyName found)
        {
            byte[] expectedToken = expected.GetPublicKeyToken() ?? new byte[0];
            byte[] foundToken = found.GetPublicKeyToken() ?? new byte[0];

            return string.Equals(expected.Name, found.Name, System.StringComparison.OrdinalIgnoreCase)
                && Equals(expected.Version, found.Version)
                && string.Equals(expected.CultureName ?? string.Empty, found.CultureName ?? string.Empty, System.StringComparison.OrdinalIgnoreCase)
                && expectedToken.SequenceEqual(foundToken);
        }
    }
}
