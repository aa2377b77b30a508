// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which needs IIS: it keeps
// the server's configuration in an applicationHost.config file, read with plain System.Xml and
// written back only by CommitChanges. It holds just the members that CrtVDir_IIS7 calls.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Loads the file named by APPHOST_CONFIG, or applicationHost.config in the current directory
    /// when that variable is unset.
    /// </summary>
    public class ServerManager
    {
        private readonly string configPath;
        private readonly XmlDocument document = new XmlDocument();

        public ServerManager()
        {
            configPath = Environment.GetEnvironmentVariable("APPHOST_CONFIG") ?? "applicationHost.config";
            document.Load(configPath);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection((XmlElement)document.SelectSingleNode("configuration/system.applicationHost/sites")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(document.DocumentElement);
        }

        public void CommitChanges()
        {
            document.Save(configPath);
        }
    }

    public class SiteCollection : ConfigurationElement
    {
        internal SiteCollection(XmlElement element) : base(element) { }

        /// <summary>
        /// The site of that name, or null when there is none.
        /// </summary>
        public Site this[string name]
        {
            get
            {
                XmlElement site = ChildElements("site").FirstOrDefault(e => e.GetAttribute("name") == name);
                return site == null ? null : new Site(site);
            }
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XmlElement element) : base(element) { }

        public Application[] Applications
        {
            get { return ChildElements("application").Select(e => new Application(e)).ToArray(); }
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XmlElement element) : base(element) { }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XmlElement element) : base(element) { }
    }

    /// <summary>
    /// A configuration element is one XML element; its attributes are its values.
    /// </summary>
    public class ConfigurationElement
    {
        internal readonly XmlElement Element;

        internal ConfigurationElement(XmlElement element)
        {
            Element = element;
        }

        /// <summary>
        /// The attribute's text, or null when the element does not have it.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            return Element.HasAttribute(attributeName) ? Element.GetAttribute(attributeName) : null;
        }

        /// <summary>
        /// A bool is written "true" or "false", as IIS writes it.
        /// </summary>
        public void SetAttributeValue(string attributeName, object value)
        {
            string text = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            Element.SetAttribute(attributeName, text);
        }

        internal XmlElement[] ChildElements(string name)
        {
            return Element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name).ToArray();
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XmlElement element) : base(element) { }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }

    /// <summary>
    /// The child elements of one name under a parent element, in document order.
    /// </summary>
    public class ConfigurationElementCollectionBase<T> : ConfigurationElement where T : ConfigurationElement
    {
        private readonly string itemName;
        private readonly Func<XmlElement, T> wrap;

        internal ConfigurationElementCollectionBase(XmlElement element, string itemName, Func<XmlElement, T> wrap) : base(element)
        {
            this.itemName = itemName;
            this.wrap = wrap;
        }

        public int Count
        {
            get { return ChildElements(itemName).Length; }
        }

        public T this[int index]
        {
            get { return wrap(ChildElements(itemName)[index]); }
        }

        public void Remove(T element)
        {
            Element.RemoveChild(element.Element);
        }
    }

    public class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XmlElement element) : base(element, "add", e => new ConfigurationElement(e)) { }

        /// <summary>
        /// A new element that is not in the collection until it is given to Add.
        /// </summary>
        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(Element.OwnerDocument.CreateElement(elementTagName));
        }

        public void Add(ConfigurationElement element)
        {
            Element.AppendChild(element.Element);
        }
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XmlElement element) : base(element, "virtualDirectory", e => new VirtualDirectory(e)) { }

        public VirtualDirectory Add(string path, string physicalPath)
        {
            VirtualDirectory virtualDirectory = new VirtualDirectory(Element.OwnerDocument.CreateElement("virtualDirectory"));
            virtualDirectory.SetAttributeValue("path", path);
            virtualDirectory.SetAttributeValue("physicalPath", physicalPath);
            Element.AppendChild(virtualDirectory.Element);
            return virtualDirectory;
        }
    }

    /// <summary>
    /// The whole document under its configuration element; a section is the element at its
    /// slash-separated path, and settings for one site or directory stand under a location
    /// element whose path names it.
    /// </summary>
    public class Configuration
    {
        private readonly XmlElement root;

        internal Configuration(XmlElement root)
        {
            this.root = root;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(GetOrCreatePath(root, sectionPath));
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XmlElement location = FindLocation(locationPath);
            if (location == null)
            {
                location = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("location"));
                location.SetAttribute("path", locationPath);
            }

            return new ConfigurationSection(GetOrCreatePath(location, sectionPath));
        }

        public void RemoveLocationPath(string locationPath)
        {
            XmlElement location = FindLocation(locationPath);
            if (location != null)
            {
                root.RemoveChild(location);
            }
        }

        private XmlElement FindLocation(string locationPath)
        {
            return root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "location" && e.GetAttribute("path") == locationPath);
        }

        private static XmlElement GetOrCreatePath(XmlElement parent, string sectionPath)
        {
            foreach (string name in sectionPath.Split('/'))
            {
                parent = (XmlElement)(parent[name] ?? parent.AppendChild(parent.OwnerDocument.CreateElement(name)));
            }

            return parent;
        }
    }
}
