// Stand-in for SMO's connection to a SQL Server instance (Microsoft.SqlServer.Management.Common): it
// opens against the instance store on disk (InstanceStore.cs) and runs the statements that
// ManageMSSQLDatabase.Restore sends.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SqlServer.Management.Smo;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        private const string cName = @"\[((?:[^\]]|\]\])+)\]";
        private readonly string m_Login;
        private readonly string m_Password;
        private string m_Instance;

        /// <summary>
        /// Windows authentication.
        /// </summary>
        public ServerConnection() { }

        /// <summary>
        /// SQL Server authentication.
        /// </summary>
        public ServerConnection(string serverInstance, string userName, string password)
        {
            ServerInstance = serverInstance;
            m_Login = userName;
            m_Password = password;
        }

        /// <summary>
        /// "MACHINE\INSTANCE" with this machine's name, or "MACHINE" for the default instance.
        /// </summary>
        public string ServerInstance { get; set; }

        public bool IsOpen { get; private set; }

        public void Connect()
        {
            string server = ServerInstance ?? "";
            int slash = server.IndexOf('\\');
            string instance = slash < 0 ? "MSSQLSERVER" : server.Substring(slash + 1);
            if (!string.Equals(slash < 0 ? server : server.Substring(0, slash), Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || !InstanceStore.InstanceExists(instance))
                throw new InvalidOperationException("A connection to the server " + server + " could not be made: the instance was not found.");
            if (m_Login != null)
            {
                XElement login = InstanceStore.Find(InstanceStore.Load(instance), "login", m_Login);
                if (login == null || (string)login.Attribute("password") != m_Password)
                    throw new InvalidOperationException("Login failed for user '" + m_Login + "'.");
            }
            m_Instance = instance;
            IsOpen = true;
        }

        /// <summary>
        /// Commands here run to their end before returning, so none is left to cancel.
        /// </summary>
        public void Cancel() { }

        public void Disconnect()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Runs ALTER DATABASE [x] SET OFFLINE|ONLINE [WITH ROLLBACK IMMEDIATE] and
        /// RESTORE DATABASE [x] FROM DISK = N'...' [WITH FILE = n, ...]; throws on anything else.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            string instance = Open();
            Match match = Regex.Match(sqlCommand, @"^\s*ALTER\s+DATABASE\s+" + cName + @"\s+SET\s+(ONLINE|OFFLINE)(\s+WITH\s+ROLLBACK\s+IMMEDIATE)?\s*$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                bool offline = match.Groups[2].Value.ToUpperInvariant() == "OFFLINE";
                InstanceStore.Change(instance, x => InstanceStore.Required(x, "database", NameOf(match)).SetAttributeValue("offline", offline ? "true" : null));
                return -1;
            }
            match = Regex.Match(sqlCommand, @"^\s*RESTORE\s+DATABASE\s+" + cName + @"\s+FROM\s+DISK\s*=\s*N'((?:[^']|'')*)'(\s+WITH\s+FILE\s*=\s*(\d+)(\s*,\s*(NOUNLOAD|STATS\s*=\s*\d+))*)?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new InvalidOperationException("Statement not supported: " + sqlCommand);
            // The backup set numbered FILE (1 first) replaces the database, which comes back online.
            int set = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 1;
            XElement database = XElement.Parse(File.ReadAllText(match.Groups[2].Value.Replace("''", "'"))).Elements("database").ElementAt(set - 1);
            database.SetAttributeValue("name", NameOf(match));
            InstanceStore.Change(instance, x =>
            {
                XElement old = InstanceStore.Find(x, "database", NameOf(match));
                if (old != null)
                    old.Remove();
                x.Add(database);
            });
            return -1;
        }

        /// <summary>
        /// Connects when not yet open, as SMO does before a command; gives the instance's name.
        /// </summary>
        internal string Open()
        {
            if (!IsOpen)
                Connect();
            return m_Instance;
        }

        private static string NameOf(Match match)
        {
            return match.Groups[1].Value.Replace("]]", "]");
        }
    }
}
