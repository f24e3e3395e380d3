// Stand-in for the outside update-notification client library (FlxDotNetClient): a product's
// profile. Its items are kept in <storage>/profile_<product code>.xml, so they outlive the
// product's registration, and Upload writes the same document to the server folder:
//   <profile client="..." product="..." version="..." language="..." demographicsAllowed="false">
//     <group name="Hardware"><item name="Cpu">x64</item></group>
//   </profile>
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FlxDotNetClient
{
    /// <summary>
    /// Profile items of a product.
    /// </summary>
    internal sealed class Profile : IProfile
    {
        private readonly Product product;

        internal Profile(Product product)
        {
            this.product = product;
        }

        public bool DemographicsAllowed { get; set; }

        private string FilePath
        {
            get { return Path.Combine(product.Client.StoragePath, "profile_" + product.Code + ".xml"); }
        }

        public void SetItem(string group, string name, string value)
        {
            Change(root =>
            {
                XElement groupElement = Group(root, group);
                if (groupElement == null)
                {
                    groupElement = new XElement("group", new XAttribute("name", group));
                    root.Add(groupElement);
                }
                XElement item = Item(groupElement, name);
                if (item == null)
                {
                    groupElement.Add(new XElement("item", new XAttribute("name", name), value));
                }
                else
                {
                    item.Value = value ?? string.Empty;
                }
            });
        }

        public string GetItem(string group, string name)
        {
            lock (product.Client)
            {
                XElement item = Item(Group(Load(), group), name);
                return item == null ? null : item.Value;
            }
        }

        public void RemoveGroup(string group)
        {
            Change(root => Group(root, group)?.Remove());
        }

        public void RemoveItem(string group, string name)
        {
            Change(root => Item(Group(root, group), name)?.Remove());
        }

        /// <summary>
        /// Writes the whole profile to the server folder; whether all was asked is noted in it.
        /// </summary>
        public void Upload(bool all)
        {
            lock (product.Client)
            {
                XElement root = Load();
                root.SetAttributeValue("client", product.Client.ClientId);
                root.SetAttributeValue("product", product.Code);
                root.SetAttributeValue("version", product.Version);
                root.SetAttributeValue("language", product.Language);
                root.SetAttributeValue("demographicsAllowed", DemographicsAllowed);
                root.SetAttributeValue("uploadAll", all);
                ServerFolder.WriteProfile(product, new XDocument(root));
            }
        }

        private void Change(System.Action<XElement> change)
        {
            lock (product.Client)
            {
                XElement root = Load();
                change(root);
                root.Save(FilePath);
            }
        }

        private XElement Load()
        {
            return File.Exists(FilePath) ? XDocument.Load(FilePath).Root : new XElement("profile");
        }

        private static XElement Group(XElement root, string group)
        {
            return root.Elements("group").FirstOrDefault(g => (string)g.Attribute("name") == group);
        }

        private static XElement Item(XElement group, string name)
        {
            return group == null ? null : group.Elements("item").FirstOrDefault(i => (string)i.Attribute("name") == name);
        }
    }
}
