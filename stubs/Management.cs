// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException: compiled
// into the program only off Windows. It answers root\cimv2 from windir\System32\wbem\cimv2.xml:
// one element per instance, named after its class; scalar properties as attributes, an object
// property as a child element, an array property as a child element of <Item> elements, and a
// method's out-parameters as a child element named after the method. %COMPUTERNAME% in the file
// stands for this machine.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate = 3
    }

    public enum AuthenticationLevel
    {
        Packet = 4
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementPath
    {
        private string path;

        public ManagementPath(string path)
        {
            this.path = path;
        }

        public override string ToString()
        {
            return path;
        }
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = new ManagementPath(path);
        }

        public ManagementPath Path { get; private set; }
        public bool IsConnected { get; private set; }

        // Only this machine's repository is at hand: "\\HOST\root\cimv2" connects when HOST is
        // this machine's name or ".".
        public void Connect()
        {
            string server = Path.ToString().TrimStart('\\').Split('\\')[0];
            // Any other host only leaves IsConnected false. The real Connect throws when it cannot
            // reach the host.
            IsConnected = server == "." || String.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ManagementBaseObject
    {
        internal XmlElement element;

        internal ManagementBaseObject(XmlElement element)
        {
            this.element = element;
        }

        // An attribute gives a string; a child element an object, or an array when it holds
        // <Item> elements; anything else null.
        public object this[string propertyName]
        {
            get
            {
                XmlAttribute attribute = element.Attributes.OfType<XmlAttribute>()
                    .FirstOrDefault(a => String.Equals(a.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (attribute != null)
                {
                    // Every scalar comes back as a string, while System.Management gives the
                    // property's own type, such as UInt32 or Boolean. A cast to such a type fails
                    // here.
                    return attribute.Value;
                }
                XmlElement child = Repository.children(element, propertyName).FirstOrDefault();
                if (child == null)
                {
                    // System.Management throws ManagementException for a property the class does
                    // not have.
                    return null;
                }
                List<XmlElement> items = Repository.children(child, "Item").ToList();
                if (items.Count > 0)
                {
                    return items.Select(i => new ManagementBaseObject(i)).ToArray();
                }
                return new ManagementBaseObject(child);
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(XmlElement element) : base(element) { }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // The stored out-parameters come back whatever inParameters holds, while the real call
            // passes them to the method.
            XmlElement out_parameters = Repository.children(element, methodName).FirstOrDefault();
            if (out_parameters == null)
            {
                throw new ManagementException("Method not found: " + methodName);
            }
            return new ManagementBaseObject(out_parameters);
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher
    {
        private string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            // The scope is ignored, so every query reads this machine's repository.
            query = queryString;
        }

        // SELECT * | Prop, ... FROM Class [WHERE Prop = 'literal'], the literal with \\ and \'
        // escapes; names match case-insensitively, and so does the literal, as in WQL.
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)" +
                @"(\s+WHERE\s+(?<where>\w+)\s*=\s*'(?<literal>(\\.|[^\\'])*)')?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query: " + query);
            }

            IEnumerable<XmlElement> instances = Repository.instances(m.Groups["class"].Value);
            if (m.Groups["where"].Success)
            {
                string literal = Regex.Replace(m.Groups["literal"].Value, @"\\(.)", "$1");
                instances = instances.Where(e => String.Equals(
                    new ManagementBaseObject(e)[m.Groups["where"].Value] as string, literal, StringComparison.OrdinalIgnoreCase));
            }

            string props = m.Groups["props"].Value.Trim();
            if (props != "*")
            {
                instances = instances.Select(e => Repository.project(e, props.Split(',').Select(p => p.Trim())));
            }
            return new ManagementObjectCollection(instances.Select(e => new ManagementObject(e)));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        private string class_name;

        // "\\HOST\root\cimv2:Class"
        public ManagementClass(string path)
        {
            // The host in the path is ignored, so every query reads this machine's repository.
            class_name = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.instances(class_name).Select(e => new ManagementObject(e)));
        }
    }

    /// <summary>
    /// The root\cimv2 repository file, read anew at each query.
    /// </summary>
    internal static class Repository
    {
        internal static IEnumerable<XmlElement> instances(string className)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "System32", "wbem", "cimv2.xml");
            if (!File.Exists(file))
            {
                throw new ManagementException("Invalid namespace: root\\cimv2 (" + file + ")");
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(file).Replace("%COMPUTERNAME%", Environment.MachineName));
            return children(doc.DocumentElement, className).ToList();
        }

        internal static IEnumerable<XmlElement> children(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => String.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // A copy of the instance holding only the selected properties.
        internal static XmlElement project(XmlElement instance, IEnumerable<string> properties)
        {
            XmlElement copy = instance.OwnerDocument.CreateElement(instance.Name);
            foreach (string property in properties)
            {
                foreach (XmlAttribute attribute in instance.Attributes.OfType<XmlAttribute>().Where(a => String.Equals(a.Name, property, StringComparison.OrdinalIgnoreCase)))
                {
                    copy.SetAttribute(attribute.Name, attribute.Value);
                }
                foreach (XmlElement child in children(instance, property))
                {
                    copy.AppendChild(child.CloneNode(true));
                }
            }
            return copy;
        }
    }
}
