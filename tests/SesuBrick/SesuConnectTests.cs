using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using JaldeMex.SesuBrick;
using Microsoft.Win32;
using Xunit;

namespace JaldeMex.Tests.SesuBrick
{
    /// <summary>
    /// SesuConnect: the updates of a product from the server folder, the failures, the server url
    /// and the client's own data.
    /// </summary>
    [Collection("FlxServer")]
    public class SesuConnectTests
    {
        [Fact]
        public void GetUpdates_ReturnsTheServersUpdatesWithTheirFields()
        {
            using (TestServer server = new TestServer(
                "<update ID=\"11\" Title=\"Product 1.0.1\" Description=\"Fixes \" Severity=\"CRITICAL\" SecurityType=\"1\" AvailabilityDate=\"2024-01-31\""
                + " AdditionalInfoURL=\"http://info.test/a\" File=\"setup.exe\" />"
                + "<message ID=\"12\" Title=\"Maintenance\" />"
                + "<update ID=\"13\" Title=\"Web\" Severity=\"STANDARD\" PackageType=\"WEBUPDATE\" File=\"web.txt\" />"))
            {
                server.AddFile("setup.exe", 1234);
                server.AddFile("web.txt", 10);

                IList<ISesuUpdate> updates = server.GetUpdates();

                Assert.Equal(2, updates.Count);
                ISesuUpdate first = updates[0];
                Assert.Equal("11", first.Id);
                Assert.Equal("Product 1.0.1", first.Title);
                Assert.Equal("Fixes", first.Description);
                Assert.Equal(SeverityType.Critical, first.Severity);
                Assert.Equal(SecurityType.Signed, first.SecurityType);
                Assert.Equal(new DateTime(2024, 1, 31), first.AvailabilityDate);
                // The server's date reads the same on a machine with another calendar.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                try
                {
                    Assert.Equal(new DateTime(2024, 1, 31), first.AvailabilityDate);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                Assert.Equal(new Uri("http://info.test/a"), first.AdditionalInfoUri);
                Assert.Equal(1234L, first.DownloadSize);
                Assert.Equal(UpdateType.SingleFile, first.UpdateType);
                Assert.EndsWith("setup.exe", first.DownloadAddress);
                Assert.Equal(server.Product, new Guid(first.ProductCode));
                ISesuUpdate web = updates[1];
                Assert.Equal(SeverityType.Normal, web.Severity);
                Assert.Equal(SecurityType.NotSigned, web.SecurityType);
                Assert.Equal(UpdateType.WebUpdate, web.UpdateType);
                Assert.Empty(new SesuConnect(true).GetUpdates(server.Product, TestServer.Version));
            }
        }

        [Fact]
        public void GetUpdates_MapsTheFailuresOntoTheBricksExceptions()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" />"))
            {
                SesuConnect connect = new SesuConnect(new DirectoryInfo(server.Storage));

                Assert.Throws<InvalidProductCodeException>(() => connect.GetUpdates(Guid.NewGuid(), TestServer.Version));
                Assert.Throws<InvalidProductVersionException>(() => connect.GetUpdates(server.Product, "9.9.9"));
                Assert.Throws<NotSupportedCultureException>(() => connect.GetUpdates(server.Product, TestServer.Version,
                    NotificationServer.Production, new CultureInfo("de-DE")));

                // a client storage that can't be written
                Directory.CreateDirectory(Path.Combine(server.Storage, "Plant" + server.Product.ToString("B").ToUpperInvariant(), "2.0.0", "1033", "client.xml"));
                Assert.Throws<UnknownSesuException>(() => connect.GetUpdates(server.Product, "2.0.0"));

                Environment.SetEnvironmentVariable("FLX_SERVER_DIR", Path.Combine(server.Root, "nowhere"));
                Assert.Throws<NoConnectionException>(() => connect.GetUpdates(server.Product, TestServer.Version));
            }
        }

        [Fact]
        public void GetServerUrl_FromRegistryAcceptsOnlyTheKnownServers()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hklm.CreateSubKey(@"SOFTWARE\JaldeMex\Sesu"))
            {
                try
                {
                    key.SetValue("NotificationServerURL", SesuConnect.GetServerUrl(NotificationServer.Preproduction));
                    Assert.Equal(SesuConnect.GetServerUrl(NotificationServer.Preproduction), SesuConnect.GetServerUrl(NotificationServer.FromRegistry));

                    key.SetValue("NotificationServerURL", "http://unknown.server.test");
                    Assert.Equal(SesuConnect.GetServerUrl(NotificationServer.Production), SesuConnect.GetServerUrl(NotificationServer.FromRegistry));
                }
                finally
                {
                    key.DeleteValue("NotificationServerURL", false);
                }
            }
        }

        [Fact]
        public void ClientData_ComeFromTheGivenStorage()
        {
            using (TestServer server = new TestServer(string.Empty))
            {
                SesuConnect first = new SesuConnect(new DirectoryInfo(server.Storage));
                SesuConnect second = new SesuConnect();

                Assert.Equal(Path.GetFullPath(server.Storage), first.StoragePath);
                Assert.Equal(Path.GetFullPath(Constants.FncStoragePath), second.StoragePath);
                Assert.False(string.IsNullOrEmpty(first.ClientId));
                Assert.NotEqual(first.ClientId, second.ClientId);
                Assert.Equal(typeof(FlxDotNetClient.IConnect).Assembly.GetName().Version.ToString(), first.Version);
            }
        }
    }
}
