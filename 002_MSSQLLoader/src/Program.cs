/*
 * Entry point of an installer that reads command-line switches and then installs, uninstalls,
 * backs up or restores a SQL Server instance or database, returning an integer process exit code.
 * Install and uninstall build an MSSQLLoader and either run it directly (silent) or hand it to a
 * DownloadViewer window, then return the loader's State cast to int, so FailState values serve as
 * exit codes. Backup and restore go through ManageMSSQLDatabase.ManageDatabase, connecting to the
 * full server name derived from the instance name, and return 0 or -1. With no recognised switch,
 * a default installation runs if SmartSerialMail.exe sits beside the executable.
 */
using System;
using System.Windows.Forms;
using Jam.Utils;
using Jam;
using System.Reflection;
using MSSQLLoader;
using System.IO;
using Jam.Forms;

namespace MSSQLLoader
{
    internal static class Program
    {
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The product name is set on the core object and reused as ProductVarName before
            // JamUtilsCore.Initialize runs.
            JamUtilsCoreObject coreObject = new JamUtilsCoreObject();
            coreObject.Product = "JAM MSSQL Express Installer";
            coreObject.ProductVarName = coreObject.Product;
            JamUtilsCore.CoreObject = coreObject;
            JamUtilsCore.Initialize();
            // Switches are tested in this order and only the first match runs; for example
            // "/Install /Backup" installs and never backs up.
            if (CommandLineParser.ContainsParam("/Install"))
                return Installing();
            else if (CommandLineParser.ContainsParam("/Uninstall"))
                return Uninstalling();
            else if (CommandLineParser.ContainsParam("/Backup"))
                return Backup();
            else if (CommandLineParser.ContainsParam("/Restore"))
                return Restore();
            else
            {
                // Looks in the folder of the running assembly, not in the current working
                // directory.
                string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fileName = Path.Combine(directory, "SmartSerialMail.exe");
                // WrongParameter is also returned when the user cancels the prompt below.
                if (!File.Exists(fileName))
                    return (int)FailState.WrongParameter;
                // Das Programm wird gestartet
                bool isSilent = CommandLineParser.ContainsParam("/silent");
                // With /silent the confirmation dialog is skipped entirely.
                if(isSilent == false)
                    if (MessageBox.Show(Properties.Resources.Program_Main_Would_you_like_to_start_the_installatition_unsing_the_default_values_, Properties.Resources.Program_Main_SmartSerialMail_MSSQL_Installer, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                        return (int)FailState.WrongParameter;
                // Passes true for pNoGUI, so the default install runs setup without its own
                // interface, while isSilent still decides between running directly and showing
                // DownloadViewer.
                return Install("SSM_INSTANCE", "SA_PASSWORD_PLACEHOLDER", "SSM_DB", "ssm_user", "DB_USER_PASSWORD_PLACEHOLDER", true, isSilent);
            }
        }

        private static int Backup()
        {
            string instance = CommandLineParser.GetParamOption("/Instance");
            string dbUser = CommandLineParser.GetParamOption("/DbUser");
            string dbUserPWD = CommandLineParser.GetParamOption("/DbUserPwd");
            string path = CommandLineParser.GetParamOption("/FilePath");
            string Db = CommandLineParser.GetParamOption("/Db");
            // Only the presence of /inc matters; it is passed to Backup as the overwrite argument.
            bool overwrite = CommandLineParser.ContainsParam("/inc");
            ManageMSSQLDatabase.ManageDatabase manageDatabase = new ManageMSSQLDatabase.ManageDatabase();
            // ControlMSSQL turns the bare instance name into the full server name used for the
            // connection.
            string server = new ControlMSSQL(instance).SqlInstanzFullName;
            manageDatabase.ConnectWithMSSQLAuthentication(server, dbUser, dbUserPWD);
            if (manageDatabase.Backup(path, Db, overwrite))
            {
                MessageBox.Show("Sichern der Daten erfolgreich.");
                // Backup and Restore report 0 or -1 instead of FailState values.
                return 0;
            }
            else
            {
                MessageBox.Show("Sicher der Daten fehlgeschlagen.");
                return -1;
            }
        }

        private static int Restore()
        {
            string instance = CommandLineParser.GetParamOption("/Instance");
            string pw = CommandLineParser.GetParamOption("/Password");
            string path = CommandLineParser.GetParamOption("/FilePath");
            string Db = CommandLineParser.GetParamOption("/Db");
            ManageMSSQLDatabase.ManageDatabase manageDatabase = new ManageMSSQLDatabase.ManageDatabase();
            string server = new ControlMSSQL(instance).SqlInstanzFullName;
            // HandleSaUser is called with true before connecting as sa with /Password, and with
            // false on both branches after Restore, so the two calls bracket the restore.
            manageDatabase.HandleSaUser(server, true);
            manageDatabase.ConnectWithMSSQLAuthentication(server, "sa", pw);
            if (manageDatabase.Restore(path, Db))
            {
                manageDatabase.HandleSaUser(server, false);
                MessageBox.Show("Wiederherstellen erfolgreich.");
                return 0;
            }
            else
            {
                manageDatabase.HandleSaUser(server, false);
                MessageBox.Show("Wiederherstellen fehlgeschlagen.");
                return -1;
            }
        }

        private static int Uninstalling()
        {
            string instance = CommandLineParser.GetParamOption("/Instance");
            // /NoGUI and /silent are read separately; Uninstall turns NoGUI on whenever silent is
            // set.
            bool isNoGUI = CommandLineParser.ContainsParam("/NoGUI");
            bool isSilent = CommandLineParser.ContainsParam("/silent");
            return Uninstall(instance, isNoGUI, isSilent);
        }

        private static int Installing()
        {
            string instance = CommandLineParser.GetParamOption("/Instance");
            string pw = CommandLineParser.GetParamOption("/Password");
            string db = CommandLineParser.GetParamOption("/Db");
            string db_user = CommandLineParser.GetParamOption("/DbUser");
            string db_user_pwd = CommandLineParser.GetParamOption("/DbUserPwd");
            bool noGUI = CommandLineParser.ContainsParam("/NoGUI");
            bool isSilent = CommandLineParser.ContainsParam("/silent");
            return Install(instance, pw, db, db_user, db_user_pwd, noGUI, isSilent);
        }

        /// <summary>
        /// Chooses between two MSSQLLoader constructors: only when database, user and user password
        /// are all non-empty does the loader get the database details; if any one is null or empty
        /// it falls through to the instance-only loader, so /Db and /DbUser without /DbUserPwd take
        /// the normal installation path.
        /// </summary>
        private static int Install(string pInstance, string pSapassword
            , string pDatabase, string pDatabaseuser, string pDatabaseuserpassword
            , bool pNoGUI, bool pSilent)
        {
            MSSQLLoader loader;
            // Silent implies no GUI, so setup never shows a window in that mode.
            if (pSilent)
                pNoGUI = true;
            if (!string.IsNullOrEmpty(pDatabase))
            {
                if (!string.IsNullOrEmpty(pDatabaseuser))
                {
                    if (!string.IsNullOrEmpty(pDatabaseuserpassword))
                    {
                        loader = new MSSQLLoader(pInstance, pSapassword, pDatabase, pDatabaseuser, pDatabaseuserpassword, pNoGUI);
                        // In silent mode DoProcess runs on this thread; otherwise Application.Run
                        // blocks until the DownloadViewer window closes, so State is read only
                        // after the work or the window has ended.
                        if (pSilent)
                            loader.DoProcess();
                        else
                        {
                            Application.Run(new DownloadViewer(loader));
                        }
                        // State is a FailState, so the exit code is for example 0 for
                        // InstallationComplete or 5 for WrongParameter.
                        return (int)loader.State;
                    }
                }
            }
            // for a normal installation:
            loader = new MSSQLLoader(pInstance, pSapassword, pNoGUI);
            if (pSilent)
                loader.DoProcess();
            else
            {
                Application.Run(new DownloadViewer(loader));
            }
            return (int)loader.State;
        }

        private static int Uninstall(string pInstance, bool pNoGUI, bool pSilent)
        {
            if (pSilent)
                pNoGUI = true;
            // An instance name is required; without one the result is WrongParameter.
            if (string.IsNullOrEmpty(pInstance))
            {
                return (int)FailState.WrongParameter;
            }
            else
            {
                // Built from instance name and GUI flag only; the same silent-or-viewer split as
                // in Install follows.
                MSSQLLoader loader = new MSSQLLoader(pInstance, pNoGUI);
                if (pSilent)
                    loader.DoProcess();
                else
                    Application.Run(new DownloadViewer(loader));
                return (int)loader.State;
            }
        }
    }
}
