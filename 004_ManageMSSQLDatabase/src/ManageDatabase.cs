/*
 * Implements the COM-exposed database manager over SMO, keeping one ServerConnection and one
 * Server object in fields that every later operation relies on. A caller connects first with
 * either authentication method, which replaces any earlier connection, then calls
 * EstablishDatabase to open or create the database that CreatingUser needs. Backup works through
 * the Server object, while Restore sends T-SQL over the connection field, and both reset
 * ProgressValue to zero when done. HandleSaUser uses none of these fields and runs sqlcmd as a
 * separate process.
 */
namespace ManageMSSQLDatabase
{
    using Microsoft.SqlServer.Management.Common;
    using Microsoft.SqlServer.Management.Smo;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// ClassInterfaceType.None exposes the class to COM only through IManageDatabase, so
    /// HandleSaUser, which that interface does not declare, is not reachable over COM.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("94DA3A22-E710-4374-B8A7-28E841ED18FB")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IManageDatabase))]
    public class ManageDatabase : IManageDatabase
    {
        /// <summary>
        /// Set by both connect methods and replaced by CreatingUser with a connection under the new
        /// login; Restore runs its statements on whatever this holds.
        /// </summary>
        private ServerConnection conn;
        private int m_progressValue;
        private Microsoft.SqlServer.Management.Smo.Server srv;
        /// <summary>
        /// Only EstablishDatabase assigns this; before that, CreatingUser hits the null reference
        /// and returns false.
        /// </summary>
        private Database db;

        public bool Backup(string fileNameWithPath, string instanceDatabaseName, bool Incremental)
        {
            bool isBackedUp;
            Microsoft.SqlServer.Management.Smo.Backup backup = new Microsoft.SqlServer.Management.Smo.Backup();
            try
            {
                if (!File.Exists(fileNameWithPath))
                {
                    // The using block closes the new stream at once, leaving only an empty file
                    // for the backup device.
                    using (FileStream stream = File.Create(fileNameWithPath))
                    {
                    }
                }
                backup.Action = BackupActionType.Database;
                backup.Database = instanceDatabaseName;
                backup.Devices.AddDevice(fileNameWithPath, DeviceType.File);
                backup.Incremental = Incremental;
                // Initialize set to true makes the backup overwrite existing backup sets on the
                // file rather than append to them.
                backup.Initialize = true;
                // Progress starts at 10, and the handler then gets an event every 10 percent and
                // copies e.Percent, so a polling client sees 10, 20, up to 100.
                this.ProgressValue = 10;
                backup.PercentCompleteNotification = 10;
                backup.PercentComplete += new PercentCompleteEventHandler(this.ProgressEventHandler);
                // SqlBackup runs on srv, so a connect method must have run first; any error is
                // rethrown, so the method returns true or throws, never false.
                backup.SqlBackup(this.srv);
                isBackedUp = true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this.ProgressValue = 0;
            }
            return isBackedUp;
        }

        public bool ConnectWithMSSQLAuthentication(string sqlInstance, string login, string password)
        {
            bool isConnected;
            bool argumentsGiven = true;
            // If any of the three values is null or empty, the method returns false and leaves any
            // existing connection untouched.
            if ((string.IsNullOrEmpty(sqlInstance) || string.IsNullOrEmpty(login)) || string.IsNullOrEmpty(password))
            {
                argumentsGiven = false;
            }
            try
            {
                if (argumentsGiven)
                {
                    // A connection made before is closed rather than left open.
                    if (this.srv != null)
                    {
                        this.DisconnectFromDatabaseInstance();
                    }
                    this.conn = new ServerConnection(sqlInstance, login, password);
                    this.srv = new Microsoft.SqlServer.Management.Smo.Server(this.conn);
                    // Any exception here, in Connect or in reading IsOpen yields false, with conn
                    // and srv already pointing at the new objects.
                    this.srv.Initialize();
                    this.conn.Connect();
                    isConnected = this.conn.IsOpen;
                    this.conn.Cancel();
                }
                else
                {
                    isConnected = false;
                }
            }
            catch
            {
                isConnected = false;
            }
            return isConnected;
        }

        public bool ConnectWithWindowsAuthentication(string sqlInstance)
        {
            bool isConnected;
            try
            {
                if (this.srv != null)
                {
                    this.DisconnectFromDatabaseInstance();
                }
                // A ServerConnection built without a login uses Windows integrated security; no
                // argument check precedes it.
                this.conn = new ServerConnection();
                this.conn.ServerInstance = sqlInstance;
                this.srv = new Microsoft.SqlServer.Management.Smo.Server(this.conn);
                this.srv.Initialize();
                this.conn.Connect();
                isConnected = this.conn.IsOpen;
                this.conn.Cancel();
            }
            catch (Exception)
            {
                isConnected = false;
            }
            return isConnected;
        }

