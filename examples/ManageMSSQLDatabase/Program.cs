// Example of ManageMSSQLDatabase on the SQL Server stand-in: creates an instance, then connects,
// establishes a database, creates a user, backs it up and restores it, printing each result.
using System;
using System.IO;
using System.Threading;
using ManageMSSQLDatabase;
using Microsoft.SqlServer.Management.Smo;

internal static class Program
{
    private static void Main()
    {
        const string instance = "EXAMPLE", saPassword = "Sa-Pwd1", database = "ExampleDb";
        // The named-instance address, MachineName\instance (e.g. HOST\EXAMPLE), used by every
        // connect call below.
        string server = Environment.MachineName + @"\" + instance;
        string backupFile = Path.Combine(Path.GetTempPath(), "ManageMSSQLDatabaseExample.bak");
        // Removes any instance left by an earlier run before creating it again with the sa
        // password, so each run starts from a known state.
        InstanceStore.RemoveInstance(instance);
        InstanceStore.CreateInstance(instance, saPassword);
        Console.WriteLine("Instance " + server + " created in " + InstanceStore.Root);

        ManageDatabase manageDatabase = new ManageDatabase();
        // Connects three ways in turn: first with a wrong sa password to print the failing result,
        // then with Windows authentication, then as sa with the right password.
        Console.WriteLine("ConnectWithMSSQLAuthentication, wrong password: " + manageDatabase.ConnectWithMSSQLAuthentication(server, "sa", "wrong"));
        Console.WriteLine("ConnectWithWindowsAuthentication: " + manageDatabase.ConnectWithWindowsAuthentication(server));
        Console.WriteLine("ConnectWithMSSQLAuthentication as sa: " + manageDatabase.ConnectWithMSSQLAuthentication(server, "sa", saPassword));
        Console.WriteLine("EstablishDatabase: " + manageDatabase.EstablishDatabase(database));
        Console.WriteLine("CreatingUser: " + manageDatabase.CreatingUser("exampleUser", "User-Pwd1"));

        // ProgressValue is polled from a second thread while Backup runs; each change is printed.
        bool done = false;
        // Busy-polls without sleeping and prints only changes; last starts at 0, so an initial 0
        // is never printed.
        Thread watcher = new Thread(() =>
        {
            // Volatile.Read makes the loop see the write made after Backup returns; with a plain
            // read the check could be hoisted and the loop could spin forever.
            for (int last = 0; !Volatile.Read(ref done);)
            {
                int value = manageDatabase.ProgressValue;
                if (value != last)
                    Console.WriteLine("  ProgressValue " + (last = value));
            }
        });
        watcher.Start();
        bool backedUp = manageDatabase.Backup(backupFile, database, false);
        // The watcher is stopped and joined before printing, so its last progress lines come
        // before the summary line.
        Volatile.Write(ref done, true);
        watcher.Join();
        Console.WriteLine("Backup to " + backupFile + ": " + backedUp + ", ProgressValue after it: " + manageDatabase.ProgressValue);
        // Restore reads the file that Backup has just written.
        Console.WriteLine("Restore: " + manageDatabase.Restore(backupFile, database));
        manageDatabase.DisconnectFromDatabaseInstance();
        Console.WriteLine("DisconnectFromDatabaseInstance: done");

        // Removes the backup file and the instance so the run leaves nothing behind.
        File.Delete(backupFile);
        InstanceStore.RemoveInstance(instance);
    }
}
