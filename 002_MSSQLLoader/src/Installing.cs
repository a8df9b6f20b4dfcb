/*
 * Runs the SQL Server setup executable from the target directory on a worker thread and then
 * drives the steps that follow it. StartInstall waits for setup to exit and adds firewall rules.
 * It judges success only by asking ControlMSSQL whether the instance is now present. When the
 * database constructor was used, it also creates a database and a user through ManageDatabase,
 * logged in as sa. Each outcome sets m_ParentLoader.State before raising its progress event
 * through FileDownloader.OnProgressChanged, so listeners can read the result when they are
 * notified.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ManageMSSQLDatabase;
using MSSQLLoader.Properties;

namespace MSSQLLoader
{
	public class Installing
	{
		/// <summary>
		/// Start checks this path and does nothing when no file exists there.
		/// </summary>
		private readonly string m_TargetFile = Path.Combine(ControlSystem.GetTargetDirectory(), cFileName);
		private System.Diagnostics.Process m_Proc;
		private Thread m_Thread;
		private const string cFileName = "MSSQLInstaller.exe";
		private readonly MSSQLLoader m_ParentLoader;
		/// <summary>
		/// Set only by the constructors; after a successful install it chooses between creating the
		/// database and user or finishing at once.
		/// </summary>
		private readonly bool m_IsUserAndDatabaseCreate;

		/// <summary>
		/// Null until Start finds the setup file and launches the worker thread.
		/// </summary>
		public Thread InstallThread { get { return m_Thread; } }

		public string InstanceName { get; set; }

		public string SAPassword { get; set; }

		public bool NoGUI { get; set; }

		public string Database { get; set; }

		public string DatabaseUser { get; set; }

		public string DatabaseUserPassword { get; set; }


		public Installing(string pInstance, string pSAPassword, bool pNoGUI, MSSQLLoader pParentLoader)
		{
			InstanceName = pInstance;
			SAPassword = pSAPassword;
			NoGUI = pNoGUI;
			// This constructor leaves Database and the user fields null, so InstallationSuccess
			// finishes without touching a database.
			m_IsUserAndDatabaseCreate = false;
			m_ParentLoader = pParentLoader;
		}

		public Installing(string pInstance, string pSAPassword, string pDatabase, string pDatabaseUser, string pDatabaseUserPassword, bool pNoGUI, MSSQLLoader pParentLoader)
		{
			InstanceName = pInstance;
			SAPassword = pSAPassword;
			Database = pDatabase;
			DatabaseUser = pDatabaseUser;
			DatabaseUserPassword = pDatabaseUserPassword;
			NoGUI = pNoGUI;
			m_IsUserAndDatabaseCreate = true;
			m_ParentLoader = pParentLoader;
		}

		public void StartInstall()
		{
			//Dem User mitteilen, dass die Installation gestartet wird

			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Installing));
			m_Proc = System.Diagnostics.Process.Start(CreateSetupStartInfo());
			// Blocks the worker thread until setup exits. The exit code is not read; the instance
			// check below decides success.
			m_Proc.WaitForExit();
			m_Proc.Close();

			//Dem User mitteilen, dass die Firewall angepasst wird
			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Firewall));
			AddFirewallRules();

			// The new ControlMSSQL upper-cases the name and starts the browser and instance
			// services as part of its check.
			if (new ControlMSSQL(InstanceName).ControlisMSSQL() != CheckedState.InstallNone)
			{
				InstallationFailed();
				return;
			}
			InstallationSuccess();

		} 

		/// <summary>
		/// Public, so it can also run without setup; in database mode it then connects to the
		/// instance and creates the database and user.
		/// </summary>
		public void InstallationSuccess()
		{
			if (m_IsUserAndDatabaseCreate)
			{
				CreateUserAndDatabase();
				return;
			}
			InstallationComplete();
			
        }

		private void InstallationFailed()
		{
			m_ParentLoader.State = FailState.InstalationFailed;
			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Fail));
		}

		private void AddFirewallRules()
		{
			//Für die Instanz für den SQLServer
			string appPath = String.Format(@"C:\Program Files (x86)\Microsoft SQL Server\MSSQL11.{0}\MSSQL\Binn\sqlservr.exe", InstanceName);
			ControlSystem.PerformNetShell( String.Format(@"advfirewall firewall add rule name=""MSSQL{1}"" dir=in action=allow program=""{0}"" enable=yes", appPath, InstanceName) );
			
			//Für den SQLBrowser
			ControlSystem.PerformNetShell(@"advfirewall firewall add rule name=""SQLBrowser"" dir=in action=allow protocol=UDP localport=1433");
			ControlSystem.PerformNetShell(@"advfirewall firewall add rule name=""SQLBrowser"" dir=out action=allow protocol=UDP localport=1433");
		}

		private System.Diagnostics.ProcessStartInfo CreateSetupStartInfo()
		{
			var startInfo = new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName = m_TargetFile;

			// Arguments starts as an empty string and each switch is appended with a trailing
			// space. With NoGUI and password x the string begins /ACTION=Install /q /SAPWD="x"
			// followed by /SECURITYMODE=SQL.
			startInfo.Arguments += "/ACTION=Install ";

			if (NoGUI)
			{
				// /q runs setup fully silent, while /qs shows progress without asking for input.
				startInfo.Arguments += "/q ";
			}
			else
			{
				startInfo.Arguments += "/qs ";
			}

			startInfo.Arguments += string.Format(@"/SAPWD=""{0}"" ", EscapeArgument(SAPassword)) + @" ";
			startInfo.Arguments += "/SECURITYMODE=SQL ";

			startInfo.Arguments += string.Format(@"/INSTANCENAME=""{0}""", EscapeArgument(InstanceName)) + @" ";
			startInfo.Arguments += "/IACCEPTSQLSERVERLICENSETERMS=1 ";

			startInfo.Arguments += "/TCPENABLED=1 ";

			startInfo.Arguments += "/FEATURES=SQL ";
			startInfo.Arguments += "/NPENABLED=1 ";

			startInfo.Arguments += "/BROWSERSVCSTARTUPTYPE=Automatic ";
			startInfo.Arguments += "/HIDECONSOLE";

			return startInfo;
		}

		private static string EscapeArgument(string pValue)
		{
			// Escapes a value that will sit inside double quotes under Windows command-line
			// parsing, where backslashes are special only before a quote. Null or empty input is
			// returned as it is.
			if (string.IsNullOrEmpty(pValue))
				return pValue;

			var result = new StringBuilder();
			int backslashes = 0;
			foreach (char c in pValue)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				if (c == '"')
				{
					// A run of n backslashes before a quote becomes 2n+1 backslashes, so the
					// backslashes stay literal and the quote is escaped. For example a\"b becomes
					// a\\\"b.
					result.Append('\\', backslashes * 2 + 1);
					result.Append('"');
				}
				else
				{
					// Backslashes that are not followed by a quote are copied unchanged.
					result.Append('\\', backslashes);
					result.Append(c);
				}
				backslashes = 0;
			}
			// Trailing backslashes are doubled because the caller appends a closing quote, so
			// c:\dir\ becomes c:\dir\\.
			result.Append('\\', backslashes * 2);
			return result.ToString();
		}

		private void CreateUserAndDatabase()
		{
			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.CreateUserAndDatabase));

			ManageDatabase manageDatabase = new ManageDatabase();
			manageDatabase.ConnectWithMSSQLAuthentication(
				new ControlMSSQL(InstanceName).SqlInstanzFullName, "sa", SAPassword);
			bool databaseIsCreated = manageDatabase.EstablishDatabase(Database);
			// A false result ends the chain here, so no user is created.
			if (!databaseIsCreated)
			{
				CreateDatabaseFailed();
				return;
			}
			CreateUser(manageDatabase);
		}

		private void CreateDatabaseFailed()
		{
			m_ParentLoader.State = FailState.CreateDatabaseFailed;
			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Fail));
		}

		private void CreateUser(ManageDatabase pManageDatabase)
		{
			bool isUserCreated = pManageDatabase.CreatingUser(DatabaseUser, DatabaseUserPassword);
			if (isUserCreated)
			{
				CreateUserSuccess();
				return;
			}
			CreateUserFailed();
		}

		private void CreateUserFailed()
		{
			m_ParentLoader.State = FailState.CreateUserFaild;
			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Fail));
		}

		private void CreateUserSuccess()
		{
			InstallationComplete();
		}

		private void InstallationComplete()
		{
			// FailState.InstallationComplete also serves as the success value, and it is set
			// before the Done event is raised.
			m_ParentLoader.State = FailState.InstallationComplete;
			FileDownloader.OnProgressChanged(this, new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Done));
		}

		public void Start()
		{
			if (File.Exists(m_TargetFile))
			{
				// StartInstall runs on this new thread, and callers can reach the thread through
				// InstallThread.
				m_Thread = new Thread(StartInstall);
				m_Thread.Start();
			}
		}

		/// <summary>
		/// Kills the setup process started by StartInstall; before it has started there is nothing to kill.
		/// </summary>
		public void Stop()
		{
			if (m_Proc != null)
				m_Proc.Kill();
		}
	}
}
