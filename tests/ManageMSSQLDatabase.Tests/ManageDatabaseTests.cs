/*
 * Tests ManageDatabase against a SQL Server instance that the constructor creates anew for each
 * test, with an sa password and a machine\instance server name; Dispose deletes the whole store
 * root afterwards. Each test connects with SQL or Windows authentication and creates or reuses a
 * database through ConnectedWithDatabase. It then checks server state through a separate SMO
 * connection opened by DatabaseOnServer, not only through the method's own return values. The
 * backup test also reads ProgressValue from a second thread while the backup runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ManageMSSQLDatabase;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Xunit;

namespace ManageMSSQLDatabase.Tests
{
    // The tests of this class run one after another; each gets its own instance in a store root of
    // its own, removed afterwards.
    public class ManageDatabaseTests : IDisposable
    {
        private const string SaPassword = "Sa-Pwd1";
        /// <summary>
        /// A T followed by the first 12 hex digits of a new GUID, such as T3f2a9c1b4d7e, so every
        /// test gets an instance name of its own.
        /// </summary>
        private readonly string m_Instance = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly string m_Server;
        private readonly string m_BackupFile;

        public ManageDatabaseTests()
        {
            // Set before CreateInstance is called, so the variable already holds a temp folder
            // named after this test's instance.
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_ROOT", Path.Combine(Path.GetTempPath(), "ManageMSSQLDatabase.Tests-" + m_Instance));
            InstanceStore.CreateInstance(m_Instance, SaPassword);
            m_Server = Environment.MachineName + @"\" + m_Instance;
            // The file name has an apostrophe and a space, so Backup and Restore both receive a
            // path that contains them.
            m_BackupFile = Path.Combine(InstanceStore.Root, "it's " + m_Instance + ".bak");
        }

        public void Dispose()
        {
            // The recursive delete removes the backup file with everything else under the root;
            // Directory.Delete throws if the root no longer exists.
            Directory.Delete(InstanceStore.Root, true);
        }

        /// <summary>
        /// Asserts both the sa login and EstablishDatabase, so a failed setup stops the test here
        /// and not at a later, less clear assertion.
        /// </summary>
        private ManageDatabase ConnectedWithDatabase(string database)
        {
            ManageDatabase manageDatabase = new ManageDatabase();
            Assert.True(manageDatabase.ConnectWithMSSQLAuthentication(m_Server, "sa", SaPassword));
            Assert.True(manageDatabase.EstablishDatabase(database));
            return manageDatabase;
        }

        private Database DatabaseOnServer(string database)
        {
            // The SMO Databases indexer gives null for a name that is absent, which the Null and
            // NotNull checks rely on.
            return new Server(new ServerConnection(m_Server, "sa", SaPassword)).Databases[database];
        }

        [Fact]
        public void ConnectWithMSSQLAuthentication_SaLogin_True()
        {
            Assert.True(new ManageDatabase().ConnectWithMSSQLAuthentication(m_Server, "sa", SaPassword));
        }

        [Theory]
        [InlineData("", "sa", SaPassword)]
        [InlineData(null, "sa", "wrong")]
        [InlineData(@"\MISSING", "sa", SaPassword)]
        public void ConnectWithMSSQLAuthentication_EmptyArgumentWrongPasswordOrMissingInstance_False(string server, string login, string password)
        {
            // Turns each row into a case: null keeps the real server but pairs it with a wrong
            // password, \MISSING gets the machine name in front and so names an instance that does
            // not exist, and the empty string is passed on unchanged.
            server = server == null ? m_Server : server.Length > 0 ? Environment.MachineName + server : server;
            Assert.False(new ManageDatabase().ConnectWithMSSQLAuthentication(server, login, password));
        }

        [Fact]
        public void ConnectWithWindowsAuthentication_ExistingInstanceTrue_MissingFalse()
        {
            Assert.True(new ManageDatabase().ConnectWithWindowsAuthentication(m_Server));
            // Adding X to the name points at an instance that was never created.
            Assert.False(new ManageDatabase().ConnectWithWindowsAuthentication(m_Server + "X"));
        }

        [Fact]
        public void EstablishDatabase_CreatesDatabase()
        {
            ConnectedWithDatabase("Db1");
            Assert.NotNull(DatabaseOnServer("Db1"));
        }

        [Fact]
        public void EstablishDatabase_ExistingDatabase_ReusedWithItsUsers()
        {
            Assert.True(ConnectedWithDatabase("Db1").CreatingUser("user1", "Pwd-1"));
            // The second call on the same name must reuse the database; the user made before that
            // call is still there afterwards, which shows it was not recreated.
            ConnectedWithDatabase("Db1");
            Assert.NotNull(DatabaseOnServer("Db1").Users["user1"]);
        }

        [Fact]
        public void CreatingUser_NewLoginConnectsAndIsUserOfDatabase()
        {
            Assert.True(ConnectedWithDatabase("Db1").CreatingUser("user1", "Pwd-1"));
            Assert.True(new ManageDatabase().ConnectWithMSSQLAuthentication(m_Server, "user1", "Pwd-1"));
            Assert.Equal("user1", DatabaseOnServer("Db1").Users["user1"].Login);
        }

        [Fact]
        public void CreatingUser_Twice_NewPasswordReplacesOld()
        {
            ManageDatabase manageDatabase = ConnectedWithDatabase("Db1");
            Assert.True(manageDatabase.CreatingUser("user1", "Pwd-1"));
            Assert.True(manageDatabase.CreatingUser("user1", "Pwd-2"));
            // The old password must fail after the second call, which shows the existing login was
            // updated and not left as it was.
            Assert.False(new ManageDatabase().ConnectWithMSSQLAuthentication(m_Server, "user1", "Pwd-1"));
            Assert.True(new ManageDatabase().ConnectWithMSSQLAuthentication(m_Server, "user1", "Pwd-2"));
        }

        [Fact]
        public void Backup_ProgressValueRisesInStepsOfTenThenZero()
        {
            ManageDatabase manageDatabase = ConnectedWithDatabase("Db1");
            List<int> seen = new List<int>();
            bool done = false;
            // Polls ProgressValue in a tight loop while Backup runs on the test thread and records
            // each nonzero value that differs from the last one kept; zero is skipped because the
            // value is zero before the backup and again after it.
            Thread watcher = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    int value = manageDatabase.ProgressValue;
                    if (value != 0 && (seen.Count == 0 || seen[seen.Count - 1] != value))
                        seen.Add(value);
                }
            });
            watcher.Start();
            Assert.True(manageDatabase.Backup(m_BackupFile, "Db1", false));
            // Volatile.Write pairs with the watcher's Volatile.Read so the loop sees the flag and
            // stops; Join then ensures the watcher is done with the list before it is read.
            Volatile.Write(ref done, true);
            watcher.Join();
            Assert.NotEmpty(seen);
            Assert.All(seen, value => Assert.True(value % 10 == 0 && value <= 100));
            // A SortedSet drops duplicates and sorts in ascending order, so the two match only if
            // the values kept rising: 10,20,30 passes, 10,30,20 fails.
            Assert.Equal(seen, new SortedSet<int>(seen));
            Assert.Equal(0, manageDatabase.ProgressValue);
            Assert.True(new FileInfo(m_BackupFile).Length > 0);
        }

        [Fact]
        public void Backup_MissingDatabase_ThrowsAndProgressValueZero()
        {
            ManageDatabase manageDatabase = ConnectedWithDatabase("Db1");
            Assert.ThrowsAny<Exception>(() => manageDatabase.Backup(m_BackupFile, "Missing", false));
            Assert.Equal(0, manageDatabase.ProgressValue);
        }

        [Fact]
        public void Restore_ReturnsDatabaseToBackedUpState()
        {
            // The database name contains a closing bracket, so Backup, CreatingUser and Restore
            // all work with a name that needs quoting.
            ManageDatabase manageDatabase = ConnectedWithDatabase("Db]1");
            Assert.True(manageDatabase.Backup(m_BackupFile, "Db]1", false));
            Assert.True(manageDatabase.CreatingUser("user1", "Pwd-1"));
            // Here the second argument is server\database; below it is a bare database name, and
            // both forms must succeed.
            Assert.True(manageDatabase.Restore(m_BackupFile, m_Server + @"\Db]1"));
            Assert.Null(DatabaseOnServer("Db]1").Users["user1"]);
            // Under a name that does not exist yet, the backup becomes a new database.
            Assert.True(manageDatabase.Restore(m_BackupFile, "Db2"));
            Assert.NotNull(DatabaseOnServer("Db2"));
        }

        [Fact]
        public void DisconnectFromDatabaseInstance_LeavesNoConnection()
        {
            ManageDatabase manageDatabase = ConnectedWithDatabase("Db1");
            manageDatabase.DisconnectFromDatabaseInstance();
            // EstablishDatabase returns false after the disconnect, which shows no connection is
            // left to use.
            Assert.False(manageDatabase.EstablishDatabase("Db2"));
        }
    }
}
