// Stand-in for WMI (System.Management) and the flash-cache driver: only what the FA module calls, served from a repository file.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public enum AuthenticationLevel { Default, PacketPrivacy }

    public enum ImpersonationLevel { Default, Impersonate }

    /// <summary>
    /// Status codes of the WMI errors the module tells apart, and those this stand-in raises.
    /// </summary>
    public enum ManagementStatus : uint
    {
        Failed = 0x80041001,
        NotFound = 0x80041002,
        NotSupported = 0x8004100C,
        InvalidNamespace = 0x8004100E,
        InvalidClass = 0x80041010,
        InvalidQuery = 0x80041017,
        InvalidMethod = 0x8004102E,
        Timedout = 0x80043001,
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : this(ManagementStatus.Failed, message) { }

        internal ManagementException(ManagementStatus status, string message) : base(message)
        {
            ErrorCode = status;
        }

        public ManagementStatus ErrorCode { get; private set; }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Authority { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public ImpersonationLevel Impersonation { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class EnumerationOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class InvokeMethodOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class ManagementScope
    {
        /// <summary>
        /// Only the namespace of \\machine\root\namespace is used: the repository is this machine's.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            // The options are not kept, so no credentials, authentication or impersonation take
            // effect, unlike System.Management, which uses them when the scope connects. A path
            // that does not end in \root\name leaves the namespace empty, and the query then fails
            // with InvalidNamespace.
            Namespace = Regex.Match(path, @"\\root\\(?<1>\w+)$", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        internal string Namespace { get; private set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        /// <summary>
        /// The enumeration options, timeout included, are ignored here, whereas WMI applies that
        /// timeout while it enumerates.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(scope.Namespace, query.QueryString);
        }
    }

    /// <summary>
    /// Runs its query when first walked, as WMI does, so a bad class or namespace fails there.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly string wminamespace;
        private readonly string query;
        private List<ManagementObject> objects;

        internal ManagementObjectCollection(string wminamespace, string query)
        {
            this.wminamespace = wminamespace;
            this.query = query;
        }

        public IEnumerator GetEnumerator()
        {
            if (objects == null)
            {
                objects = Repository.Select(wminamespace, query);
            }
            return objects.GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal readonly XElement Element;
        private readonly ManagementBaseObject owner;

        internal PropertyData(XElement element, ManagementBaseObject owner)
        {
            Element = element;
            this.owner = owner;
        }

        public string Name
        {
            get { return Element.Name.LocalName; }
        }

        /// <summary>
        /// Boxed as the CIM type says (uint8 as byte, uint32 as uint, ...); a value set is stored in that
        /// type. An element without content is null.
        /// </summary>
        public object Value
        {
            get
            {
                string type = (string)Element.Attribute("type");
                if (type == "object")
                {
                    return new ManagementBaseObject(Element, owner.Document);
                }
                if (Element.IsEmpty)
                {
                    return null;
                }
                if (type == "uint8[]")
                {
                    return Enumerable.Range(0, Element.Value.Length / 2)
                        .Select(i => Convert.ToByte(Element.Value.Substring(2 * i, 2), 16)).ToArray();
                }
                return Convert.ChangeType(Element.Value, ClrType(type), CultureInfo.InvariantCulture);
            }
            set
            {
                Element.Value = Convert.ToString(Convert.ChangeType(value, ClrType((string)Element.Attribute("type")), CultureInfo.InvariantCulture),
                                                 CultureInfo.InvariantCulture);
            }
        }

        private static Type ClrType(string cimType)
        {
            switch (cimType)
            {
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "uint32": return typeof(uint);
                case "uint64": return typeof(ulong);
                default: return typeof(string);
            }
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                XElement element = owner.Element.Element(propertyName);
                if (element == null)
                {
                    throw new ManagementException(ManagementStatus.NotFound, "Not found " + propertyName);
                }
                return new PropertyData(element, owner);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return owner.Element.Elements().Select(e => new PropertyData(e, owner)).GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        internal readonly XElement Element;
        internal readonly XDocument Document;

        internal ManagementBaseObject(XElement element, XDocument document)
        {
            Element = element;
            Document = document;
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
            set { Properties[propertyName].Value = value; }
        }

        /// <summary>
        /// \\.\root\namespace:class for an instance, the class alone for an embedded object or parameters.
        /// </summary>
        public string ClassPath
        {
            // This gives a string with the machine written as ".", where System.Management returns
            // a ManagementPath that names the server.
            get
            {
                XElement ns = Element.Parent;
                return (ns != null && ns.Name == "namespace") ? @"\\.\root\" + (string)ns.Attribute("name") + ":" + ClassName : ClassName;
            }
        }

        internal string ClassName
        {
            get { return Element.Name.LocalName; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(XElement element, XDocument document) : base(element, document) { }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return Driver.Parameters(ClassName, methodName);
        }

        /// <summary>
        /// The driver carries the method out and the change is written to the repository.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // The options are ignored, and the out parameters hold ReturnCode 0 whatever the
            // driver did, while WMI returns the out parameters the provider fills in. A method the
            // driver's switch does not know throws InvalidMethod.
            Driver.Invoke(this, methodName, inParameters);
            Put();
            ManagementBaseObject outParameters = Driver.NewParameters("ReturnCode:uint32");
            outParameters["ReturnCode"] = 0u;
            return outParameters;
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            this[propertyName] = propertyValue;
        }

        /// <summary>
        /// Commits the instance, with every other change made through this walk of the repository.
        /// </summary>
        public void Put()
        {
            Repository.Save(Document);
        }
    }

    /// <summary>
    /// The repository file: &lt;namespace name="..."&gt; elements holding one element an instance, named
    /// after its class, with one element a property carrying its CIM type.
    /// </summary>
    internal static class Repository
    {
        private static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("FA_WMI_REPOSITORY")
                    ?? Path.Combine(Path.GetDirectoryName(typeof(Repository).Assembly.Location), "wmi-repository.xml");
            }
        }

        internal static List<ManagementObject> Select(string wminamespace, string query)
        {
            // Only SELECT * FROM a class, with at most one WHERE property = 'value' test, is
            // understood, and the value may use backslash escapes. Any other WQL, such as a column
            // list, AND or LIKE, throws InvalidQuery, though WMI accepts it.
            Match m = Regex.Match(query, @"^SELECT \* FROM (?<class>\w+)(?: WHERE (?<property>\w+) = '(?<value>(?:[^'\\]|\\.)*)')?$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query");
            }
            XDocument document = XDocument.Load(FilePath);
            XElement ns = document.Root.Elements("namespace")
                .FirstOrDefault(e => string.Equals((string)e.Attribute("name"), wminamespace, StringComparison.OrdinalIgnoreCase));
            if (ns == null)
            {
                throw new ManagementException(ManagementStatus.InvalidNamespace, "Invalid namespace");
            }
            List<XElement> instances = ns.Elements()
                .Where(e => string.Equals(e.Name.LocalName, m.Groups["class"].Value, StringComparison.OrdinalIgnoreCase)).ToList();
            // A class with no instance in the file throws InvalidClass here, whereas WMI gives an
            // empty collection for a defined class that has no instances. A WHERE that matches
            // nothing still gives an empty list.
            if (instances.Count == 0)
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class");
            }
            if (m.Groups["property"].Success)
            {
                string value = Regex.Replace(m.Groups["value"].Value, @"\\(.)", "$1");
                instances = instances.Where(e => string.Equals((string)e.Element(m.Groups["property"].Value), value, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return instances.Select(e => new ManagementObject(e, document)).ToList();
        }

        internal static void Save(XDocument document)
        {
            document.Save(FilePath);
        }
    }

    /// <summary>
    /// The flash-cache driver's methods on HG_GLOBAL_INFO and HG_DEVICE_INFO.
    /// </summary>
    internal static class Driver
    {
        private static readonly Dictionary<string, string[]> Signatures = new Dictionary<string, string[]>
        {
            { "HG_GLOBAL_INFO.SetCacheEnabled", new[] { "CacheState:boolean" } },
            { "HG_GLOBAL_INFO.EnableGlobalPerformanceMetrics", new[] { "PerfState:boolean" } },
            { "HG_GLOBAL_INFO.EnableCachePersistence", new[] { "Persistence:boolean" } },
            { "HG_GLOBAL_INFO.SetCacheDevice", new[] { "CacheDeviceId:string" } },
            { "HG_GLOBAL_INFO.SetGlobalCacheMode", new[] { "CacheMode:uint8" } },
            { "HG_GLOBAL_INFO.FormatCache", new[] { "ReplacementPolicy:uint64", "BlockSize:uint32", "BlocksPerChunk:uint32", "SizeLimitGb:uint32" } },
            { "HG_GLOBAL_INFO.ClearGlobalPerformanceMetrics", new string[0] },
            { "HG_DEVICE_INFO.SetDeviceEnabled", new[] { "DeviceState:boolean" } },
            { "HG_DEVICE_INFO.SetDeviceCacheMode", new[] { "CacheMode:uint8" } },
            { "HG_DEVICE_INFO.EnablePerformanceMetrics", new[] { "PerfState:boolean" } },
            { "HG_DEVICE_INFO.ResetDeviceCache", new string[0] },
            { "HG_DEVICE_INFO.ClearPerformanceMetrics", new string[0] },
        };

        internal static ManagementBaseObject Parameters(string className, string methodName)
        {
            string[] signature;
            if (!Signatures.TryGetValue(className + "." + methodName, out signature))
            {
                throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method " + methodName);
            }
            return NewParameters(signature);
        }

        internal static ManagementBaseObject NewParameters(params string[] signature)
        {
            return new ManagementBaseObject(new XElement("__PARAMETERS",
                signature.Select(p => new XElement(p.Split(':')[0], new XAttribute("type", p.Split(':')[1])))), null);
        }

        internal static void Invoke(ManagementObject target, string methodName, ManagementBaseObject inParameters)
        {
            ManagementBaseObject p = inParameters ?? Parameters(target.ClassName, methodName);
            ManagementBaseObject states = (ManagementBaseObject)target[target.ClassName == "HG_GLOBAL_INFO" ? "CacheStates" : "States"];
            switch (methodName)
            {
                case "SetCacheEnabled":
                case "SetDeviceEnabled":
                    bool enabled = (bool)p[methodName == "SetCacheEnabled" ? "CacheState" : "DeviceState"];
                    states["AdminState"] = enabled;
                    // OperationalStates: 0 is Disabled, 1 is Normal.
                    states["OperationalState"] = enabled ? 1 : 0;
                    if (!enabled && methodName == "SetCacheEnabled")
                    {
                        Invalidate(target.Document);
                    }
                    break;
                case "EnableGlobalPerformanceMetrics":
                case "EnablePerformanceMetrics":
                    target["PerfEnabled"] = p["PerfState"];
                    break;
                case "EnableCachePersistence":
                    target["Persistence"] = p["Persistence"];
                    break;
                case "SetCacheDevice":
                    target["CacheDeviceId"] = p["CacheDeviceId"];
                    break;
                case "SetGlobalCacheMode":
                case "SetDeviceCacheMode":
                    states["CacheMode"] = p["CacheMode"];
                    break;
                case "FormatCache":
                    Format(target, p);
                    break;
                case "ClearGlobalPerformanceMetrics":
                    Zero(target.Element.Element("CacheMetrics"));
                    foreach (XElement device in Devices(target.Document))
                    {
                        Zero(device.Element("PerfMetrics"));
                    }
                    break;
                case "ResetDeviceCache":
                    target.Element.Element("PerfMetrics").Element("Population").Value = "0";
                    break;
                case "ClearPerformanceMetrics":
                    Zero(target.Element.Element("PerfMetrics"));
                    break;
                default:
                    throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method " + methodName);
            }
        }

        /// <summary>
        /// Lays the cache out in chunks of BlockSize * BlocksPerChunk bytes over the cache device, or over
        /// its first SizeLimitGb GiB; a 0 keeps the current value. Every chunk is formatted at once.
        /// </summary>
        private static void Format(ManagementObject cache, ManagementBaseObject p)
        {
            foreach (string name in new[] { "ReplacementPolicy", "BlockSize", "BlocksPerChunk", "SizeLimitGb" })
            {
                if (Convert.ToUInt64(p[name]) != 0)
                {
                    cache[name] = p[name];
                }
            }
            ManagementBaseObject scsiData = (ManagementBaseObject)cache["CacheScsiData"];
            ulong bytes = (ulong)scsiData["LogicalBlockAddress"] * (uint)scsiData["SectorSize"];
            ulong limit = (ulong)(uint)cache["SizeLimitGb"] << 30;
            if (limit != 0 && limit < bytes)
            {
                bytes = limit;
            }
            ulong chunks = bytes / ((ulong)(uint)cache["BlockSize"] * (uint)cache["BlocksPerChunk"]);
            cache["Chunks"] = chunks;
            cache["FormattedChunks"] = chunks;
            cache["UsableBlocks"] = chunks * (uint)cache["BlocksPerChunk"];
            Invalidate(cache.Document);
        }

        private static IEnumerable<XElement> Devices(XDocument document)
        {
            return document.Root.Elements("namespace").Elements("HG_DEVICE_INFO");
        }

        /// <summary>
        /// Cached data is dropped: no device holds a populated block any more.
        /// </summary>
        private static void Invalidate(XDocument document)
        {
            foreach (XElement device in Devices(document))
            {
                device.Element("PerfMetrics").Element("Population").Value = "0";
            }
        }

        private static void Zero(XElement metrics)
        {
            foreach (XElement counter in metrics.Descendants().Where(e => !e.HasElements && (string)e.Attribute("type") != "object"))
            {
                counter.Value = "0";
            }
        }
    }
}
