/*
 * Tests the scan's stop, resume and retry behaviour and the clean-up on close by driving the
 * window's own handlers through Driver against small vaults built from TestData pieces. Each test
 * calls Start and then Work, where true begins a new scan and false resumes a stopped one or
 * retries the listed failed versions. It then reads the window's private lists to check the
 * results. Where a real worker would raise its completion event, the tests call
 * backgroundWorker1_RunWorkerCompleted themselves, passing the cancelled flag the run ended with.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServicesTools;
using PurgeDataHealing.DataModels;
using Xunit;
using File = Autodesk.Connectivity.WebServices.File;

namespace PurgeDataHealing.Tests
{
    public class ScanControlTests
    {
        // Two folders, each with an assembly that misses one reference and a part.
        private const string TwoFolders = TestData.Header + "folder|$/Designs/A\nfolder|$/Designs/B\n";
        private static readonly string TwoFoldersVault = TwoFolders +
            TestData.Assembly(10, "$/Designs/A", "A.iam", "MissingA.ipt") + TestData.File(11, "$/Designs/A", "A1.ipt") + "> CADDOC\n" +
            TestData.Assembly(20, "$/Designs/B", "B.iam", "MissingB.ipt") + TestData.File(21, "$/Designs/B", "B1.ipt") + "> CADDOC\n";

        /// <summary>
        /// The stop is asked for on the first progress report above zero that comes from the given
        /// folder. The test then checks that the work ended cancelled and calls the completed
        /// handler with cancelled true, as the worker would after a stop.
        /// </summary>
        private static void StopAfterFirstFileOf(Driver d, string folder)
        {
            DoWorkEventArgs work = d.Work(true, p =>
            {
                ProgressUserState state = (ProgressUserState)p.UserState;
                if (p.ProgressPercentage > 0 && state.ParentFolder.FullName == folder)
                    d.Worker.CancelAsync();
            });
            Assert.True(work.Cancel);
            d.Call("backgroundWorker1_RunWorkerCompleted", d.Worker, new RunWorkerCompletedEventArgs(null, null, true));
        }

        /// <summary>
        /// The child names are sorted so that the comparisons do not depend on the order in which
        /// folders and files were scanned.
        /// </summary>
        private static string[] Missing(Driver d)
        {
            return d.Get<List<ReferenceRecord>>("m_ReferenceRecords").Select(r => r.ChildFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void StopHaltsBetweenFilesAndResumeSkipsFinishedFolders()
        {
            using (Driver d = new Driver(TwoFoldersVault))
            {
                d.Start();
                StopAfterFirstFileOf(d, "$/Designs/B");
                Assert.Equal(AppResources.ButtonResumeText, d.Get<Button>("btnStart").Text);
                Assert.Equal(new[] { "/W/MissingA.ipt" }, Missing(d));
                Assert.Equal(3, d.Get<List<File>>("m_ProcessedFiles").Count);

                d.Start();
                // Because Work gets false, it resumes the stopped scan rather than starting a new
                // one, and this time it runs to the end without a stop.
                Assert.False(d.Work(false).Cancel);
                Assert.Equal(new[] { "/W/MissingA.ipt", "/W/MissingB.ipt" }, Missing(d));
                // A is not visited again; B starts again from its first file.
                Assert.Equal(new[] { "A.iam", "A1.ipt", "B.iam", "B.iam", "B1.ipt" },
                    d.Get<List<File>>("m_ProcessedFiles").Select(f => f.Name).Where(n => n != "Designs.ipj").OrderBy(n => n));
            }
        }

        [Fact]
        public void FailedVersionsAreListedAndRetryRunsOnlyThemKeepingWhatFailsAgain()
        {
            // Broken.iam's content is not a CAD document, so reading it fails and its version goes
            // into m_FileVersionErrors, while Good.iam is read and its missing reference is
            // recorded.
            string vault = TestData.Header + TestData.Assembly(10, "$/Designs", "Good.iam", "Missing.ipt") +
                TestData.File(20, "$/Designs", "Broken.iam") + "> not a CAD document\n";
            using (Driver d = new Driver(vault))
            {
                d.Start();
                d.Work(true);
                List<FileVersionError> errors = d.Get<List<FileVersionError>>("m_FileVersionErrors");
                Assert.Equal("Broken.iam", Assert.Single(errors).FileName);

                // The dialog starts with its list hidden. The expand handler shows it, with one
                // line per failed version giving its path, name and version number.
                using (ErrorFilesDlg dialog = new ErrorFilesDlg { FileVersionErrors = errors })
                {
                    dialog.Show();
                    ListBox list = Driver.Field<ListBox>(dialog, "listErrorFiles");
                    Assert.False(list.Visible);
                    Driver.Invoke(dialog, "buttonExpand_Click", null, EventArgs.Empty);
                    Assert.True(list.Visible);
                    Assert.Equal("$/Designs/Broken.iam (version 1)", Assert.Single(list.Items.Cast<string>()));
                }

                // As if the good assembly had failed too: the retry takes both and nothing else.
                ReferenceRecord found = Assert.Single(d.Get<List<ReferenceRecord>>("m_ReferenceRecords"));
                // The entry is inserted at the front and built from the found record's parent
                // version and folder, so the retry gets the same File and Folder the scan used.
                errors.Insert(0, new FileVersionError { FilePath = "$/Designs", FileName = "Good.iam", Version = 1, FileVersion = found.ParentFileVersion, ParentFolder = found.ParentFolder });
                d.Work(false);
                Assert.Equal("Broken.iam", Assert.Single(d.Get<List<FileVersionError>>("m_FileVersionErrors")).FileName);
                // Good.iam leaves the error list because it succeeded this time, and its missing
                // reference is now recorded twice: once from the scan and once from the retry.
                Assert.Equal(new[] { "/W/Missing.ipt", "/W/Missing.ipt" }, Missing(d));

                // The vault no longer answers: the version stays listed for another retry.
                d.Set("m_serviceManager", new WebServiceManager(new AnonymousCredentials("localhost")));
                // The anonymous manager has no store behind it, so every call the retry makes to
                // the document services throws.
                d.Work(false);
                Assert.Equal("Broken.iam", Assert.Single(d.Get<List<FileVersionError>>("m_FileVersionErrors")).FileName);

                // A stop, as closing asks for, ends the retry as stopped with the version listed.
                Assert.True(d.Work(false, p => d.Worker.CancelAsync()).Cancel);
                Assert.Equal("Broken.iam", Assert.Single(d.Get<List<FileVersionError>>("m_FileVersionErrors")).FileName);
            }
        }

        [Fact]
        public void TwentyFiveFailedVersionsOfAFileStopTheScanButARetryGoesThroughEveryVersion()
        {
            string vault = TestData.Header + "folder|$/Designs/A\n";
            for (int v = 1; v <= 30; v++)
                vault += string.Format("file|{0}|100|$/Designs/A|Broken.ipt|{1}|Broken.ipt|2024-01-{1:00} 10:00:00|{0}|30|false\n> garbage\n", 100 + v, v);
            vault += TestData.File(200, "$/Designs", "Later.ipt") + "> CADDOC\n";
            using (Driver d = new Driver(vault))
            {
                d.Start();
                d.Work(true);
                // The scan stops after 25 failures in a row, so the last five versions are never
                // listed, and no file, Later.ipt included, counts as processed.
                Assert.Equal(25, d.Get<List<FileVersionError>>("m_FileVersionErrors").Count);
                Assert.Equal(25, d.Get<int>("m_consecutiveErrors"));
                Assert.Empty(d.Get<List<File>>("m_ProcessedFiles"));
            }

            // 30 unreadable files: each retried version counts on its own, so all fail again.
            vault = TestData.Header + "file|300|300|$|A.iam|1|A.iam|2024-01-10 10:00:00|300|2|false\n> CADDOC\n> ref|/W/Gone.ipt|1|||native\n" +
                "file|301|300|$|A.iam|2|A.iam|2024-02-01 10:00:00|301|2|false\n> CADDOC\n> ref|/W/Gone.ipt|1|||native\n";
            for (int i = 0; i < 30; i++)
                vault += TestData.File(100 + i, "$/Designs", "P" + i + ".ipt") + "> garbage\n";
            using (Driver d = new Driver(vault))
            {
                d.Start();
                d.Work(true);
                Assert.Equal(30, d.Get<List<FileVersionError>>("m_FileVersionErrors").Count);
                // The retry reads each listed version again. Every one fails again and stays
                // listed, in the same order, P0 to P29.
                d.Work(false);
                Assert.Equal(Enumerable.Range(0, 30).Select(i => "P" + i + ".ipt"),
                    d.Get<List<FileVersionError>>("m_FileVersionErrors").Select(f => f.FileName));

                // The vault stops answering during a retry: 25 failures in a row stop it with every
                // version still listed, and Resume then reads every kept version again.
                d.Set("m_serviceManager", new WebServiceManager(new AnonymousCredentials("localhost")));
                // This time every version fails on the vault call rather than on its content, and
                // the stop after 25 failures in a row leaves all 30 listed.
                d.Work(false);
                Assert.Equal(30, d.Get<List<FileVersionError>>("m_FileVersionErrors").Count);
                // The completed handler is called as not cancelled, and AnswerBoxes closes the box
                // it shows.
                Driver.AnswerBoxes(() => d.Call("backgroundWorker1_RunWorkerCompleted", d.Worker, new RunWorkerCompletedEventArgs(null, null, false)));
                d.Start();
                d.Work(false);
                Assert.Equal(Enumerable.Repeat("/W/Gone.ipt", 4), Missing(d));
            }
        }

        [Fact]
        public void AnErrorInTheBackgroundWorkEndsTheScanWithItsMessage()
        {
            // A vault with only the header gives a quick run, after which the error is handed to
            // the completed handler the way a failed worker would report it.
            using (Driver d = new Driver(TestData.Header))
            {
                d.Start();
                d.Work(true);
                Driver.AnswerBoxes(() => d.Call("backgroundWorker1_RunWorkerCompleted", d.Worker,
                    new RunWorkerCompletedEventArgs(null, new IOException("The disk is full."), false)));
                // The scan has ended, so Start is enabled again and the error's message has
                // reached the log.
                Assert.True(d.Get<Button>("btnStart").Enabled);
                Assert.Contains("The disk is full.", d.Log());
            }
        }

        [Fact]
        public void ClosingAfterAStopWritesTheRecordsRestoresTheProjectAndDeletesTheDownloads()
        {
            string previous = Path.Combine(Driver.TempDir(), "Previous.ipj");
            System.IO.File.WriteAllText(previous, "CADPROJECT\n");
            // A previous project file is set on ApprenticeServerComponentClass first, so the test
            // can check afterwards that closing puts it back.
            new Inventor.ApprenticeServerComponentClass().FileLocations.FileLocationsFile = previous;
            using (Driver d = new Driver(TwoFoldersVault))
            {
                d.Start();
                StopAfterFirstFileOf(d, "$/Designs/B");
                // Starting the scan kept the project file that was active before it, so closing
                // can restore that file.
                Assert.Equal(previous, d.Get<string>("m_oldInventorProjectFile"));
                string downloads = d.Get<string>("m_localDir");
                Assert.True(Directory.Exists(downloads));

                // The form's closed handler is called directly. It writes the stopped scan's
                // records to the output file, where the rows after the first hold only
                // MissingA.ipt, and it also deletes the download folder and restores the previous
                // project file.
                d.Call("MainWindow_FormClosed", d.Window, new FormClosedEventArgs(CloseReason.UserClosing));
                Assert.Equal(new[] { "MissingA.ipt" }, d.Rows().Skip(1).Select(r => (string)r.Element("Ref_In_File")));
                Assert.False(Directory.Exists(downloads));
                using (Apprentice apprentice = new Apprentice())
                    Assert.Equal(previous, apprentice.ProjectFile);
            }
        }
    }
}
