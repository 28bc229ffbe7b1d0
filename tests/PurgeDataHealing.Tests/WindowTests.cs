/*
 * Checks the main and settings windows and the helpers behind them. Private controls and handlers
 * are reached by name through Driver.Get, Field and Invoke. Driver.AnswerBoxes dismisses any
 * message box that a step raises. The tests cover the values saved before start, Start enablement,
 * settings saved on OK and kept on Cancel, recovery after a refused start or a failed sign-in,
 * help topics, the folder write check and each LoginManager result.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServicesTools;
using Xunit;

namespace PurgeDataHealing.Tests
{
    public class WindowTests
    {
        [Fact]
        public void MainWindowOpensWithSavedValuesAndStartNeedsEveryField()
        {
            using (Driver d = new Driver())
            {
                Assert.Equal("administrator", d.Get<TextBox>("txtUser").Text);
                Assert.Equal("localhost", d.Get<TextBox>("txtServer").Text);
                Assert.Equal("vault", d.Get<TextBox>("txtVault").Text);
                Assert.Equal("$", d.Get<TextBox>("txtPath").Text);
                Button start = d.Get<Button>("btnStart");
                Assert.True(start.Enabled);
                // Emptying any one required field disables Start, and restoring it enables Start
                // again.
                foreach (string box in new[] { "txtUser", "txtServer", "txtVault", "txtPath" })
                {
                    TextBox text = d.Get<TextBox>(box);
                    string old = text.Text;
                    text.Text = string.Empty;
                    Assert.False(start.Enabled);
                    text.Text = old;
                    Assert.True(start.Enabled);
                }
            }
        }

        [Fact]
        public void SettingsShowDocumentsForEmptyFoldersSaveOnOkAndKeepOnCancel()
        {
            // The Personal special folder is the user's documents folder, which empty directory
            // settings show.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string folder = Driver.TempDir();
            using (SettingsWindow settings = new SettingsWindow())
            {
                settings.Show();
                foreach (string box in new[] { "txtConfigurationFileDirectory", "txtLogFileDirectory", "txtOutputDirectory" })
                {
                    Assert.Equal(documents, Driver.Field<TextBox>(settings, box).Text);
                    Driver.Field<TextBox>(settings, box).Text = folder;
                }
                Driver.Field<TextBox>(settings, "txtProject").Text = "$/Designs/Designs.ipj";
                // The OK handler writes the boxes into Settings.Default, which the asserts after
                // the using block read.
                Driver.Invoke(settings, "btnOK_Click", null, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, settings.DialogResult);
            }
            Assert.Equal(folder, Settings.Default.OutputDirectory);
            Assert.Equal(folder, Settings.Default.LogFileDirectory);
            Assert.Equal("$/Designs/Designs.ipj", Settings.Default.InventorProjectFile);

            // The window opens with a non-default output folder; Cancel must leave both the
            // property and the saved value unchanged even though the box was edited.
            using (SettingsWindow settings = new SettingsWindow { OutputDirectory = folder })
            {
                settings.Show();
                Driver.Field<TextBox>(settings, "txtOutputDirectory").Text = documents;
                Driver.Invoke(settings, "btnCancel_Click", null, EventArgs.Empty);
                Assert.Equal(DialogResult.Cancel, settings.DialogResult);
                Assert.Equal(folder, settings.OutputDirectory);
            }
            Assert.Equal(folder, Settings.Default.OutputDirectory);
        }

        [Fact]
        public void ARefusedStartOrAFailedSignInLeavesTheFieldsToBeChangedAndStartedAgain()
        {
            using (Driver d = new Driver(TestData.Header))
            {
                TextBox[] fields = new[] { "txtUser", "txtPassword", "txtServer", "txtVault", "txtPath" }.Select(d.Get<TextBox>).ToArray();
                TextBox server = d.Get<TextBox>("txtServer");
                Button start = d.Get<Button>("btnStart");

                // The configuration file cannot be read: the start is refused.
                File.Move(d.ConfigFile, d.ConfigFile + ".old");
                // With the configuration file moved away, Start is refused and every field stays
                // editable.
                Driver.AnswerBoxes(d.Start);
                Assert.All(fields, f => Assert.False(f.ReadOnly));
                File.Move(d.ConfigFile + ".old", d.ConfigFile);

                server.Text = "nohost.invalid";
                d.Start();
                // A started scan locks every field.
                Assert.All(fields, f => Assert.True(f.ReadOnly));
                DoWorkEventArgs work = d.Work(true);
                // The sign-in to an unknown host fails, and its result passed to the completion
                // handler unlocks the fields.
                Driver.AnswerBoxes(() => d.Call("backgroundWorker1_RunWorkerCompleted", d.Worker, new RunWorkerCompletedEventArgs(work.Result, null, false)));
                Assert.All(fields, f => Assert.False(f.ReadOnly));
                // Start enablement still follows the fields after a failed run.
                server.Text = string.Empty;
                Assert.False(start.Enabled);
                server.Text = "localhost";
                Assert.True(start.Enabled);
            }
        }

        [Fact]
        public void HelpShowsTheTopicOfEachWindow()
        {
            using (MainWindow main = new MainWindow())
            using (SettingsWindow settings = new SettingsWindow())
            {
                // Each help provider's Tag holds a key that Util.HelpText turns into that window's
                // topic.
                Assert.Equal(AppResources.ID_PURGEUTILITY_MAIN, Util.HelpText(Driver.Field<HelpProvider>(main, "helpProvider").Tag.ToString()));
                Assert.Equal(AppResources.ID_PURGEUTILITY_SETTINGS, Util.HelpText(Driver.Field<HelpProvider>(settings, "helpProvider").Tag.ToString()));
            }
        }

        [Fact]
        public void FolderCheckPassesOnlyAnExistingWritableFolder()
        {
            string folder = Driver.TempDir();
            Assert.True(DirectoryUtil.HasWritePermissionOnDir(folder));
            // The write check leaves nothing behind in the folder it tested.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            Assert.False(DirectoryUtil.HasWritePermissionOnDir(Path.Combine(folder, "missing")));
        }

        [Fact]
        public void SignInGivesItsOwnResultForEachFault()
        {
            string dir = Driver.TempDir();
            Driver.UseStore(dir, "localhost", TestData.Header);
            // Port 1 reports an older product version and port 2 a different service pack from the
            // header's 20.0.100; neither store has a vault named "vault".
            Driver.UseStore(dir, "localhost:1", "user|administrator||Administrator\nproduct|Vault|15.0.0\n");
            Driver.UseStore(dir, "localhost:2", "user|administrator||Administrator\nproduct|Vault|20.5.0\n");
            LoginManager login = new LoginManager();
            WebServiceManager manager;

            Assert.Equal(LoginManager.LoginResult.Success, login.Login("localhost", "vault", "administrator", "", out manager));
            Assert.NotNull(manager);
            Assert.Equal(LoginManager.LoginResult.InvalidServer, login.Login("nohost.invalid", "vault", "administrator", "", out manager));
            // An unregistered port, a non-numeric port and a malformed address all count as an
            // invalid server.
            Assert.Equal(LoginManager.LoginResult.InvalidServer, login.Login("localhost:3", "vault", "administrator", "", out manager));
            Assert.Equal(LoginManager.LoginResult.InvalidServer, login.Login("localhost:abc", "vault", "administrator", "", out manager));
            Assert.Equal(LoginManager.LoginResult.InvalidServer, login.Login("http://[localhost", "vault", "administrator", "", out manager));
            Assert.Equal(LoginManager.LoginResult.InvalidVault, login.Login("localhost", "other", "administrator", "", out manager));
            Assert.Equal(LoginManager.LoginResult.InvalidCredential, login.Login("localhost", "vault", "administrator", "wrong", out manager));
            // A failed sign-in hands back no manager.
            Assert.Null(manager);
            Assert.Equal(LoginManager.LoginResult.IncompatibleServer, login.Login("localhost:1", "vault", "administrator", "", out manager));
            Assert.Equal(LoginManager.LoginResult.InCompatibleServicePack, login.Login("localhost:2", "vault", "administrator", "", out manager));
            // The viewer account signs in correctly, but its role is Consumer, not Administrator.
            Assert.Equal(LoginManager.LoginResult.NotAdministrator, login.Login("localhost", "vault", "viewer", "viewer", out manager));
        }
    }
}
