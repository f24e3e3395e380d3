using System;
using System.IO;
using FlxDotNetClient;
using JaldeMex.SesuDataCollectorBrick;
using Xunit;

namespace JaldeMex.Tests.DataCollectorBrick
{
    /// <summary>
    /// Creating the data collector: storage folder, connection, product registration.
    /// </summary>
    public class SesuDataCollectorTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "dc_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void Constructor_CreatesStorageAndRegistersProduct()
        {
            string storage = Path.Combine(root, "missing", "storage");
            Guid code = Guid.NewGuid();

            SesuDataCollector collector = new SesuDataCollector(new DirectoryInfo(storage), code, "2.1.0");

            Assert.True(Directory.Exists(storage));
            Assert.False(string.IsNullOrEmpty(collector.ClientId));
            Assert.False(collector.IsVirtualMachine);
            IConnect connect = ConnectFactory.GetConnect(new byte[0], storage);
            Assert.Equal(collector.ClientId, connect.ClientId);
            Assert.NotNull(connect.GetProduct(code.ToString().ToUpperInvariant()));
        }

        [Fact]
        public void Constructor_RejectsMissingVersion()
        {
            DirectoryInfo storage = new DirectoryInfo(root);

            Assert.Throws<ArgumentException>(() => new SesuDataCollector(storage, Guid.NewGuid(), ""));
            Assert.Throws<ArgumentException>(() => new SesuDataCollector(storage, Guid.NewGuid(), null));
        }
    }
}
