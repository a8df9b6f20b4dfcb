// Stand-in for the storage of SQL Server instances on this machine: one folder per instance under
// Root, holding instance.xml with the instance's logins (with passwords), credentials and databases
// (with users and roles). Every process sees the same instances. The setup stand-in
// (MSSQLInstaller.exe) compiles this file in, so it depends on no other stand-in type.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SqlServer.Management.Smo
{
    public static class InstanceStore
    {
        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_ROOT");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "sqlserver-standin") : root;
            }
        }

        /// <summary>
        /// The one step a SQL Server install does: a new instance with the sa login.
        /// </summary>
        public static void CreateInstance(string instanceName, string saPassword)
        {
            if (string.IsNullOrEmpty(instanceName) || string.IsNullOrEmpty(saPassword))
                throw new ArgumentException("An instance needs a name and an sa password.");
            if (InstanceExists(instanceName))
                throw new InvalidOperationException("The instance " + instanceName + " already exists.");
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(instanceName)));
            Save(instanceName, new XElement("instance", new XElement("login", new XAttribute("name", "sa"),
                new XAttribute("password", saPassword), new XAttribute("defaultDatabase", "master"))));
        }

        public static bool RemoveInstance(string instanceName)
        {
            if (!InstanceExists(instanceName))
                return false;
            Directory.Delete(Path.GetDirectoryName(FileOf(instanceName)), true);
            return true;
        }

        public static bool InstanceExists(string instanceName)
        {
            return !string.IsNullOrEmpty(instanceName) && File.Exists(FileOf(instanceName));
        }

        /// <summary>
        /// The names of all instances, as their folders store them (upper case).
        /// </summary>
        internal static string[] Names()
        {
            if (!Directory.Exists(Root))
                return new string[0];
            return Directory.GetDirectories(Root).Where(d => File.Exists(Path.Combine(d, "instance.xml")))
                .Select(d => Uri.UnescapeDataString(Path.GetFileName(d))).ToArray();
        }

        internal static XElement Load(string instanceName)
        {
            if (!InstanceExists(instanceName))
                throw new InvalidOperationException("The instance " + instanceName + " does not exist.");
            return XElement.Parse(File.ReadAllText(FileOf(instanceName)));
        }

        internal static void Save(string instanceName, XElement instance)
        {
            instance.Save(FileOf(instanceName));
        }

        /// <summary>
        /// Loads the instance, lets change alter it and stores it again.
        /// </summary>
        internal static void Change(string instanceName, Action<XElement> change)
        {
            XElement instance = Load(instanceName);
            change(instance);
            Save(instanceName, instance);
        }

        /// <summary>
        /// The child of the given kind ("login", "credential", "database", "user", "role") with that
        /// name, compared without regard to case as SQL Server's default collation does; else null.
        /// </summary>
        internal static XElement Find(XElement parent, string kind, string name)
        {
            return parent.Elements(kind).FirstOrDefault(e => string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a child of the given kind with that name and the attributes; throws if one exists.
        /// </summary>
        internal static void Add(XElement parent, string kind, string name, params XAttribute[] attributes)
        {
            if (Find(parent, kind, name) != null)
                throw new InvalidOperationException("The " + kind + " '" + name + "' already exists.");
            parent.Add(new XElement(kind, new XAttribute("name", name), attributes));
        }

        internal static XElement Required(XElement parent, string kind, string name)
        {
            XElement element = Find(parent, kind, name);
            if (element == null)
                throw new InvalidOperationException("The " + kind + " '" + name + "' does not exist.");
            return element;
        }

        // Instance names are case-insensitive; escaping keeps any name a single folder.
        private static string FileOf(string instanceName)
        {
            return Path.Combine(Root, Uri.EscapeDataString(instanceName.ToUpperInvariant()).Replace(".", "%2E"), "instance.xml");
        }
    }
}
