// Stand-in for the SQL Server Express setup program: reads the setup switches
// (/ACTION=Install|Uninstall, /INSTANCENAME="...", /SAPWD="...", the rest are accepted and ignored)
// and creates or removes that instance in the SQL Server stand-in's store (InstanceStore.cs).
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Smo;

namespace MSSQLInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The runtime has already undone the Windows command-line quoting of each value.
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                options[equals < 0 ? arg : arg.Substring(0, equals)] = equals < 0 ? "" : arg.Substring(equals + 1);
            }
            string action, instance, password;
            options.TryGetValue("/ACTION", out action);
            options.TryGetValue("/INSTANCENAME", out instance);
            options.TryGetValue("/SAPWD", out password);
            try
            {
                if (string.Equals(action, "Install", StringComparison.OrdinalIgnoreCase))
                    InstanceStore.CreateInstance(instance, password);
                else if (!string.Equals(action, "Uninstall", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("/ACTION must be Install or Uninstall.");
                else if (!InstanceStore.RemoveInstance(instance))
                    throw new ArgumentException("The instance " + instance + " does not exist.");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Setup failed: " + e.Message);
                return 1;
            }
            Console.WriteLine(action + " of instance " + instance + " done.");
            return 0;
        }
    }
}
