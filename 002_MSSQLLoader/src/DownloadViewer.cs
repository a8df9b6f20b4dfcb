/*
 * Runs a five-page wizard: info, download, licence, installing and finish. It downloads an
 * installer executable, shows licence and info texts, starts an install or uninstall, and reports
 * the outcome. Download and install progress arrive through the static
 * FileDownloader.ProgressChangedData event. Handlers join that event as their page is entered and
 * leave when the download finishes or the form is disposed. Failures are recorded in Loader.State.
 * checkFailState reads that state after each risky step and jumps to the finish page with a
 * matching message whenever it is not InstallationComplete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace MSSQLLoader
{
	public class DownloadViewer : Form
	{
		/// <summary>
		/// Download labels are refreshed only on every tenth Downloading event (counter 0, 10, 20,
		/// ...), while the progress bar moves on every event.
		/// </summary>
		private const int cCounterSize = 10;
		private const string cFileName = "MSSQLInstaller.exe";
		private delegate void InstallerProgressChangesDelegate(object pSender, MSSQLLoaderProgressChangedEventArgs pArgs);
		private int m_UpdateCounter = 0;
		/// <summary>
		/// Set once the finish page is reached by Next, so returning to the installing page never
		/// starts the installer a second time.
		/// </summary>
		private bool m_IsInstalled = false;
		/// <summary>
		/// Evaluated once when the form is built: if the installer file is already in the target
		/// directory, the download page is skipped in both directions.
		/// </summary>
		private readonly bool m_IsDownload = File.Exists(Path.Combine(ControlSystem.GetTargetDirectory(), cFileName));
		private ControlMSSQL m_Checking;
		private CheckedState m_State;
		/// <summary>
		/// Both progress bars are created in the constructor rather than in InitializeComponent, so
		/// they exist only after construction.
		/// </summary>
		private readonly ProgressBar m_DownloadPb;
		private readonly ProgressBar m_InstallingPb;

		private IContainer components = null;
		private Jam.Forms.Wizard.WizardPage wizardPageLicence;
		private CheckBox licenseAcceptChBx;
		private RichTextBox eulaRichTextBox;
		private Jam.Forms.Wizard.WizardPage WizardPageInstalling;
		private TableLayoutPanel tableLayoutPanel1;
		private Label statelbl;
		private ProgressBar progressBar;
		private Jam.Forms.Wizard.WizardPage wizardPageInfo;
		private Jam.Forms.Wizard.Wizard wizardDownload;
		private Jam.Forms.Wizard.WizardPage wizardPageDownload;
		private Panel downloadPanel;
		private Label fileSizelbl;
		private Panel panel2;
		private Label receivedMBlbl;
		private Label speedlbl;
		private Label durationlbl;
		private Label durationValuelbl;
		private Label speedValuelbl;
		private Label receivedMBValuelbl;
		private Label fileSizeValuelbl;
		private RichTextBox informationRichTextBox;
		private Jam.Forms.Wizard.WizardPage wizardPageFinish;
		private RichTextBox finishRichTextBox;
		private Label installInfolbl;
		private Button btnResume;
		private Button btnPause;
		private Label lblInstalling;
		private Label lblDownloading;

		public MSSQLLoader Loader { get; set; }
		public Installing Installer { get; set; }
		public Uninstalling Uninstaller { get; set; }
		public FileDownloader Downloader { get; set; }

		public DownloadViewer(MSSQLLoader pLoader)
		{
			InitializeComponent();

			Loader = pLoader;
			this.Installer = Loader.Install;
			this.Uninstaller = Loader.Uninstall;

			this.Downloader = Loader.Downloader;
			try
			{
				List<FileInfo> files = new List<FileInfo>();

				// The form uses its own downloader with a single file entry. An exception while
				// building it sets DownloadFailed, which is only reported once a page handler
				// calls checkFailState.
				Downloader = new FileDownloader(true);

				FileInfo fi = new FileInfo(ControlSystem.GetDownloadURL(), cFileName);
				files.Add(fi);

				this.Downloader.Files = files;
				this.Downloader.LocalDirectory = ControlSystem.GetTargetDirectory();
			}
			catch (Exception)
			{
				Loader.State = FailState.DownloadFailed;
			}

			m_DownloadPb = new ProgressBar();
			// Each bar sits 40 px above its panel's bottom with 12 px side margins; e.g. a 400 px
			// wide panel gives a 376 x 28 bar.
			m_DownloadPb.Location = new Point(12, downloadPanel.Height - 40);
			m_DownloadPb.Name = "downloadPB";
			m_DownloadPb.Size = new Size(downloadPanel.Width - 24, 28);
			downloadPanel.Controls.Add(m_DownloadPb);

			m_InstallingPb = new ProgressBar();
			m_InstallingPb.Location = new Point(12, panel2.Height - 40);
			m_InstallingPb.Name = "installingPB";
			m_InstallingPb.Size = new Size(panel2.Width - 24, 28);
			panel2.Controls.Add(m_InstallingPb);

			FileStream license, info, finish;

			// The DE region picks the German texts and every other region the English ones. A
			// non-null Install picks the install texts, otherwise the uninstall texts.
			// FileMode.Open throws if a file is absent.
			if (ControlSystem.GetRegion().Equals(SQLLanguages.DE))
			{
				license = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\SQL Server 2012 Express_DE.rtf", System.IO.FileMode.Open);

				if (Loader.Install != null)
				{
					info = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\InformationInstall_DE.rtf", System.IO.FileMode.Open);
					finish = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\FinishInstall_DE.rtf", System.IO.FileMode.Open);
				}
				else
				{
					info = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\InformationUninstall_DE.rtf", System.IO.FileMode.Open);
					finish = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\FinishUninstall_DE.rtf", System.IO.FileMode.Open);
				}
			}
			else
			{
				license = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\SQL Server 2012 Express_EN.rtf", System.IO.FileMode.Open);

				if (Loader.Install != null)
				{
					info = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\InformationInstall_EN.rtf", System.IO.FileMode.Open);
					finish = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\FinishInstall_EN.rtf", System.IO.FileMode.Open);
				}
				else
				{
					info = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\InformationUninstall_EN.rtf", System.IO.FileMode.Open);
					finish = new System.IO.FileStream(Environment.CurrentDirectory + @"\mssqlinstall\FinishUninstall_EN.rtf", System.IO.FileMode.Open);
				}
			}

			// The finally block closes all three streams even when LoadFile throws on malformed
			// RTF.
			try
			{
				this.eulaRichTextBox.LoadFile(license, RichTextBoxStreamType.RichText);
				this.informationRichTextBox.LoadFile(info, RichTextBoxStreamType.RichText);
				this.finishRichTextBox.LoadFile(finish, RichTextBoxStreamType.RichText);
			}
			finally
			{
				license.Close();
				info.Close();
				finish.Close();
			}
		}

		/// <summary>
		/// The event can be raised off the UI thread, so the call is re-posted with BeginInvoke,
		/// which returns without waiting. Done moves to the finish page, Fail reports the failure,
		/// and every other state is ignored.
		/// </summary>
		private void InstallerProgressChanges(object pSender, MSSQLLoaderProgressChangedEventArgs pArgs)
		{
			if (this.InvokeRequired)
			{
				InstallerProgressChangesDelegate d = new InstallerProgressChangesDelegate(this.InstallerProgressChanges);
				object[] param = new object[] { pSender, pArgs };

				this.BeginInvoke(d, param);
				return;
			}

			if (pArgs.State.Equals(MSSQLLoaderState.Done))
			{
				this.wizardDownload.NextTo(this.wizardPageFinish);
			}
			else
			{
				if (pArgs.State.Equals(MSSQLLoaderState.Fail))
				{
					this.checkFailState();
				}
			}
		}
		
		/// <summary>
		/// Unlike the installer handler, this one touches controls directly. It only guards against
		/// a form whose window handle does not exist yet.
		/// </summary>
		private void DownloaderProgressChanged(object pSender, MSSQLLoaderProgressChangedEventArgs pArgs)
		{
			if (this.IsHandleCreated == false)
			{
				return;
			}

			if (pArgs.State == MSSQLLoaderState.Downloading)
			{
				if (m_UpdateCounter % cCounterSize == 0)
				{
					fileSizelbl.Text = "File size:";
					durationlbl.Text = "Time left:";

					speedlbl.Text = "Transfer rate:";
					receivedMBlbl.Text = "Downloaded:";

					fileSizeValuelbl.Text = string.Format("{0} MB", pArgs.TotalMB);
					durationValuelbl.Text = formatterTime(pArgs.Duration);

					speedValuelbl.Text = formatterSpeed(pArgs.Speed);
					// The percentage shown is the bar value before this event's update, so it
					// trails the bar by one event.
					receivedMBValuelbl.Text = string.Format("{0} MB ({1}%)", pArgs.ReceivedMB, m_DownloadPb.Value);
				}

				m_UpdateCounter++;
				m_DownloadPb.Value = pArgs.ProgressPercentage;
			}

			// A full bar ends the download. The handler unsubscribes itself, locks navigation, and
			// moves on to the licence page only if no failure was recorded.
			if (m_DownloadPb.Value.Equals(m_DownloadPb.Maximum))
			{
				wizardDownload.NextEnabled = false;

				wizardDownload.BackEnabled = false;
				FileDownloader.ProgressChangedData -= new MSSQLLoaderProgressChangedEventHandler(this.DownloaderProgressChanged);

				checkFailState();
				if (Loader.State == FailState.InstallationComplete)
					this.wizardDownload.NextTo(this.wizardPageLicence);
			}
		}

		/// <summary>
		/// The input is treated as minutes: 2.5 becomes 150 seconds, shown as "2 min 30 sec", while
		/// 0.5 becomes 30, shown as "30 sec".
		/// </summary>
		private string formatterTime(double pDuration)
		{
			pDuration *= 60;

			if (pDuration >= 60)
			{
				return ((int)(pDuration / 60)) + " min " + ((int)(pDuration % 60)) + " sec";
			}
			else
			{
				return ((int)pDuration) + " sec";
			}
		}

		/// <summary>
		/// Values above 1024 switch to MB/s: 2048 gives "2 MB/s", but exactly 1024 is not greater
		/// than 1 after dividing and stays "1024 KB/s".
		/// </summary>
		private string formatterSpeed(double pSpeed)
		{
			return (pSpeed / 1024 > 1 ? Math.Round(pSpeed / 1024, 1) + " MB/s"
						: Math.Round(pSpeed, 1) + " KB/s");
		}

		/// <summary>
		/// Entering by Next starts the download only when the bar is not already full. If Start
		/// throws, the checkFailState call below jumps straight to the finish page.
		/// </summary>
		private void wizardPageDownload_ShowFromNext(object sender, EventArgs e)
		{
			if (m_IsDownload)
			{
				this.wizardDownload.NextTo(wizardPageLicence);
				return;
			}

			// Has the downloader finished if the user presses Back from Finished page?
			if (!m_DownloadPb.Value.Equals(m_DownloadPb.Maximum))
			{
				this.wizardDownload.NextEnabled = false;
				this.wizardDownload.BackEnabled = false;

				FileDownloader.ProgressChangedData += new MSSQLLoaderProgressChangedEventHandler(this.DownloaderProgressChanged);

				try
				{
					Downloader.Start();
				}
				catch (Exception)
				{
					Loader.State = FailState.DownloadFailed;
				}
			}

			this.checkFailState();
		}

		/// <summary>
		/// Coming back from the licence page marks the bar full and disables the panel, so Pause
		/// and Resume can no longer be pressed.
		/// </summary>
		private void wizardPageDownload_ShowFromBack(object sender, EventArgs e)
		{
			if (m_IsDownload)
			{
				this.wizardDownload.NextTo(wizardPageInfo);
				return;
			}

			m_DownloadPb.Value = m_DownloadPb.Maximum;

			downloadPanel.Enabled = false;
		}

		private void licenseAcceptChBx_CheckedChanged(object sender, EventArgs e)
		{
			wizardDownload.NextEnabled = licenseAcceptChBx.Checked;
		}

		/// <summary>
		/// With no uninstaller this is the install path, where Next follows the checkbox. With only
		/// an uninstaller the licence page is skipped. When both are set, nothing changes.
		/// </summary>
		private void wizardPageLicence_ShowFromNext(object sender, EventArgs e)
		{
			if (Uninstaller == null)
			{
				wizardDownload.NextEnabled = licenseAcceptChBx.Checked;

				return;
			}

			if (Installer == null)
			{
				this.wizardDownload.NextTo(this.WizardPageInstalling);
			}
		}

		/// <summary>
		/// Acceptance is frozen once the user has moved past this page and come back.
		/// </summary>
		private void wizardPageLicence_ShowFromBack(object sender, EventArgs e)
		{
			licenseAcceptChBx.Enabled = false;
		}

		/// <summary>
		/// Runs only before the finish page has been seen. All navigation including Cancel is
		/// disabled, and InstallerProgressChanges drives the next page change through the shared
		/// static event.
		/// </summary>
		private void WizardPageInstalling_ShowFromNext(object sender, EventArgs e)
		{
			if (m_IsInstalled == false)
			{
				this.wizardDownload.NextEnabled = false;
				this.wizardDownload.BackEnabled = false;
				this.wizardDownload.CancelEnabled = false;

				FileDownloader.ProgressChangedData += new MSSQLLoaderProgressChangedEventHandler(this.InstallerProgressChanges);

				if (this.Installer != null)
				{
					this.WizardPageInstalling.HeaderDescription = Properties.Resources.WizardHeaderInstallStartedTitle;

					try
					{
						this.Installer.Start();
						// Constructed right after Start with the instance name, 480 and the
						// installing bar; the object is not kept.
						new SetInstallingPercentedState(Installer.InstanceName,
													480, m_InstallingPb);
					}
					catch (Exception)
					{
						Loader.State = FailState.InstalationFailed;
					}
				}
				else if (Uninstaller != null)
				{
					this.WizardPageInstalling.HeaderDescription = Properties.Resources.WizardHeaderUninstallStartedTitle;

					try
					{
						this.Uninstaller.Start();
					}
					catch (Exception)
					{
						Loader.State = FailState.InstalationFailed;
					}
				}
			}

			this.checkFailState();
		}

		/// <summary>
		/// Revisiting the page shows a completed, non-marquee bar with the AlreadyInstalled text.
		/// </summary>
		private void WizardPageInstalling_ShowFromBack(object sender, EventArgs e)
		{
			installInfolbl.Text = Properties.Resources.AlreadyInstalled;

			installInfolbl.Enabled = false;

			m_InstallingPb.Style = ProgressBarStyle.Continuous;
			m_InstallingPb.Value = m_InstallingPb.Maximum;
		}

		private void wizardPageFinish_ShowFromNext(object sender, EventArgs e)
		{
			this.m_IsInstalled = true;
		}

		/// <summary>
		/// Before any page is shown, the current instance state is queried. For an install,
		/// InstallNone marks success and jumps to the finish page; for an uninstall, InstallInstace
		/// does the same. Back and Cancel are then locked.
		/// </summary>
		private void DownloadViewer_Load(object sender, EventArgs e)
		{
			if (this.Installer != null)
			{
				m_Checking = new ControlMSSQL(this.Installer.InstanceName);

				this.m_State = m_Checking.ControlisMSSQL();

				if (this.m_State.Equals(CheckedState.InstallNone))
				{
					this.Installer.InstallationSuccess();

					this.wizardDownload.NextTo(wizardPageFinish);
					this.wizardDownload.BackEnabled = false;

					this.wizardDownload.CancelEnabled = false;
				}
			}
			else if (Uninstaller != null)
			{
				m_Checking = new ControlMSSQL(this.Uninstaller.InstanceName);

				this.m_State = m_Checking.ControlisMSSQL();

				if (this.m_State.Equals(CheckedState.InstallInstace))
				{
					this.Uninstaller.UninstallationSuccess();

					this.wizardDownload.NextTo(wizardPageFinish);
					this.wizardDownload.BackEnabled = false;

					this.wizardDownload.CancelEnabled = false;
				}
			}
		}

		/// <summary>
		/// Any state other than InstallationComplete jumps to the finish page and replaces its
		/// text. A state missing from the switch leaves that text empty.
		/// </summary>
		private void checkFailState()
		{
			if (Loader.State != FailState.InstallationComplete)
			{
				this.wizardDownload.NextTo(wizardPageFinish);

				string message = "";

				switch (Loader.State)
				{
					case FailState.DownloadFailed:
						message = Properties.Resources.InstallResultDownloadFailed;
						break;

					case FailState.InstalationFailed:
						message = Properties.Resources.InstallResultInstallationFailed;
						break;

					case FailState.CreateDatabaseFailed:
						message = Properties.Resources.InstallResultDatabaseCreateFailed;
						break;

					case FailState.CreateUserFaild:
						message = Properties.Resources.InstallResultUserCreateFailed;
						break;

					case FailState.WrongParameter:
						message = Properties.Resources.InstallResultWrongParam;
						break;

					case FailState.UninstalationFailed:
						message = Properties.Resources.InstallResultUninstallFailed;
						break;
				}

				finishRichTextBox.Text = message;
			}
		}

		/// <summary>
		/// Cancelling always records DownloadFailed. A running download is stopped; a paused one is
		/// resumed for one second before Stop(true). The final one-second sleep blocks the UI
		/// thread before closing.
		/// </summary>
		private void wizardDownload_CloseFromCancel(object sender, CancelEventArgs e)
		{
			Loader.State = FailState.DownloadFailed;

			if (Downloader.CanStop)
			{
				Downloader.Stop(true);
			}
			else if (Downloader.CanResume)
			{
				Downloader.Resume();

				System.Threading.Thread.Sleep(1000);

				Downloader.Stop(true);
			}

			System.Threading.Thread.Sleep(1000);
		}

		/// <summary>
		/// Pause and Resume toggle each other's button so only the applicable action stays enabled.
		/// </summary>
		private void btnPause_Click(object sender, EventArgs e)
		{
			if (!Downloader.CanPause) return;
			Downloader.Pause();

			btnPause.Enabled = false;
			btnResume.Enabled = true;
		}

		private void btnResume_Click(object sender, EventArgs e)
		{
			if (!Downloader.CanResume) return;
			Downloader.Resume();

			btnResume.Enabled = false;
			btnPause.Enabled = true;
		}

		/// <summary>
		/// Removing a handler that was never added has no effect, so both removals are done
		/// regardless of which pages were visited.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// The progress events are static, so the form's handlers are removed when it goes.
			FileDownloader.ProgressChangedData -= new MSSQLLoaderProgressChangedEventHandler(this.InstallerProgressChanges);
			FileDownloader.ProgressChangedData -= new MSSQLLoaderProgressChangedEventHandler(this.DownloaderProgressChanged);
			base.Dispose(disposing);
		}

		/// <summary>
		/// The order of the Pages array, not the order of Controls.Add, sets the sequence that Next
		/// and Back follow.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DownloadViewer));
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.statelbl = new Label();
			this.progressBar = new ProgressBar();
			this.wizardDownload = new Jam.Forms.Wizard.Wizard();
			this.wizardPageInfo = new Jam.Forms.Wizard.WizardPage();
			this.informationRichTextBox = new RichTextBox();
			this.wizardPageFinish = new Jam.Forms.Wizard.WizardPage();
			this.finishRichTextBox = new RichTextBox();
			this.WizardPageInstalling = new Jam.Forms.Wizard.WizardPage();
			this.panel2 = new Panel();
			this.lblInstalling = new Label();
			this.installInfolbl = new Label();
			this.wizardPageLicence = new Jam.Forms.Wizard.WizardPage();
			this.eulaRichTextBox = new RichTextBox();
			this.licenseAcceptChBx = new CheckBox();
			this.wizardPageDownload = new Jam.Forms.Wizard.WizardPage();
			this.downloadPanel = new Panel();
			this.lblDownloading = new Label();
			this.btnResume = new Button();
			this.btnPause = new Button();
			this.durationValuelbl = new Label();
			this.speedValuelbl = new Label();
			this.receivedMBValuelbl = new Label();
			this.fileSizeValuelbl = new Label();
			this.durationlbl = new Label();
			this.speedlbl = new Label();
			this.receivedMBlbl = new Label();
			this.fileSizelbl = new Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.wizardDownload.SuspendLayout();
			this.wizardPageInfo.SuspendLayout();
			this.wizardPageFinish.SuspendLayout();
			this.WizardPageInstalling.SuspendLayout();
			this.panel2.SuspendLayout();
			this.wizardPageLicence.SuspendLayout();
			this.wizardPageDownload.SuspendLayout();
			this.downloadPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.statelbl, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.progressBar, 0, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// statelbl
			// 
			resources.ApplyResources(this.statelbl, "statelbl");
			this.statelbl.Name = "statelbl";
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.Name = "progressBar";
			// 
			// wizardDownload
			// 
			this.wizardDownload.Controls.Add(this.wizardPageInfo);
			this.wizardDownload.Controls.Add(this.wizardPageFinish);
			this.wizardDownload.Controls.Add(this.WizardPageInstalling);
			this.wizardDownload.Controls.Add(this.wizardPageLicence);
			this.wizardDownload.Controls.Add(this.wizardPageDownload);
			resources.ApplyResources(this.wizardDownload, "wizardDownload");
			this.wizardDownload.Name = "wizardDownload";
			this.wizardDownload.Pages.AddRange(new Jam.Forms.Wizard.WizardPage[] {
				this.wizardPageInfo,
				this.wizardPageDownload,
				this.wizardPageLicence,
				this.WizardPageInstalling,
				this.wizardPageFinish});
			this.wizardDownload.CloseFromCancel += new CancelEventHandler(this.wizardDownload_CloseFromCancel);
			// 
			// wizardPageInfo
			// 
			this.wizardPageInfo.Controls.Add(this.informationRichTextBox);
			resources.ApplyResources(this.wizardPageInfo, "wizardPageInfo");
			this.wizardPageInfo.IsFinishPage = false;
			this.wizardPageInfo.Name = "wizardPageInfo";
			// 
			// informationRichTextBox
			// 
			resources.ApplyResources(this.informationRichTextBox, "informationRichTextBox");
			this.informationRichTextBox.Name = "informationRichTextBox";
			this.informationRichTextBox.ReadOnly = true;
			// 
			// wizardPageFinish
			// 
			this.wizardPageFinish.Controls.Add(this.finishRichTextBox);
			resources.ApplyResources(this.wizardPageFinish, "wizardPageFinish");
			this.wizardPageFinish.IsFinishPage = true;
			this.wizardPageFinish.Name = "wizardPageFinish";
			this.wizardPageFinish.ShowFromNext += new EventHandler(this.wizardPageFinish_ShowFromNext);
			// 
			// finishRichTextBox
			// 
			resources.ApplyResources(this.finishRichTextBox, "finishRichTextBox");
			this.finishRichTextBox.Name = "finishRichTextBox";
			this.finishRichTextBox.ReadOnly = true;
			// 
			// WizardPageInstalling
			// 
			this.WizardPageInstalling.Controls.Add(this.panel2);
			this.WizardPageInstalling.Controls.Add(this.installInfolbl);
			resources.ApplyResources(this.WizardPageInstalling, "WizardPageInstalling");
			this.WizardPageInstalling.IsFinishPage = false;
			this.WizardPageInstalling.Name = "WizardPageInstalling";
			this.WizardPageInstalling.ShowFromBack += new EventHandler(this.WizardPageInstalling_ShowFromBack);
			this.WizardPageInstalling.ShowFromNext += new EventHandler(this.WizardPageInstalling_ShowFromNext);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.lblInstalling);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// lblInstalling
			// 
			resources.ApplyResources(this.lblInstalling, "lblInstalling");
			this.lblInstalling.Name = "lblInstalling";
			// 
			// installInfolbl
			// 
			resources.ApplyResources(this.installInfolbl, "installInfolbl");
			this.installInfolbl.Name = "installInfolbl";
			// 
			// wizardPageLicence
			// 
			this.wizardPageLicence.Controls.Add(this.eulaRichTextBox);
			this.wizardPageLicence.Controls.Add(this.licenseAcceptChBx);
			resources.ApplyResources(this.wizardPageLicence, "wizardPageLicence");
			this.wizardPageLicence.IsFinishPage = false;
			this.wizardPageLicence.Name = "wizardPageLicence";
			this.wizardPageLicence.ShowFromBack += new EventHandler(this.wizardPageLicence_ShowFromBack);
			this.wizardPageLicence.ShowFromNext += new EventHandler(this.wizardPageLicence_ShowFromNext);
			// 
			// eulaRichTextBox
			// 
			resources.ApplyResources(this.eulaRichTextBox, "eulaRichTextBox");
			this.eulaRichTextBox.Name = "eulaRichTextBox";
			this.eulaRichTextBox.ReadOnly = true;
			// 
			// licenseAcceptChBx
			// 
			resources.ApplyResources(this.licenseAcceptChBx, "licenseAcceptChBx");
			this.licenseAcceptChBx.Name = "licenseAcceptChBx";
			this.licenseAcceptChBx.UseVisualStyleBackColor = true;
			this.licenseAcceptChBx.CheckedChanged += new EventHandler(this.licenseAcceptChBx_CheckedChanged);
			// 
			// wizardPageDownload
			// 
			this.wizardPageDownload.Controls.Add(this.downloadPanel);
			resources.ApplyResources(this.wizardPageDownload, "wizardPageDownload");
			this.wizardPageDownload.IsFinishPage = false;
			this.wizardPageDownload.Name = "wizardPageDownload";
			this.wizardPageDownload.ShowFromBack += new EventHandler(this.wizardPageDownload_ShowFromBack);
			this.wizardPageDownload.ShowFromNext += new EventHandler(this.wizardPageDownload_ShowFromNext);
			// 
			// downloadPanel
			// 
			this.downloadPanel.Controls.Add(this.lblDownloading);
			this.downloadPanel.Controls.Add(this.btnResume);
			this.downloadPanel.Controls.Add(this.btnPause);
			this.downloadPanel.Controls.Add(this.durationValuelbl);
			this.downloadPanel.Controls.Add(this.speedValuelbl);
			this.downloadPanel.Controls.Add(this.receivedMBValuelbl);
			this.downloadPanel.Controls.Add(this.fileSizeValuelbl);
			this.downloadPanel.Controls.Add(this.durationlbl);
			this.downloadPanel.Controls.Add(this.speedlbl);
			this.downloadPanel.Controls.Add(this.receivedMBlbl);
			this.downloadPanel.Controls.Add(this.fileSizelbl);
			resources.ApplyResources(this.downloadPanel, "downloadPanel");
			this.downloadPanel.Name = "downloadPanel";
			// 
			// lblDownloading
			// 
			resources.ApplyResources(this.lblDownloading, "lblDownloading");
			this.lblDownloading.Name = "lblDownloading";
			// 
			// btnResume
			// 
			resources.ApplyResources(this.btnResume, "btnResume");
			this.btnResume.Name = "btnResume";
			this.btnResume.UseVisualStyleBackColor = true;
			this.btnResume.Click += new EventHandler(this.btnResume_Click);
			// 
			// btnPause
			// 
			resources.ApplyResources(this.btnPause, "btnPause");
			this.btnPause.Name = "btnPause";
			this.btnPause.UseVisualStyleBackColor = true;
			this.btnPause.Click += new EventHandler(this.btnPause_Click);
			// 
			// durationValuelbl
			// 
			resources.ApplyResources(this.durationValuelbl, "durationValuelbl");
			this.durationValuelbl.Name = "durationValuelbl";
			// 
			// speedValuelbl
			// 
			resources.ApplyResources(this.speedValuelbl, "speedValuelbl");
			this.speedValuelbl.Name = "speedValuelbl";
			// 
			// receivedMBValuelbl
			// 
			resources.ApplyResources(this.receivedMBValuelbl, "receivedMBValuelbl");
			this.receivedMBValuelbl.Name = "receivedMBValuelbl";
			// 
			// fileSizeValuelbl
			// 
			resources.ApplyResources(this.fileSizeValuelbl, "fileSizeValuelbl");
			this.fileSizeValuelbl.Name = "fileSizeValuelbl";
			// 
			// durationlbl
			// 
			resources.ApplyResources(this.durationlbl, "durationlbl");
			this.durationlbl.Name = "durationlbl";
			// 
			// speedlbl
			// 
			resources.ApplyResources(this.speedlbl, "speedlbl");
			this.speedlbl.Name = "speedlbl";
			// 
			// receivedMBlbl
			// 
			resources.ApplyResources(this.receivedMBlbl, "receivedMBlbl");
			this.receivedMBlbl.Name = "receivedMBlbl";
			// 
			// fileSizelbl
			// 
			resources.ApplyResources(this.fileSizelbl, "fileSizelbl");
			this.fileSizelbl.Name = "fileSizelbl";
			// 
			// DownloadViewer
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.wizardDownload);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Name = "DownloadViewer";
			this.ShowIcon = false;
			this.Load += new EventHandler(this.DownloadViewer_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.wizardDownload.ResumeLayout(false);
			this.wizardPageInfo.ResumeLayout(false);
			this.wizardPageFinish.ResumeLayout(false);
			this.WizardPageInstalling.ResumeLayout(false);
			this.WizardPageInstalling.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.wizardPageLicence.ResumeLayout(false);
			this.wizardPageLicence.PerformLayout();
			this.wizardPageDownload.ResumeLayout(false);
			this.downloadPanel.ResumeLayout(false);
			this.downloadPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
