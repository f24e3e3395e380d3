// Stand-in for the update and profile server that the outside client library (FlxDotNetClient)
// talks to. The server is a local folder named by the environment variable FLX_SERVER_DIR:
//
//   <FLX_SERVER_DIR>/notifications.xml                     the notifications to serve (format below)
//   <FLX_SERVER_DIR>/<File of an update>                   the files that the updates offer
//   <FLX_SERVER_DIR>/profiles/<client id>/<product code>.xml  the profiles that clients upload
//   <FLX_SERVER_DIR>/status.log                            status messages sent by clients
//
// notifications.xml: one <product> per product code, version and language that the server knows,
// holding that product's notifications. <update> offers a file, <message> only informs. Every
// attribute of <update>/<message> is optional and is read under the name of the property it gives
// (ID, Title, Description, ProductName, ProductDisplayName, Category, AvailabilityDate,
// ExpirationDate, AdditionalInfoURL, AdditionalInstallInstructions, CommandLine, SecurityType,
// Severity (CRITICAL|STANDARD), PackageType (a NotificationPackageType name), Hidden (true|false)).
// File is the update's file, relative to the server folder; Signature is the SHA-256 of that file
// in hex, checked after the download when SecurityType is "1". platform on <product> is optional
// and, when given, must equal the registered platform.
//
//   <notifications>
//     <product code="{9A3F0E1C-0000-4000-8000-000000000001}" version="1.0.0" language="1033">
//       <update ID="1001" Title="Product 1.0.1" Description="Fixes" Severity="CRITICAL"
//               PackageType="WINDOWS_SINGLE_INNOSETUP" AvailabilityDate="2024-01-31" File="files/setup.exe" />
//       <message ID="1002" Title="Maintenance on Sunday" />
//     </product>
//     <product code="{9A3F0E1C-0000-4000-8000-000000000001}" version="1.0.1" language="1033" />
//   </notifications>
//
// Codes and versions are compared ignoring case. A code that no <product> names answers
// ProductNotFound, a known code without the version VersionNotFound, a known code and version
// without the language LanguageNotSupported. With no server folder every call fails as against an
// unreachable server (ServerResponseException).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FlxDotNetClient
{
    /// <summary>
    /// The server folder named by FLX_SERVER_DIR.
    /// </summary>
    internal static class ServerFolder
    {
        internal const string VariableName = "FLX_SERVER_DIR";
        internal const string NotificationsFileName = "notifications.xml";

        /// <summary>
        /// The server folder; throws as an unreachable server when there is none.
        /// </summary>
        internal static string Require(string serverUrl)
        {
            string folder = Environment.GetEnvironmentVariable(VariableName);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new ServerResponseException("Unable to connect to the server " + serverUrl + " (no server folder in " + VariableName + ")");
            }
            return folder;
        }

        /// <summary>
        /// The notifications for a product's code, version, language and platform.
        /// </summary>
        internal static List<INotification> GetNotifications(Product product, bool includeHidden)
        {
            string folder = Require(product.NotificationServer);
            string file = Path.Combine(folder, NotificationsFileName);
            List<XElement> known = File.Exists(file) ? XDocument.Load(file).Root.Elements("product").ToList() : new List<XElement>();

            List<XElement> sameCode = known.Where(p => Same((string)p.Attribute("code"), product.Code)).ToList();
            List<XElement> sameVersion = sameCode.Where(p => Same((string)p.Attribute("version"), product.Version)).ToList();
            List<XElement> matching = sameVersion.Where(p => Same((string)p.Attribute("language"), product.Language)
                && (p.Attribute("platform") == null || Same((string)p.Attribute("platform"), product.Platform))).ToList();
            if (sameCode.Count == 0)
            {
                throw Error(MessageStatusCode.ProductNotFound, product);
            }
            if (sameVersion.Count == 0)
            {
                throw Error(MessageStatusCode.VersionNotFound, product);
            }
            if (matching.Count == 0)
            {
                throw Error(MessageStatusCode.LanguageNotSupported, product);
            }

            List<INotification> notifications = new List<INotification>();
            foreach (XElement element in matching.SelectMany(p => p.Elements()))
            {
                ServerNotification notification = element.Name == "update"
                    ? new ServerUpdate(element, product, folder, (uint)notifications.Count)
                    : new ServerNotification(element, product, (uint)notifications.Count);
                if (includeHidden || !notification.Hidden)
                {
                    notifications.Add(notification);
                }
            }
            return notifications;
        }

        /// <summary>
        /// Appends a client's status message to status.log.
        /// </summary>
        internal static void AppendStatus(Product product, string notificationId, NotificationStatusType status, uint errorCode)
        {
            string folder = Require(product.NotificationServer);
            File.AppendAllText(Path.Combine(folder, "status.log"), string.Join("\t", DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                product.Client.ClientId, product.Code, notificationId, ((int)status).ToString(CultureInfo.InvariantCulture),
                errorCode.ToString(CultureInfo.InvariantCulture)) + Environment.NewLine);
        }

        /// <summary>
        /// Writes a product's profile to profiles/&lt;client id&gt;/&lt;product code&gt;.xml.
        /// </summary>
        internal static void WriteProfile(Product product, XDocument profile)
        {
            string folder = Path.Combine(Require(product.NotificationServer), "profiles", product.Client.ClientId);
            Directory.CreateDirectory(folder);
            profile.Save(Path.Combine(folder, product.Code + ".xml"));
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static ServerErrorResponseException Error(MessageStatusCode code, Product product)
        {
            return new ServerErrorResponseException("The server answered " + code + " for " + product.Code + " " + product.Version + " " + product.Language,
                new List<IStatusInformation> { new StatusInformation(code) });
        }

        private sealed class StatusInformation : IStatusInformation
        {
            internal StatusInformation(MessageStatusCode code)
            {
                Code = code;
            }

            public MessageStatusCode Code { get; private set; }
        }
    }
}
