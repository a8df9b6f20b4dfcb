/*
 * Runs the SQL Server setup program from the target directory in uninstall mode on a worker
 * thread, then checks the instance with ControlMSSQL, writes the outcome into the parent loader's
 * State and reports stages through FileDownloader.OnProgressChanged. Start creates the thread;
 * Stop kills the setup process once it has been launched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Jam.Utils;

namespace MSSQLLoader
{
    public class Uninstalling
    {
        /// <summary>
        /// Using the FileName constant here is fine because constants are compile-time values; the
        /// path is resolved once, when the object is created.
        /// </summary>
        private string TargetFile = Path.Combine(ControlSystem.GetTargetDirectory(), FileName);
        private const string FileName = "MSSQLInstaller.exe";
        private Process proc;
        private Thread m_thread;
        private MSSQLLoader parentLoader;
        private string m_InstanceName;
        private bool m_NoGUI;

        public Thread UninstallThread
        {
            get { return m_thread; }
        }
        public string InstanceName
        {
            get { return m_InstanceName; }
            set { m_InstanceName = value; }
        }
        public bool NoGUI
        {
            get
            {
                return m_NoGUI;
            }
            set
            {
                m_NoGUI = value;
            }
        }
        public Uninstalling(string pInstance, bool pNoGUI, MSSQLLoader parentLoader)
        {
            InstanceName = pInstance;
            NoGUI = pNoGUI;
            this.parentLoader = parentLoader;
        }
        
        public void StartUninstall()
        {
            ProcessStartInfo info = new ProcessStartInfo();

            info.FileName = TargetFile;

            // Arguments starts empty and is built piece by piece; every switch ends with a space
            // except the last one.
            info.Arguments += "/ACTION=Uninstall ";
            if (NoGUI == true)
                info.Arguments += "/q ";
            info.Arguments += "/FEATURES=SQL,AS,RS,IS,Tools ";
            // Quotes are stripped before the name is wrapped in quotes, so my"inst becomes
            // /INSTANCENAME="myinst"; a null name becomes an empty one.
            info.Arguments += @"/INSTANCENAME=""" + (InstanceName ?? string.Empty).Replace("\"", string.Empty) + "\"" + " ";
            info.Arguments += "/IACCEPTSQLSERVERLICENSETERMS=1 ";
            info.Arguments += "/HIDECONSOLE";
            UninstallingServer(info);
        }

        private void UninstallingServer(ProcessStartInfo pInfo)
        {
            FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Uninstall));
            proc = Process.Start(pInfo);
            // Blocks the worker thread until setup exits; the exit code is not read, and the
            // result comes from the instance check below.
            proc.WaitForExit();
            proc.Close();
            ControlMSSQL controlMSSQL = new ControlMSSQL(InstanceName);
            // InstallAll sets InstallationComplete and reports Done; InstallInstace reports Done
            // without touching State; anything else sets UninstalationFailed and reports Fail.
            if (controlMSSQL.ControlisMSSQL() == CheckedState.InstallAll)
            {
                parentLoader.State = FailState.InstallationComplete;
                FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Done));
                return;
            }
            else if (controlMSSQL.ControlisMSSQL() == CheckedState.InstallInstace)
            {
                FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Done));
                return;
            }
            else
            {
                parentLoader.State = FailState.UninstalationFailed;
                FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Fail));
            }
        }
        /// <summary>
        /// Marks success and reports Done directly, without running setup or checking the instance.
        /// </summary>
        public void UninstallationSuccess()
        {
            parentLoader.State = FailState.InstallationComplete;
            FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Done));
        }

        public void Start()
        {
            // If the setup program is missing, nothing starts; the loader then reports DownloadFailed.
            if (File.Exists(TargetFile) == false)
            {
                return;
            }
            // Setup runs on its own thread so the caller is not blocked; UninstallThread exposes
            // it.
            m_thread = new Thread(StartUninstall);
            m_thread.Start();
        }

        public void Stop()
        {
            // Nothing to stop before the worker has started the setup.
            if (proc != null)
                proc.Kill();
        }
    }
}
