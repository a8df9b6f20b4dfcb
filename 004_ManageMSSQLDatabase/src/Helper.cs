using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;

namespace ManageMSSQLDatabase
{
    /// <summary>
    /// A suite of static helper functions.
    /// </summary>
    class Helper
    {
        /// <summary>
        /// Return a list of SQL instances.
        /// </summary>
        public static List<string> GetLocalMSSQLServer()
        {
            List<string> out_localMSSQLServer = new List<string>();

            RegistryKey rkey;
            string[] instances;

            // Throws if SQL Server is not installed on this machine, because the key or value is
            // then null.
            rkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
            instances = (string[])rkey.GetValue("InstalledInstances");
            rkey.Close();
            if (instances.Length > 0)
            {
                foreach (String element in instances)
                {
                    // The default instance is addressed by machine name alone; named instances use
                    // MACHINE\NAME.
                    if (element == "MSSQLSERVER")
                    {
                        out_localMSSQLServer.Add(System.Environment.MachineName);
                    }

                    else
                    {
                        out_localMSSQLServer.Add(System.Environment.MachineName + @"\" + element);

                    }
                }
            }
            return out_localMSSQLServer;

        }
        /// <summary>
        /// Return a list of available SQL instances on the current network.
        /// </summary>
        public static List<string> GetNetworkMSSQLServer()
        {
            List<string> out_networkMSSQLServer = new List<string>();

            // False asks for network servers as well as local ones; the result depends on the
            // browser broadcast and may be partial.
            DataTable dataTable = SmoApplication.EnumAvailableSqlServers(false);
            if (dataTable.Rows.Count > 0)
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    // Each entry is the server name as SMO gives it, MACHINE or MACHINE\NAME.
                    out_networkMSSQLServer.Add(dr["Name"].ToString());
                }
            }

            return out_networkMSSQLServer;
        }
        /// <summary>
        /// Return a list of databases on current SQL instance.
        /// </summary>
        /// <param name="srv">SQL instance on which we want to get its databases.</param>
        public static List<string> GetDatabases(Microsoft.SqlServer.Management.Smo.Server srv)
        {
            try
            {
                List<string> outListDatabases = new List<string>();
                // Enumerating Databases queries the server, so connection failures surface here
                // and are rethrown unchanged.
                foreach (Database db in srv.Databases)
                {
                    outListDatabases.Add(db.Name);
                }
                return outListDatabases;
            }

            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// Connect to the specefied sql instance.
        /// </summary>
        public static Microsoft.SqlServer.Management.Smo.Server ConnectingToSSQLServer(string serverName)
        {
            // Without a name SMO targets the default local instance.
            return (serverName == null) ? new Microsoft.SqlServer.Management.Smo.Server() : new Microsoft.SqlServer.Management.Smo.Server(serverName);

        }
        public static Microsoft.SqlServer.Management.Smo.Database CheckingIfDatabaseExists(Microsoft.SqlServer.Management.Smo.Server server, string databaseName)
        {
            // A null server yields null, which EstablishDatabase treats as missing and then fails
            // on creation.
            if (server == null) 
            { 
                return null;
            }
            if (server.Databases.Contains(databaseName))
            {

                return server.Databases[databaseName];
            }

            return null;
        }
    }
}
