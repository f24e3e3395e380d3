using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FlxDotNetClient;
using JaldeMex.SesuDataCollectorBrick;
using Xunit;

namespace JaldeMex.Tests.DataCollectorBrick
{
    /// <summary>
    /// Uploading the profile to a server folder that the test makes (FLX_SERVER_DIR is process-wide).
    /// </summary>
    [Collection("FlxServer")]
    public class UploadProfileDataTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "dc_" + Guid.NewGuid().ToString("N"));
        private readonly string serverDir;
        private readonly string previousServer = Environment.GetEnvironmentVariable("FLX_SERVER_DIR");

        public UploadProfileDataTests()
        {
            serverDir = Path.Combine(root, "server");
            Directory.CreateDirectory(serverDir);
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", serverDir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", previousServer);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void UploadProfileData_WritesTheItemsIntoTheServerFolder()
        {
            SesuDataCollector collector = new SesuDataCollector(new DirectoryInfo(Path.Combine(root, "storage")), Guid.NewGuid(), "3.0.1");
            collector.Profile.CreateProfileData("Hardware", "Cpu", "x64");
            collector.Profile.CreateProfileData("Hardware", "Ram", "16");
            collector.Profile.RemoveProfileDataValue("Hardware", "Ram");

            collector.Profile.UploadProfileData(true);

            string[] uploaded = Directory.GetFiles(Path.Combine(serverDir, "profiles", collector.ClientId));
            XElement profile = XDocument.Load(uploaded.Single()).Root;
            XElement[] items = profile.Descendants("item").ToArray();
            Assert.Equal("Cpu", (string)items.Single().Attribute("name"));
            Assert.Equal("x64", items.Single().Value);
            Assert.Equal("false", (string)profile.Attribute("demographicsAllowed"));
        }

        [Fact]
        public void UploadProfileData_WithoutServerFails()
        {
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", Path.Combine(root, "nowhere"));
            SesuDataCollector collector = new SesuDataCollector(new DirectoryInfo(Path.Combine(root, "storage")), Guid.NewGuid(), "3.0.1");
            collector.Profile.CreateProfileData("Hardware", "Cpu", "x64");

            Assert.Throws<ServerResponseException>(() => collector.Profile.UploadProfileData());
        }
    }
}
