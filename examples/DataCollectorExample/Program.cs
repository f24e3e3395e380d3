using System;
using System.IO;
using JaldeMex.SesuDataCollectorBrick;

namespace JaldeMex.Examples.DataCollector
{
    /// <summary>
    /// Uploads a profile for an example product to a server folder made in the temp folder, and
    /// prints where the profile was written.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            string root = Path.Combine(Path.GetTempPath(), "DataCollectorExample_" + Guid.NewGuid().ToString("N"));
            string serverDir = Path.Combine(root, "server");
            Directory.CreateDirectory(serverDir);
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", serverDir);

            SesuDataCollector collector = new SesuDataCollector(new DirectoryInfo(Path.Combine(root, "storage")),
                new Guid("6f1c2a3b-4d5e-4f60-8a7b-9c0d1e2f3a4b"), "1.2.0");
            collector.Profile.CreateProfileData("Hardware", "ProcessorCount", Environment.ProcessorCount.ToString());
            collector.Profile.CreateProfileData("OperatingSystem", "Version", Environment.OSVersion.VersionString);
            collector.Profile.UploadProfileData(true);

            Console.WriteLine("Client id: " + collector.ClientId);
            foreach (string file in Directory.GetFiles(Path.Combine(serverDir, "profiles", collector.ClientId)))
            {
                Console.WriteLine("Profile written to " + file);
                Console.WriteLine(File.ReadAllText(file));
            }
            return 0;
        }
    }
}
