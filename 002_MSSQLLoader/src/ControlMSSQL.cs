/*
 * Checks whether a named SQL Server instance is installed and reachable, and maps the answer to a
 * CheckedState. ControlisMSSQL first starts the SQL Browser service and then the instance's own
 * service. It then lists the visible SQL Server data sources into m_ServerList and looks for an
 * entry whose server and instance names both match exactly. A failed browser start yields
 * InstallAll, a failed instance start or a missing entry yields InstallInstace, and a match yields
 * InstallNone.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Sql;
using System.ServiceProcess;
using Jam.Utils;
using MSSQLLoader.Properties;

namespace MSSQLLoader
{
	class ControlMSSQL
	{

		private const string cSQLInstanzDienstPraefix = "MSSQL$";

		private const string cSQLBrowserDienstName = "SQLBrowser";

		private readonly string m_ServerName;

		private readonly string m_InstanzName;

		private readonly string m_SQLInstanzServiceName;

		/// <summary>
		/// Filled by StartSQLInstanceServiceAndGetInstanceNameList and read by
		/// CheckServerListForInstanceName; it holds SqlServerList items.
		/// </summary>
		private ArrayList m_ServerList;

		/// <summary>
		/// Reassigned on each StartOrCloseServiceController call and closed before that call
		/// returns.
		/// </summary>
		private ServiceController m_Sc;

		private static readonly TimeSpan cServiceTimeout = TimeSpan.FromSeconds(30);

		public string SqlInstanzFullName { get; private set; }
		
		public ControlMSSQL(string pInstanzName)
		{
			// The name is upper-cased here, so the exact match later compares against that form:
			// "sqlexpress" becomes "SQLEXPRESS" and the service name becomes "MSSQL$SQLEXPRESS".
			m_InstanzName = pInstanzName.ToUpper();
			m_SQLInstanzServiceName = cSQLInstanzDienstPraefix + m_InstanzName;
			m_ServerName = Environment.MachineName;
			SqlInstanzFullName = m_ServerName + @"\" + m_InstanzName;
		}

		public ControlMSSQL(string pInstanzName, string pServerName)
		{
			// Unlike the one-argument constructor, this one keeps the instance name's case, and an
			// empty server name falls back to the local machine name.
			m_InstanzName = pInstanzName;
			m_SQLInstanzServiceName = cSQLInstanzDienstPraefix + pInstanzName;
			m_ServerName = pServerName;
			if (pServerName.Equals(String.Empty))
				m_ServerName = Environment.MachineName;
			SqlInstanzFullName = m_ServerName + @"\" + m_InstanzName;
		}

		public CheckedState ControlisMSSQL()
		{
			try
			{
				return GetInstallCheckState();
			}
			catch (Exception)
			{
				// Reached when the browser service start fails, because that call sits outside the
				// inner try, so the caller is told to install everything.
				return CheckedState.InstallAll;
			}
		}

		private CheckedState GetInstallCheckState()
		{
			StartService(cSQLBrowserDienstName);
			try
			{
				StartSQLInstanceServiceAndGetInstanceNameList();

				return CheckServerListForInstanceName();
			}
			catch (Exception)
			{
				// Catches the MissingMemberException thrown when no entry matches, as well as a
				// failed instance service start.
				return CheckedState.InstallInstace;
			}
		}
		
		private void StartSQLInstanceServiceAndGetInstanceNameList()
		{
			StartService(m_SQLInstanzServiceName);
			// A null result means the enumeration threw. It is retried once, and a second null
			// makes the ArrayList constructor throw, which GetInstallCheckState reports as
			// InstallInstace.
			m_ServerList = GetInstanceName();
			// Dient nur als Fallback
			if (m_ServerList == null)
				m_ServerList = new ArrayList(GetInstanceName());
		}

		private CheckedState CheckServerListForInstanceName()
		{
			foreach (var server in m_ServerList)
			{
				SqlServerList serverList = (SqlServerList) server;
				// Both comparisons are ordinal and case-sensitive, so an entry reported in a
				// different case does not count as a match.
				if (serverList.ServerName.Equals(m_ServerName))
				{
					if (serverList.InstanceName.Equals(m_InstanzName))
					{
						return CheckedState.InstallNone;
					}
				}
			}

			throw new MissingMemberException(Resources.InstanzeDoesNotExist);
		}

		private void StartService(string pService)
		{
			try
			{
				StartOrCloseServiceController(pService);
			}
			catch (InvalidOperationException)
			{
				// Only InvalidOperationException gets the resource message; a timeout from
				// WaitForStatus passes through unchanged.
				throw new InvalidOperationException(Resources.couldNotFindService);
			}
		}

		/// <summary>
		/// Only a stopped or stop-pending service is started: a stop-pending one is first awaited
		/// until it has stopped, and the start is awaited until the service runs. The controller is
		/// closed on every path.
		/// </summary>
		private void StartOrCloseServiceController(string pService)
		{
			m_Sc = new ServiceController(pService);
			try
			{
				if (m_Sc.Status.Equals(ServiceControllerStatus.Stopped) || m_Sc.Status.Equals(ServiceControllerStatus.StopPending))
				{
					m_Sc.WaitForStatus(ServiceControllerStatus.Stopped, cServiceTimeout);
					m_Sc.Start();
					m_Sc.WaitForStatus(ServiceControllerStatus.Running, cServiceTimeout);
					m_Sc.Refresh();
				}
			}
			finally
			{
				m_Sc.Close();
			}
		}
		
		private ArrayList GetInstanceName()
		{
			try
			{
				return CopyAllInstanceNameToAnList();
			}
			catch
			{
				return null;
			}
		}
		
		private ArrayList CopyAllInstanceNameToAnList()
		{
			SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
			DataTable dataSources = instance.GetDataSources();
			var list = new ArrayList();
			// Columns are read by position as server name, instance name, clustered flag and
			// version. A default instance has an empty instance name, so it matches only an empty
			// m_InstanzName.
			foreach (DataRow row in dataSources.Rows)
			{
				SqlServerList sqlServer = new SqlServerList();
				sqlServer.ServerName = row[0].ToString();
				sqlServer.InstanceName = row[1].ToString();
				sqlServer.IsClustered = row[2].ToString();
				sqlServer.Version = row[3].ToString();
				list.Add(sqlServer);
			}
			return list;
		}
		
	}
}
