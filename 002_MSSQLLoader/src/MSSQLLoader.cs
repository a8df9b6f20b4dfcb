/*
 * Drives one install or uninstall run of the setup program. A constructor fixes the mode in
 * m_DoInstall and creates the matching worker. DoProcess subscribes to the static FileDownloader
 * progress event and downloads the installer into the temp folder only when it is missing. It then
 * runs the install or uninstall and blocks until that thread ends. State gathers the outcome: it
 * starts as InstallationComplete and is overwritten by download errors, a Fail event or an
 * exception while starting.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MSSQLLoader
{
  public class MSSQLLoader
  {
    /// <summary>
    /// The installer is saved and looked up under this name in the temp folder.
    /// SetInstallingPercentedState waits for a process of the same base name.
    /// </summary>
    private const string cFileName = "MSSQLInstaller.exe";

    private readonly Boolean m_DoInstall;

    public Installing Install { get; set; }

    public Uninstalling Uninstall { get; set; }

    public FileDownloader Downloader { get; set; }

    public FailState State { get; set; }

    /// <summary>
    /// constructor witch parameter
    /// </summary>
    /// <param name="pInstance">string witch saves the name of the used instance</param>
    /// <param name="pSAPassword">string containing the password for the own created user</param>
    /// <param name="pNoGUI"> boolean that saves if setup started as silend</param>
    public MSSQLLoader(String pInstance, String pSAPassword, Boolean pNoGUI)
    {
      Install = new Installing(pInstance, pSAPassword, pNoGUI, this);
      State = FailState.InstallationComplete;
      Downloader = new FileDownloader();
      m_DoInstall = true;
    }

    /// <summary>
    /// constructor with parameters
    /// </summary>
    /// <param name="pInstance">string witch saves the name of the used instance</param>
    /// <param name="pSAPassword">string containing the password for the own created user</param>
    /// <param name="pDatabase">string with name of the to creating database</param>
    /// <param name="pDatabaseUser">string with username of the creating database</param>
    /// <param name="pDatabaseUserPassword">string containing the password to log in on database with pDatabaseUser</param>
    /// <param name="pNoGUI"> boolean that saves if setup started as silend</param>
    public MSSQLLoader(String pInstance, String pSAPassword, String pDatabase, String pDatabaseUser, String pDatabaseUserPassword, Boolean pNoGUI)
    {
      Install = new Installing(pInstance, pSAPassword, pDatabase, pDatabaseUser, pDatabaseUserPassword, pNoGUI, this);
      State = FailState.InstallationComplete;
      Downloader = new FileDownloader();
      m_DoInstall = true;
    }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="pInstall">instance of installing to install</param>
    /// <param name="pDownloader">instance of the downloader</param>
    public MSSQLLoader(Installing pInstall, FileDownloader pDownloader)
    {
      // This constructor sets neither State nor Uninstall. State keeps the enum's default value
      // rather than InstallationComplete, and only the install path can be used.
      Install = pInstall;
      Downloader = pDownloader;
      m_DoInstall = true;
    }

    /// <summary>
    /// constructor with parameters
    /// </summary>
    /// <param name="pInstance">string witch saves the name of the used instance</param>
    /// <param name="pNoGUI"> boolean that saves if setup started as silend</param>
    public MSSQLLoader(String pInstance, Boolean pNoGUI)
    {
      // Only this constructor sets m_DoInstall to false. Install stays null, so DoProcess must
      // take the uninstall path.
      Uninstall = new Uninstalling(pInstance, pNoGUI, this);
      State = FailState.InstallationComplete;
      Downloader = new FileDownloader();
      m_DoInstall = false;
    }

    /// <summary>
    /// eventhandler witch fires when the download progress was changed 
    /// </summary>
    /// <param name="pSender">the sender of the eventhandler</param>
    /// <param name="pArgs">the arguments of the eventhandler</param>
    private void ProgressChanged(Object pSender, MSSQLLoaderProgressChangedEventArgs pArgs)
    {
      // Done sets State back to InstallationComplete even after an earlier DownloadFailed. Because
      // the event is static, unsubscribing on Done or Fail stops later reports from changing this
      // loader.
      if (pArgs.State == MSSQLLoaderState.Done)
      {
        State = FailState.InstallationComplete;
        FileDownloader.ProgressChangedData -= ProgressChanged;
      }
      else if (pArgs.State == MSSQLLoaderState.Fail)
      {
        // a specific state set by the sender before Fail (database, login, uninstall) is kept
        if (State == FailState.InstallationComplete)
          State = FailState.InstalationFailed;
        FileDownloader.ProgressChangedData -= ProgressChanged;
      }
    }

    /// <summary>
    /// does the needed process
    /// </summary>
    public void DoProcess()
    {
      // The subscription comes before any download so that its Done or Fail is seen. When the file
      // already exists, the handler stays attached until some Done or Fail arrives.
      FileDownloader.ProgressChangedData += ProgressChanged;
      // Only existence is checked, so a partial or stale file left from an earlier run is reused
      // as it is.
      Boolean exeDoesNotExists = !File.Exists(Path.Combine(ControlSystem.GetTargetDirectory(), cFileName));

      if (exeDoesNotExists)
      {
        // Download errors are only recorded in State. They do not stop the install or uninstall
        // step.
        InitializeDownloader();

        DownloadFile();
      }
      // This runs even after a failed download. A missing setup file then shows up as a null
      // thread in StartInstall or StartUninstall.
      StartInstallOrUninstall(m_DoInstall);

    }

    private void InitializeDownloader()
    {
      try
      {
        List<FileInfo> files = new List<FileInfo>();
        // The new downloader replaces the one built by the constructor. Its list holds one entry:
        // the chosen URL saved as cFileName.
        Downloader = new FileDownloader(true);

        FileInfo file = new FileInfo(ControlSystem.GetDownloadURL(), cFileName);

        files.Add(file);
        Downloader.Files = files;
        Downloader.LocalDirectory = ControlSystem.GetTargetDirectory();
      }
      catch (Exception)
      {
        State = FailState.DownloadFailed;
      }
    }

    private void DownloadFile()
    {
      try
      {
        // WaitForFinished makes the download synchronous, so the setup step never starts while it
        // is still running.
        Downloader.Start();
        Downloader.WaitForFinished();
      }
      catch (Exception)
      {
        State = FailState.DownloadFailed;
      }
    }

    private void StartInstallOrUninstall(Boolean pDoInstall)
    {
      try
      {
        if (pDoInstall)
        {
          StartInstall();
        }
        else
        {
          StartUninstall();
        }
      }
      catch (Exception)
      {
        // The failure is recorded in State and then rethrown to the caller of DoProcess.
        State = FailState.InstalationFailed;
        throw;
      }
    }

    private void StartInstall()
    {
      Install.Start(); // start installing process
      if (Install.InstallThread == null) // no setup file, so no thread
        State = FailState.DownloadFailed;
      else
        Install.InstallThread.Join();
    }

    private void StartUninstall()
    {
      Uninstall.Start(); //start uninstalling process
      if (Uninstall.UninstallThread == null) // no setup file, so no thread
        State = FailState.DownloadFailed;
      else
        Uninstall.UninstallThread.Join();
    }

  }
}
