using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Management.Smo;

namespace MSSQLLoaderTests
{
    /// <summary>
    /// A temp folder (the child's TMPDIR, holding the setup stand-in unless told otherwise) and
    /// unique instance names, removed again on Dispose. The tests using it (one class, run in
    /// turn) share a SQL Server stand-in store of their own, deleted when empty.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Store = Path.Combine(Path.GetTempPath(), "mssqlloader-tests-" + Guid.NewGuid().ToString("N"));
        private static readonly string StubsBin = Path.GetFullPath(Path.Combine(Dir, "..", "..", "..", "..", "..", "stubs", "bin"));
        private readonly List<string> m_Names = new List<string>();
        public readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mssqlloader-" + Guid.NewGuid().ToString("N"))).FullName;
        public string Error;

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_ROOT", Store);
        }

        public Sandbox(bool pWithSetup = true)
        {
            if (pWithSetup)
                File.Copy(Path.Combine(Dir, "MSSQLInstaller.exe"), Path.Combine(Temp, "MSSQLInstaller.exe"));
        }

        /// <summary>
        /// A unique instance name, removed from the store on Dispose.
        /// </summary>
        public string Name(string pPrefix)
        {
            string name = pPrefix + Guid.NewGuid().ToString("N").Substring(0, 10);
            m_Names.Add(name);
            return name;
        }

        public string[] FirewallRules()
        {
            string log = Path.Combine(Temp, "netsh-rules.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        /// <summary>
        /// Runs the built MSSQLLoader.exe from its folder, with stubs/bin on PATH and a proxy that
        /// refuses every download, and returns its exit code; Error gets what it wrote to stderr.
        /// </summary>
        public int Loader(params string[] pArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Quote(Path.Combine(Dir, "MSSQLLoader.exe")) + " " + string.Join(" ", pArgs.Select(Quote)));
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:9";
            info.WorkingDirectory = Dir;
            info.EnvironmentVariables["TMPDIR"] = Temp;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["PATH"] = StubsBin + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("MSSQLLoader.exe did not end");
                }
                Error = error.Result;
                return process.ExitCode;
            }
        }

        // Mono splits a child's command line as a POSIX shell would inside double quotes.
        private static string Quote(string pArg)
        {
            return "\"" + pArg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public void Dispose()
        {
            foreach (string name in m_Names)
                InstanceStore.RemoveInstance(name);
            Directory.Delete(Temp, true);
            if (Directory.Exists(Store) && !Directory.EnumerateFileSystemEntries(Store).Any())
                Directory.Delete(Store);
        }
    }
}
