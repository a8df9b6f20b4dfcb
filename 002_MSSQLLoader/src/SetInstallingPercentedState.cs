/*
 * Moves a WinForms progress bar during setup by watching the machine rather than receiving events.
 * The constructor sets the bar's Maximum to the given time, then calls Start, which blocks until a
 * process named MSSQLInstaller exists. A 10-second timer then advances m_State: from Unpack when
 * Setup and Setup100 both run, then when the instance folder appears, then when both processes are
 * gone. A 1-second timer creeps the bar one unit per tick toward the current stage's percentage.
 * Both are Windows Forms timers, so their ticks run on the UI thread's message loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace MSSQLLoader
{
  class SetInstallingPercentedState
  {
    /// <summary>
    /// read-only string with name of setup process
    /// </summary>
    private const String cSetupNameString = "Setup";

    /// <summary>
    /// read-only string with the name of 64 bit setup process
    /// </summary>
    private const String cSetup100NameString = "Setup100";

    /// <summary>
    /// read-only string with the name of the downloaded exe file 
    /// </summary>
    private const String cDownloadedEXEString = "MSSQLInstaller";

    /// <summary>
    /// read-only string with the ending of the sql server instance
    /// </summary>
    private const String cSQLInstancePraefix = "MSSQL10_50.";

    /// <summary>
    /// te timer used for progress bar updating 
    /// </summary>
    private readonly Timer m_ProgressBarTimer;

    /// <summary>
    /// the timer for checking witch instalation step is active
    /// </summary>
    private readonly Timer m_CheckingTimer;

    /// <summary>
    /// readonly string that defines path of "Program Files/Microsoft SQL Server
    /// </summary>
    private readonly String m_MicrosoftSQLServerFolderPath;

    /// <summary>
    /// enum witch defines the different state while the installation process
    /// </summary>
    private State m_State;

    /// <summary>
    /// enum witch defines the steps in the unpakation
    /// </summary>
    public enum State
    {
      /// <summary>
      /// the unpack state
      /// </summary>
      Unpack = 22,

      /// <summary>
      /// the setup state
      /// </summary>
      SetupStartAndCreateMicrosoftSQLServerFolder = 75,

      /// <summary>
      /// the create instance state
      /// </summary>
      CreateInstanceAndCloseSetup = 95
    }

    /// <summary>
    /// gets or sets the value of the progress bar with a vlue in milisceonds
    /// </summary>
    public int Time
    {
      get
      {
        return m_Time;
      }
      private set
      {
        // Maximum is set together with m_Time, so the bar's scale is the given time. Every
        // percentage below is measured against it.
        UsedProgressBar.Maximum = value;
        m_Time = value;
      }
    }

    /// <summary>
    /// the time value of the progress bar 
    /// </summary>
    private int m_Time;

    /// <summary>
    /// the instance name witch is installed
    /// </summary>
    public String InstanceName { get; set; }

    /// <summary>
    /// the progress bar witch is used
    /// </summary>
    private ProgressBar UsedProgressBar { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="pInstanceName">the instance name</param>
    /// <param name="pTime">the time in miliseconds</param>
    /// <param name="pUsedProgressBar">the progress bar instance</param>
    public SetInstallingPercentedState(String pInstanceName, int pTime, ProgressBar pUsedProgressBar)
    {
      InstanceName = pInstanceName;
      UsedProgressBar = pUsedProgressBar;
      UsedProgressBar.Style = ProgressBarStyle.Continuous;
      Time = pTime;
      // In a 32-bit process on 64-bit Windows this gives the x86 Program Files folder.
      m_MicrosoftSQLServerFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft SQL Server");

      m_CheckingTimer = new Timer();
      m_CheckingTimer.Interval = 10000;
      m_CheckingTimer.Tick += CheckingTimerTick;

      m_ProgressBarTimer = new Timer();
      m_ProgressBarTimer.Interval = 1000;
      m_ProgressBarTimer.Tick += ProgressBarTimerTick;
      // Since the constructor calls Start, construction blocks in CheckForStart until the
      // installer process is running.
      Start();
    }

    /// <summary>
    /// starts the progress bar and the checking timers
    /// </summary>
    public void Start()
    {
      // The timers start only after CheckForStart has set m_State, so the first tick already sees
      // the Unpack stage.
      CheckForStart();
      m_CheckingTimer.Start();
      m_ProgressBarTimer.Start();
    }

    /// <summary>
    /// evenhandler witch is fired when the progress bar timer is stepped
    /// </summary>
    /// <param name="pSender">the sender witch fire the event</param>
    /// <param name="pE">the EventArgs</param>
    private void ProgressBarTimerTick(Object pSender, EventArgs pE)
    {
      // Example: Maximum 600 and m_State Unpack (22) give 600 / 100 * 22 = 132. The bar then grows
      // one unit per second until Value reaches 132 and waits there for the next stage. The timer
      // stops itself once Value equals Maximum.
      float Percent = (UsedProgressBar.Maximum / 100f * (int)m_State);

      Boolean valueIsLower = UsedProgressBar.Value < Percent;
      Boolean valueIsEqual = UsedProgressBar.Value.Equals(UsedProgressBar.Maximum);

      if (valueIsLower && !valueIsEqual)
      {
        UsedProgressBar.Increment(1);
      }
      else if (valueIsEqual)
      {
        m_ProgressBarTimer.Stop();
      }
    }

    /// <summary>
    /// event handler witch is fired when the checking timer is stepped
    /// </summary>
    /// <param name="pSender">the sender witch fired the event</param>
    /// <param name="pE">the EventArgs</param>
    private void CheckingTimerTick(Object pSender, EventArgs pE)
    {
      // Each tick checks only the current stage. Stages therefore advance at most one per 10
      // seconds and never go back.
      if (m_State == State.Unpack)
      {
        CheckUnpack();
      }
      else if (m_State == State.SetupStartAndCreateMicrosoftSQLServerFolder)
      {
        CheckSetupStartAndCreateMicrosoftSQLServerFolder();
      }
      else if (m_State == State.CreateInstanceAndCloseSetup)
      {
        CheckCreateInstanceAndCloseSetup();
      }
    }

    /// <summary>
    /// checks the unpack state
    /// </summary>
    private void CheckUnpack()
    {
      Process[] setupProcessByName = Process.GetProcessesByName(cSetupNameString);
      Boolean taskRunning = !(setupProcessByName.Length == 0);

      Process[] setup100ProcessByName = Process.GetProcessesByName(cSetup100NameString);
      Boolean taskExists = !(setup100ProcessByName.Length == 0);

      // Both process names must be present at the same time. SetValueAsPercent snaps the bar to
      // the finished stage's percentage before the next stage starts.
      if (taskExists && taskRunning)
      {
        SetValueAsPercent((int)State.Unpack);
        m_State = State.SetupStartAndCreateMicrosoftSQLServerFolder;
      }
    }

    /// <summary>
    /// checs the setup start and create microsoft sql server express folder state
    /// </summary>
    private void CheckSetupStartAndCreateMicrosoftSQLServerFolder()
    {
      // Example: InstanceName "SQLEXPRESS" gives the folder "MSSQL10_50.SQLEXPRESS" under the
      // Microsoft SQL Server folder.
      String SQLInstance = cSQLInstancePraefix + InstanceName;
      String SQLInstancePath = Path.Combine(m_MicrosoftSQLServerFolderPath, SQLInstance);
      Boolean versionInstalled = Directory.Exists(SQLInstancePath);

      if (versionInstalled)
      {
        SetValueAsPercent((int)State.SetupStartAndCreateMicrosoftSQLServerFolder);
        m_State = State.CreateInstanceAndCloseSetup;
      }
    }

    /// <summary>
    /// checks the create instance and close setup process
    /// </summary>
    private void CheckCreateInstanceAndCloseSetup()
    {
      Process[] setupProcessByName = Process.GetProcessesByName(cSetupNameString);
      Boolean taskRunning = !(setupProcessByName.Length == 0);

      Process[] setup100ProcessByName = Process.GetProcessesByName(cSetup100NameString);
      Boolean taskExists = !(setup100ProcessByName.Length == 0);

      // The last stage ends once neither setup process is left. The bar moves to 95 % and checking
      // stops, while the progress timer keeps running.
      if (!taskExists && !taskRunning)
      {
        SetValueAsPercent((int)State.CreateInstanceAndCloseSetup);
        m_CheckingTimer.Stop();
      }
    }

    /// <summary>
    /// waits until the downloaded exe is started
    /// </summary>
    private void CheckForStart()
    {
      Boolean taskRunning;
      do
      {
        // This polls with no delay and no time limit, so it returns only once such a process
        // exists.
        Process[] downloadedExeProcessByName = Process.GetProcessesByName(cDownloadedEXEString);
        taskRunning = !(downloadedExeProcessByName.Length == 0);
      }
      while (!taskRunning);

      m_State = State.Unpack;
    }

    /// <summary>
    /// sets the value of the progress bar in percent
    /// </summary>
    /// <param name="pPercent">the percent</param>
    private void SetValueAsPercent(int pPercent)
    {
      // Example: Maximum 600 and pPercent 75 give 450. The cast truncates, so 601 * 0.22 = 132.22
      // becomes 132.
      float Percent = (UsedProgressBar.Maximum / 100f * pPercent);
      UsedProgressBar.Value = (int)Percent;
    }


  }
}
