// Stand-in for SQL Server Management Objects (SMO, Microsoft.SqlServer.Management.Smo): the server,
// its databases, logins, users, credentials and backups that ManageMSSQLDatabase uses, read from and
// written to the instance store on disk (InstanceStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server() : this(Environment.MachineName) { }

        public Server(string name) : this(new ServerConnection { ServerInstance = name }) { }

        public Server(ServerConnection connection)
        {
            ConnectionContext = connection;
        }

        public ServerConnection ConnectionContext { get; private set; }

        public string Name
        {
            get { return ConnectionContext.ServerInstance; }
        }

        /// <summary>
        /// Each access builds a new collection that reads the instance store again, so every change
        /// shows at once, unlike SMO, which keeps its collections and needs Refresh to see changes
        /// made outside them.
        /// </summary>
        public DatabaseCollection Databases
        {
            get { return new DatabaseCollection(this); }
        }

        public SmoCollection<Login> Logins
        {
            get { return new SmoCollection<Login>(Load, "login", e => new Login(this, (string)e.Attribute("name")) { DefaultDatabase = (string)e.Attribute("defaultDatabase") }); }
        }

        public SmoCollection<Credential> Credentials
        {
            get { return new SmoCollection<Credential>(Load, "credential", e => new Credential(this, (string)e.Attribute("name")) { Identity = (string)e.Attribute("identity") }); }
        }

        /// <summary>
        /// Connects, so a missing instance or a failed login throws here.
        /// </summary>
        public bool Initialize()
        {
            ConnectionContext.Open();
            return true;
        }

        internal XElement Load()
        {
            return InstanceStore.Load(ConnectionContext.Open());
        }

        internal void Change(Action<XElement> change)
        {
            InstanceStore.Change(ConnectionContext.Open(), change);
        }
    }

    /// <summary>
    /// The named objects of one kind below a parent element; the indexer gives null for a missing name.
    /// </summary>
    public class SmoCollection<T> : IEnumerable<T>
    {
        private readonly Func<XElement> m_Parent;
        private readonly string m_Kind;
        private readonly Func<XElement, T> m_Make;

        internal SmoCollection(Func<XElement> parent, string kind, Func<XElement, T> make)
        {
            m_Parent = parent;
            m_Kind = kind;
            m_Make = make;
        }

        public T this[string name]
        {
            get
            {
                XElement element = InstanceStore.Find(m_Parent(), m_Kind, name);
                return element == null ? default(T) : m_Make(element);
            }
        }

        public bool Contains(string name)
        {
            return InstanceStore.Find(m_Parent(), m_Kind, name) != null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_Parent().Elements(m_Kind).Select(m_Make).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DatabaseCollection : SmoCollection<Database>
    {
        internal DatabaseCollection(Server server)
            : base(server.Load, "database", e => new Database(server, (string)e.Attribute("name"))) { }
    }

    public class Database
    {
        private readonly Server m_Server;

        public Database(Server server, string name)
        {
            m_Server = server;
            Name = name;
        }

        public string Name { get; private set; }

        public SmoCollection<User> Users
        {
            get { return new SmoCollection<User>(() => InstanceStore.Required(m_Server.Load(), "database", Name), "user", e => new User(this, (string)e.Attribute("name")) { Login = (string)e.Attribute("login") }); }
        }

        internal Server Parent
        {
            get { return m_Server; }
        }

        public void Create()
        {
            m_Server.Change(instance => InstanceStore.Add(instance, "database", Name));
        }
    }

    public enum LoginType
    {
        SqlLogin
    }

    public class Login
    {
        private readonly Server m_Server;

        public Login(Server server, string name)
        {
            m_Server = server;
            Name = name;
            DefaultDatabase = "master";
        }

        public string Name { get; private set; }

        public string DefaultDatabase { get; set; }

        public bool PasswordPolicyEnforced { get; set; }

        public LoginType LoginType { get; set; }

        /// <summary>
        /// Create writes only the password and the default database; PasswordPolicyEnforced and
        /// LoginType are stored but never read here, unlike SMO, where they set the kind of login
        /// and whether its password policy is checked.
        /// </summary>
        public void Create(string password)
        {
            m_Server.Change(instance => InstanceStore.Add(instance, "login", Name, new XAttribute("password", password),
                new XAttribute("defaultDatabase", DefaultDatabase)));
        }

        public void Drop()
        {
            m_Server.Change(instance => InstanceStore.Required(instance, "login", Name).Remove());
        }

        public void Alter()
        {
            m_Server.Change(instance => InstanceStore.Required(instance, "login", Name).SetAttributeValue("defaultDatabase", DefaultDatabase));
        }

        public void AddCredential(string credentialName)
        {
            m_Server.Change(instance =>
            {
                InstanceStore.Required(instance, "credential", credentialName);
                InstanceStore.Required(instance, "login", Name).Add(new XElement("credential", new XAttribute("name", credentialName)));
            });
        }

        public void DropCredential(string credentialName)
        {
            m_Server.Change(instance => InstanceStore.Required(InstanceStore.Required(instance, "login", Name), "credential", credentialName).Remove());
        }

        public string[] EnumCredentials()
        {
            return InstanceStore.Required(m_Server.Load(), "login", Name).Elements("credential").Select(e => (string)e.Attribute("name")).ToArray();
        }
    }

    public class User
    {
        private readonly Database m_Database;

        public User(Database database, string name)
        {
            m_Database = database;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The login the user maps to; unset, the login of the user's name.
        /// </summary>
        public string Login { get; set; }

        public void Create()
        {
            // A missing login throws before the instance is saved, so no user is left without one.
            m_Database.Parent.Change(instance =>
            {
                InstanceStore.Add(InstanceStore.Required(instance, "database", m_Database.Name), "user", Name, new XAttribute("login", Login ?? Name));
                InstanceStore.Required(instance, "login", Login ?? Name);
            });
        }

        public void Drop()
        {
            m_Database.Parent.Change(instance => UserIn(instance).Remove());
        }

        public void AddToRole(string role)
        {
            m_Database.Parent.Change(instance =>
            {
                XElement user = UserIn(instance);
                if (InstanceStore.Find(user, "role", role) == null)
                    user.Add(new XElement("role", new XAttribute("name", role)));
            });
        }

        private XElement UserIn(XElement instance)
        {
            return InstanceStore.Required(InstanceStore.Required(instance, "database", m_Database.Name), "user", Name);
        }
    }

    public class Credential
    {
        private readonly Server m_Server;

        public Credential(Server server, string name)
        {
            m_Server = server;
            Name = name;
        }

        public string Name { get; private set; }

        public string Identity { get; set; }

        public void Create()
        {
            m_Server.Change(instance => InstanceStore.Add(instance, "credential", Name, new XAttribute("identity", Identity ?? "")));
        }

        public void Drop()
        {
            m_Server.Change(instance => InstanceStore.Required(instance, "credential", Name).Remove());
        }
    }

    /// <summary>
    /// Which login maps to which user of which database.
    /// </summary>
    public class DatabaseMapping
    {
        public DatabaseMapping(string loginName, string dbName, string userName)
        {
            LoginName = loginName;
            DBName = dbName;
            UserName = userName;
        }

        public string LoginName { get; private set; }

        public string DBName { get; private set; }

        public string UserName { get; private set; }
    }

    public enum BackupActionType
    {
        Database
    }

    public enum DeviceType
    {
        File
    }

    public class BackupDeviceList : List<string>
    {
        /// <summary>
        /// The device type is ignored and the name is kept as a file path, while SMO's list holds
        /// each device as an item with its type.
        /// </summary>
        public void AddDevice(string name, DeviceType deviceType)
        {
            Add(name);
        }
    }

    public class PercentCompleteEventArgs : EventArgs
    {
        internal PercentCompleteEventArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; private set; }
    }

    public delegate void PercentCompleteEventHandler(object sender, PercentCompleteEventArgs e);

    public class Backup
    {
        public Backup()
        {
            Devices = new BackupDeviceList();
            PercentCompleteNotification = 10;
        }

        public BackupActionType Action { get; set; }

        public string Database { get; set; }

        public BackupDeviceList Devices { get; private set; }

        /// <summary>
        /// A differential backup here holds the whole database as well.
        /// </summary>
        public bool Incremental { get; set; }

        /// <summary>
        /// True overwrites the backup sets in the device's file; false appends one.
        /// </summary>
        public bool Initialize { get; set; }

        public int PercentCompleteNotification { get; set; }

        public event PercentCompleteEventHandler PercentComplete;

        /// <summary>
        /// Writes the database as a backup set into the (first) device's file, reporting each
        /// PercentCompleteNotification percent of it written.
        /// </summary>
        public void SqlBackup(Server server)
        {
            XElement database = InstanceStore.Required(server.Load(), "database", Database);
            if ((string)database.Attribute("offline") == "true")
                throw new InvalidOperationException("The database '" + Database + "' is offline.");
            string file = Devices[0];
            XElement media = !Initialize && File.Exists(file) && new FileInfo(file).Length > 0 ? XElement.Parse(File.ReadAllText(file)) : new XElement("backup");
            media.Add(database);
            byte[] bytes = Encoding.UTF8.GetBytes(media.ToString());
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                for (int written = 0, percent = 0; percent < 100;)
                {
                    percent = Math.Min(100, percent + Math.Max(1, PercentCompleteNotification));
                    int upTo = (int)((long)bytes.Length * percent / 100);
                    stream.Write(bytes, written, upTo - written);
                    stream.Flush(true);
                    written = upTo;
                    if (PercentComplete != null)
                        PercentComplete(this, new PercentCompleteEventArgs(percent));
                }
            }
        }
    }

    public static class SmoApplication
    {
        /// <summary>
        /// Every instance in the store; all of them are local, so localOnly changes nothing.
        /// </summary>
        public static DataTable EnumAvailableSqlServers(bool localOnly)
        {
            // Only a Name column is filled here, unlike SMO, whose table also has Server,
            // Instance, IsClustered, Version and IsLocal columns.
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            foreach (string name in InstanceStore.Names())
                table.Rows.Add(name == "MSSQLSERVER" ? Environment.MachineName : Environment.MachineName + @"\" + name);
            return table;
        }
    }
}
