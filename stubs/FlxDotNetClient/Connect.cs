// Stand-in for the outside update-notification client library (FlxDotNetClient): the client
// connection. The client id and the registered products are kept in <storage>/client.xml, unindented:
//   <client><storage version="..." /><id>...</id><product code="..." version="..." language="1033" platform="x64" /></client>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace FlxDotNetClient
{
    /// <summary>
    /// Gives the connection kept in a storage folder; one object per folder.
    /// </summary>
    public static class ConnectFactory
    {
        private static readonly Dictionary<string, Connect> connects = new Dictionary<string, Connect>(StringComparer.OrdinalIgnoreCase);

        /// <param name="identity">Identity of the program using the client; any blob is accepted.</param>
        /// <param name="storagePath">Folder where the client keeps its data; created when missing.</param>
        public static IConnect GetConnect(byte[] identity, string storagePath)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }
            string path = Path.GetFullPath(storagePath);
            lock (connects)
            {
                Connect connect;
                if (!connects.TryGetValue(path, out connect))
                {
                    connect = new Connect(path);
                    connects.Add(path, connect);
                }
                return connect;
            }
        }
    }

    /// <summary>
    /// Identities that callers hand to ConnectFactory. The generated identities of the shipped
    /// program can't be recreated; these are the plainest blob this stand-in accepts.
    /// </summary>
    public static class ClientSettings
    {
        public static readonly byte[] Features = new byte[0];
        public static readonly byte[] DefaultConnectType = new byte[0];
    }

    /// <summary>
    /// Gives communication settings for downloads.
    /// </summary>
    public static class CommFactory
    {
        public static IComm Create()
        {
            return new Comm();
        }
    }

    /// <summary>
    /// Communication settings; the server folder needs no proxy, so they are only kept.
    /// </summary>
    internal sealed class Comm : IComm
    {
        public bool ProxyUseDefaultCredentials { get; set; }
        public string ProxyServer { get; set; }
        public string Server { get; set; }
        public NetworkCredential ProxyCredentials { get; set; }
    }

    /// <summary>
    /// A connection kept in a storage folder.
    /// </summary>
    internal sealed class Connect : IConnect, FlxConnectClient.IClient
    {
        private const string ClientFileName = "client.xml";
        private readonly Dictionary<string, Product> products = new Dictionary<string, Product>(StringComparer.OrdinalIgnoreCase);

        internal Connect(string storagePath)
        {
            StoragePath = storagePath;
            try
            {
                Directory.CreateDirectory(storagePath);
                string file = Path.Combine(storagePath, ClientFileName);
                if (File.Exists(file))
                {
                    XElement client = XDocument.Load(file).Root;
                    ClientId = (string)client.Element("id");
                    foreach (XElement p in client.Elements("product"))
                    {
                        Product product = new Product(this, (string)p.Attribute("code"), (string)p.Attribute("version"), (string)p.Attribute("language"), (string)p.Attribute("platform"));
                        products[product.Code] = product;
                    }
                }
                else
                {
                    ClientId = Guid.NewGuid().ToString("D").ToUpperInvariant();
                    Save();
                }
            }
            catch (IOException ex)
            {
                throw new PublicConnectException("The client storage " + storagePath + " is busy: " + ex.Message, "STORAGE_BUSY", 0x73000093, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new PublicConnectException("The client storage " + storagePath + " can't be used: " + ex.Message, "STORAGE_DENIED", 0x73000005, ex);
            }
        }

        public string Version
        {
            get { return typeof(Connect).Assembly.GetName().Version.ToString(); }
        }

        public string StoragePath { get; private set; }

        public string ClientId { get; private set; }

        public IProduct GetProduct(string productCode)
        {
            lock (products)
            {
                Product product;
                return products.TryGetValue(productCode, out product) ? product : null;
            }
        }

        public IProduct RegisterProduct(string productCode, string productVersion)
        {
            return RegisterProduct(productCode, productVersion, CultureInfo.CurrentUICulture.LCID.ToString(CultureInfo.InvariantCulture), null);
        }

        public IProduct RegisterProduct(string productCode, string productVersion, string lcid, string platform)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("A product code is needed.", "productCode");
            }
            int number;
            if (!int.TryParse(lcid, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number <= 0)
            {
                throw new InvalidProductLanguageException("The language " + lcid + " is no LCID.", 0x60000001);
            }
            Product product = new Product(this, productCode, productVersion, lcid, platform ?? (Environment.Is64BitProcess ? "x64" : "x86"));
            lock (products)
            {
                products[productCode] = product;
                Save();
            }
            return product;
        }

        public void UnregisterProduct(IProduct product)
        {
            lock (products)
            {
                products.Remove(((Product)product).Code);
                Save();
            }
        }

        private void Save()
        {
            new XDocument(new XElement("client", new XElement("storage", new XAttribute("version", Version)), new XElement("id", ClientId),
                products.Values.Select(p => new XElement("product", new XAttribute("code", p.Code), new XAttribute("version", p.Version ?? string.Empty),
                    new XAttribute("language", p.Language), new XAttribute("platform", p.Platform ?? string.Empty)))))
                .Save(Path.Combine(StoragePath, ClientFileName), SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// A registered product.
    /// </summary>
    internal sealed class Product : IProduct
    {
        internal Product(Connect client, string code, string version, string language, string platform)
        {
            Client = client;
            Code = code;
            Version = version;
            Language = language;
            Platform = platform;
            Comm = new Comm();
            Profile = new Profile(this);
        }

        internal Connect Client { get; private set; }
        internal string Code { get; private set; }
        internal string Version { get; private set; }
        internal string Language { get; private set; }
        internal string Platform { get; private set; }

        public string NotificationServer { get; set; }
        public IComm Comm { get; private set; }
        public IProfile Profile { get; private set; }

        public List<INotification> NotificationCollectionCreate(bool includeHidden)
        {
            return ServerFolder.GetNotifications(this, includeHidden);
        }
    }
}
