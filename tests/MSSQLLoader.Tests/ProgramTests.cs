/*
 * Runs the MSSQLLoader command line in silent mode and its wizard, and checks the exit codes
 * against FailState and the instances against InstanceStore. Each test works inside a Sandbox,
 * which gives unique instance names from a prefix, runs the loader with the given arguments and
 * returns its exit code, and exposes the firewall rules written and the error output. Install and
 * uninstall are checked by the exit code and by whether the instance exists afterwards. The wizard
 * test opens DownloadViewer for real and drives its Cancel button.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Jam.Forms.Wizard;
using ManageMSSQLDatabase;
using Microsoft.SqlServer.Management.Smo;
using MSSQLLoader;
using Xunit;
using Loader = global::MSSQLLoader.MSSQLLoader;

namespace MSSQLLoaderTests
{
    public class ProgramTests
    {
        // Under Mono, ControlMSSQL's ServiceController throws, so the check after setup reports
        // InstallAll and the install ends as InstalationFailed (2) after setup and firewall.
        [Fact]
        public void SilentInstall_RunsSetupAndFirewall()
        {
            using (Sandbox box = new Sandbox())
            {
                string instance = box.Name("I");
                // The exit code reports a failure, yet the instance was created, because the
                // failure comes only from the check after setup.
                Assert.Equal((int)FailState.InstalationFailed, box.Loader("/Install", "/Instance", instance, "/Password", "Pw1!", "/silent"));
                Assert.True(InstanceStore.InstanceExists(instance));
                string[] rules = box.FirewallRules();
                // Three rules are expected, and the first allows inbound traffic to a program
                // under a rule named after the instance.
                Assert.Equal(3, rules.Length);
                Assert.Contains("name=MSSQL" + instance + " dir=in action=allow program=", rules[0]);
            }
            // Without the setup the download is tried; its failure is the exit code, not a crash.
            using (Sandbox box = new Sandbox(false))
            {
                Assert.Equal((int)FailState.DownloadFailed, box.Loader("/Install", "/Instance", box.Name("O"), "/Password", "Pw1!", "/silent"));
                // "Unhandled" in the error output would mean the download failure escaped as an
                // exception instead of becoming the exit code.
                Assert.DoesNotContain("Unhandled", box.Error);
            }
        }

        [Fact]
        public void SilentUninstall_RemovesTheInstance()
        {
            using (Sandbox box = new Sandbox())
            {
                string instance = box.Name("U");
                InstanceStore.CreateInstance(instance, "Pw1!");
                // Before the setup has started there is nothing to stop.
                new Loader(instance, true).Uninstall.Stop();
                // Switches are matched regardless of case, as "/uninstall" and "/INSTANCE" show.
                Assert.Equal(0, box.Loader("/uninstall", "/INSTANCE", instance, "/silent"));
                Assert.False(InstanceStore.InstanceExists(instance));
            }
        }

        [Theory]
        [InlineData("/Uninstall", "/silent")]
        [InlineData("/silent")]
        public void WithoutInstanceOrSwitch_ExitsWrongParameter(params string[] pArgs)
        {
            using (Sandbox box = new Sandbox())
                Assert.Equal((int)FailState.WrongParameter, box.Loader(pArgs));
        }

        // Installing escapes quotes and backslashes for the setup; Uninstalling drops quotes.
        [Fact]
        public void SetupArguments_KeepNameAndPassword_UninstallDropsQuotes()
        {
            using (Sandbox box = new Sandbox())
            {
                // The name and password hold a quote, a space and a trailing backslash, the
                // characters that change meaning on a command line, where a backslash before a
                // quote escapes it.
                string instance = box.Name("Q\"T \\"), password = "p\"w\\ x\\";
                Assert.Equal(2, box.Loader("/Install", "/Instance", instance, "/Password", password, "/silent"));
                ManageDatabase database = new ManageDatabase();
                // Logging in as sa with the unchanged password shows that the setup received it
                // intact through the escaping.
                Assert.True(database.ConnectWithMSSQLAuthentication(Environment.MachineName + "\\" + instance, "sa", password));
                database.DisconnectFromDatabaseInstance();

                string plain = box.Name("D");
                InstanceStore.CreateInstance(plain, "Pw1!");
                // A quote inserted after the first character, as in D"…, must still uninstall the
                // plain instance, which shows that quotes are dropped from the name.
                Assert.Equal(0, box.Loader("/Uninstall", "/Instance", plain.Insert(1, "\""), "/silent"));
                Assert.False(InstanceStore.InstanceExists(plain));
            }
        }

        // Needs X (xvfb-run) and MONO_IOMAP=all: the texts are read from mssqlinstall\ in the
        // working directory.
        [Fact]
        public void Wizard_ShowsItsPagesAndTexts_AndCancelEnds()
        {
            // The wizard's texts are read relative to the working directory, so it must point to
            // the sandbox folder.
            Environment.CurrentDirectory = Sandbox.Dir;
            Loader loader = new Loader("W" + Guid.NewGuid().ToString("N").Substring(0, 10), "Pw1!", false);
            using (DownloadViewer viewer = new DownloadViewer(loader))
            {
                viewer.Show();
                // Lets pending messages run, including the layout in which the Wizard shows its
                // first page.
                Application.DoEvents();
                Wizard wizard = viewer.Controls.OfType<Wizard>().Single();
                Assert.Equal(new[] { "Information", "Download", "Licence", "Installing", "Finish" }, wizard.Pages.Select(p => p.Text));
                Assert.True(wizard.Pages[0].Visible);
                // Pages 0, 2 and 4 are Information, Licence and Finish, and each must hold exactly
                // one RichTextBox with text.
                foreach (int page in new[] { 0, 2, 4 })
                    Assert.NotEmpty(wizard.Pages[page].Controls.OfType<RichTextBox>().Single().Text.Trim());

                // Cancel must close the form, and for a form opened with Show, closing also
                // disposes it. It must also leave the loader in DownloadFailed.
                wizard.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
                Assert.Equal(FailState.DownloadFailed, loader.State);
                Assert.True(viewer.IsDisposed);
            }
        }
    }
}