        public bool CreatingUser(string userName, string password)
        {
            bool isUserCreated;
            try
            {
                // An existing login of that name is removed after its credentials are dropped, so
                // on success the login is recreated with the given password.
                Login login = this.srv.Logins[userName];
                if (login != null)
                {
                    foreach (string credentialName in login.EnumCredentials())
                    {
                        login.DropCredential(credentialName);
                    }
                    login.Drop();
                }
                login = new Login(this.srv, userName) {
                    DefaultDatabase = this.db.Name
                };
                // With the password policy off, Create accepts a password the Windows policy would
                // reject.
                login.PasswordPolicyEnforced = false;
                login.LoginType = LoginType.SqlLogin;
                login.Create(password);
                new DatabaseMapping(login.Name, this.db.Name, login.Name);
                // An existing database user of that name is dropped and recreated, bound to the
                // new login and placed in db_owner.
                User user = this.db.Users[userName];
                if (user != null)
                {
                    user.Drop();
                }
                user = new User(this.db, login.Name) {
                    Login = userName
                };
                user.Create();
                user.AddToRole("db_owner");
                // The server-wide credential windowsCredential is replaced the same way, with the
                // current user's domain name as identity, and attached to the login.
                Credential credential = this.srv.Credentials["windowsCredential"];
                if (credential != null)
                {
                    credential.Drop();
                }
                credential = new Credential(this.srv, "windowsCredential");
                credential.Identity = Environment.UserDomainName;
                credential.Create();
                login.AddCredential("windowsCredential");
                login.Alter();
                // The server name is read before conn is swapped for a connection under the new
                // login; the result is whether that login can connect, and later Restore calls run
                // under it while srv keeps its first connection.
                string name = this.srv.Name;
                this.conn.Cancel();
                this.conn = new ServerConnection(name, userName, password);
                this.conn.Connect();
                isUserCreated = this.conn.IsOpen;
                this.conn.Cancel();
            }
            catch (Exception)
            {
                isUserCreated = false;
            }
            return isUserCreated;
        }

        public void DisconnectFromDatabaseInstance()
        {
            // Both fields must be set, or this throws NullReferenceException; afterwards every
            // method that uses them fails until a new connect.
            this.conn.Disconnect();
            this.srv.ConnectionContext.Disconnect();
            this.srv = null;
            this.conn = null;
        }

        public bool EstablishDatabase(string databaseName)
        {
            bool isEstablished;
            try
            {
                // Opens the named database if the server has it, else creates it; any exception
                // yields false.
                this.db = Helper.CheckingIfDatabaseExists(this.srv, databaseName);
                if (this.db == null)
                {
                    this.db = new Database(this.srv, databaseName);
                    this.db.Create();
                }
                isEstablished = true;
            }
            catch
            {
                isEstablished = false;
            }
            return isEstablished;
        }

        public void HandleSaUser(string sqlInstance, bool enable)
        {
            // Quotes are stripped from the instance name before it is wrapped in quotes, and -E
            // logs sqlcmd in with the current Windows account.
            string arguments = "-S \"" + (sqlInstance ?? string.Empty).Replace("\"", string.Empty) + "\" -E";
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Microsoft SQL Server\110\Tools\Binn\SQLCMD.exe";
            process.StartInfo.Arguments = arguments;
            process.Start();
            if (enable)
            {
                process.StandardInput.WriteLine("ALTER LOGIN sa ENABLE;");
            }
            else
            {
                process.StandardInput.WriteLine("ALTER LOGIN sa DISABLE;");
            }
            process.StandardInput.WriteLine("GO");
            process.StandardInput.Flush();
            // Closing the input ends sqlcmd once it has run the batch.
            process.StandardInput.Close();
            // Waits at most 3000 milliseconds; neither exit code nor output is read.
            process.WaitForExit(3000);
            process.Close();
        }

        private List<string> GetInstanceDatabases()
        {
            return Helper.GetDatabases(this.srv);
        }

        private void ProgressEventHandler(object sender, PercentCompleteEventArgs e)
        {
            this.ProgressValue = e.Percent;
        }

        public bool Restore(string fileNameWithPath, string instanceDatabaseName)
        {
            bool isRestored;
            // Keeps the text after the last backslash: for "PC\SQLEXPRESS\Shop" the index is 13
            // and Substring(14, 4) gives "Shop"; with no backslash the index is -1 and the whole
            // string is kept.
            int startIndex = instanceDatabaseName.LastIndexOf('\\');
            string databaseName = instanceDatabaseName.Substring(startIndex + 1, instanceDatabaseName.Length - startIndex - 1);
            // Only an existing database is taken offline first and brought back online after a
            // failure; under a new name the backup is restored straight away.
            bool exists = Helper.CheckingIfDatabaseExists(this.srv, databaseName) != null;
            // Escaping follows the existence check, which needs the raw name: ] is doubled inside
            // the bracketed identifier, and a quote in the path is doubled inside the N'...'
            // literal.
            databaseName = databaseName.Replace("]", "]]");
            string path = (fileNameWithPath ?? string.Empty).Replace("'", "''");
            try
            {
                if (exists)
                {
                    // ROLLBACK IMMEDIATE rolls back other sessions' open transactions so the
                    // database goes offline without waiting.
                    this.conn.ExecuteNonQuery("ALTER DATABASE [" + databaseName + "] SET OFFLINE WITH ROLLBACK IMMEDIATE");
                }
                this.conn.ExecuteNonQuery("RESTORE DATABASE [" + databaseName + "] FROM  DISK = N'" + path + "' WITH  FILE = 1,  NOUNLOAD,  STATS = 10");
                this.conn.ExecuteNonQuery("ALTER DATABASE [" + databaseName + "] SET ONLINE");
                isRestored = true;
            }
            catch (Exception exception)
            {
                // An existing database is brought back online even when the restore fails; an
                // error here is not caught and escapes the method.
                if (exists)
                {
                    this.conn.ExecuteNonQuery("ALTER DATABASE [" + databaseName + "] SET ONLINE");
                }
                // The full exception text appears in a modal box that blocks until dismissed; the
                // method then returns false.
                MessageBox.Show(exception.ToString());
                isRestored = false;
            }
            finally
            {
                this.ProgressValue = 0;
            }
            return isRestored;
        }

        /// <summary>
        /// Written by Backup and the percent handler, reset to 0 by Backup and Restore, and
        /// readable or settable by COM clients.
        /// </summary>
        public int ProgressValue
        {
            get
            {
                return this.m_progressValue;
            }
            set
            {
                this.m_progressValue = value;
            }
        }
    }
}
