/*
 * Collects a server, vault, user, password and vault folder path, then scans every file below that
 * folder on a BackgroundWorker. Each file is handed to pluggable check-reference handlers, which
 * download its versions, find missing references and propose matches; the results are written to
 * an XML report. A new scan runs btnStart_Click, ScanStarted, SearchAndMatchReferences and
 * DoWork(true). DoWork then calls GatherFilesInFolder to build the folder maps, and
 * TraverseFilesInFolder, which calls ProcessOneFile for each file. The worker and the UI share the
 * folder maps, m_FileVersionErrors, m_ReferenceRecords, m_consecutiveErrors and the scan flags.
 * ProgressChanged and RunWorkerCompleted update the UI; the latter can resume a stopped scan or
 * retry failed versions, in both cases by calling DoWork(false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using System.Diagnostics;
using PurgeDataHealing.DataModels;
using PurgeDataHealing;
using PurgeDataHealing.PurgeExceptions;

namespace PurgeDataHealing
{
    public partial class MainWindow : Form
    {
        #region Class Members
        /// <summary>
        /// Connection fields start from the saved settings. The constructor copies them into the
        /// text boxes, and the TextChanged handlers keep them in step with what the user types
        /// afterwards.
        /// </summary>
        private string m_user = Settings.Default.User;
        /// <summary>
        /// The password always starts empty and PersistSettings never saves it, so it must be typed
        /// in every session.
        /// </summary>
        private string m_password = string.Empty;
        private string m_server = Settings.Default.Server;
        private string m_vault = Settings.Default.Vault;
        private string m_path = Settings.Default.Path;
        /// <summary>
        /// An empty value means no project file is used; ScanStarted then asks the user whether to
        /// continue without one.
        /// </summary>
        private string m_InventorProjectFile = Settings.Default.InventorProjectFile;
        private string m_configFileDirectory = Settings.Default.ConfigurationFileDirectory;
        private string m_logFileDirectory = Settings.Default.LogFileDirectory;
        private string m_outputDirectory = Settings.Default.OutputDirectory;
        /// <summary>
        /// Receives the previous project file setting from
        /// FileUtil.DownloadAndFixupInventorProjectFile. ScanCompleted and MainWindow_FormClosed
        /// hand it back to FileUtil.SetOldInventorProjectFile; FormClosed skips that call while the
        /// field is null.
        /// </summary>
        private string m_oldInventorProjectFile;
        /// <summary>
        /// A GUID-named folder made by CreateLocalDir before each new scan. Handlers get it as
        /// their physical vault root, and DeleteLocalDir removes it with everything inside.
        /// </summary>
        private string m_localDir;
        /// <summary>
        /// GatherFilesInFolder adds the count of every non-empty folder to this total; ScanStarted
        /// resets it to zero.
        /// </summary>
        private int m_NumberOfFiles;

        //private fields
        private Dictionary<Autodesk.Connectivity.WebServices.Folder, Autodesk.Connectivity.WebServices.File[]> mapFolderToFiles =
            new Dictionary<Autodesk.Connectivity.WebServices.Folder, Autodesk.Connectivity.WebServices.File[]>();
        /// <summary>
        /// Like mapFolderToFiles, which only gets an entry for folders with at least one file, this
        /// map only gets an entry for folders with at least one subfolder, so readers use
        /// TryGetValue. Lookups work because traversal reuses the same Folder instances that
        /// GatherFilesInFolder stored.
        /// </summary>
        private Dictionary<Autodesk.Connectivity.WebServices.Folder, Autodesk.Connectivity.WebServices.Folder[]> mapFolderToSubFolders =
            new Dictionary<Autodesk.Connectivity.WebServices.Folder, Autodesk.Connectivity.WebServices.Folder[]>();
        /// <summary>
        /// GatherFilesInFolder sets every folder it visits to false, and TraverseFilesInFolder sets
        /// a folder to true only after all its files are done. A resumed scan uses this flag to
        /// skip finished subfolders.
        /// </summary>
        private Dictionary<Autodesk.Connectivity.WebServices.Folder, bool> mapFolderToProcessed =
            new Dictionary<Autodesk.Connectivity.WebServices.Folder, bool>();
        /// <summary>
        /// Child-to-parent links recorded during gathering; the start folder is mapped to itself.
        /// </summary>
        private Dictionary<Autodesk.Connectivity.WebServices.Folder, Autodesk.Connectivity.WebServices.Folder> mapFolderToParentFolder =
            new Dictionary<Autodesk.Connectivity.WebServices.Folder, Autodesk.Connectivity.WebServices.Folder>();
        /// <summary>
        /// Opened per new scan in DoWork. It is closed by ScanCompleted, by ScanStopped when the
        /// app is closing, and by MainWindow_FormClosed.
        /// </summary>
        private LogWriter m_logWriter = new LogWriter();
        /// <summary>
        /// Set by DoWork after a login, then disposed and set to null by ScanCompleted.
        /// </summary>
        private Autodesk.Connectivity.WebServicesTools.WebServiceManager m_serviceManager;
        private ExtHandlerMgr m_ExtHandlerManager;
        /// <summary>
        /// Counts every failure in the current pass. It is reset by ScanStarted, by the start of a
        /// retry pass and by ScanCompleted. A normal completion counts as a clean success only when
        /// this is zero and m_FileVersionErrors is empty.
        /// </summary>
        private int m_errorCount;
        /// <summary>
        /// Grows by one for each failure and returns to zero after a handler gets through a whole
        /// file. Reaching 25 ends the current pass and puts the form into the stopped state.
        /// </summary>
        private int m_consecutiveErrors;
        /// <summary>
        /// InitializeComponent creates this worker with progress reporting and cancellation support
        /// and wires up its three events.
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Versions that failed during processing. A scan appends to this list; a retry pass
        /// replaces it with whatever failed again, plus any entries it did not reach.
        /// </summary>
        private List<FileVersionError> m_FileVersionErrors = new List<FileVersionError>();
        /// <summary>
        /// The folder the traversal most recently entered. Stop and resume messages name this
        /// folder.
        /// </summary>
        private Autodesk.Connectivity.WebServices.Folder m_currentFolder;
        /// <summary>
        /// The root of the scan, resolved from m_path by GetFolderByPath. Both new and resumed
        /// traversals start here, and ScanCompleted clears it.
        /// </summary>
        private Autodesk.Connectivity.WebServices.Folder m_startFolder;
        /// <summary>
        /// Grows by one for each file version that had at least one missing reference. All
        /// ReferenceRecords made for that version share this value as their ParentId.
        /// </summary>
        private int m_parentId;
        /// <summary>
        /// Records are copied in here only when a folder (or a retry pass) finishes without an
        /// early return. GenerateOutputFile writes out everything collected here.
        /// </summary>
        private List<ReferenceRecord> m_ReferenceRecords = new List<ReferenceRecord>();
        private LoginManager m_loginManager = new LoginManager();
        /// <summary>
        /// Holds files that were processed outside retry mode. ProcessOneFile checks it by MasterId
        /// so that an assembly reached through a drawing is not processed twice.
        /// </summary>
        private List<Autodesk.Connectivity.WebServices.File> m_ProcessedFiles = new List<Autodesk.Connectivity.WebServices.File>();
        /// <summary>
        /// Loaded from the preferences file by ScanStarted. It supplies the property names, the
        /// download directory and the ScannedFolders history, and is saved again when a pass
        /// completes normally.
        /// </summary>
        private UserConfiguration m_UserConfiguration;
        /// <summary>
        /// Set when a scan starts and formatted to the minute in both the log and the output file
        /// names, so two scans of the same server and vault in the same minute get the same names.
        /// </summary>
        private DateTime m_StartTime;
        /// <summary>
        /// True from the start of DoWork until RunWorkerCompleted; MainWindow_FormClosing uses it
        /// to stop the form closing under a running worker.
        /// </summary>
        private bool m_scanInProgress;
        /// <summary>
        /// btnStop_Click ignores a confirmed stop while this is true.
        /// </summary>
        private bool m_bScanSuccess;
        /// <summary>
        /// Set by ScanStopped. It makes the next Start click resume the scan rather than start a
        /// new one, and DoWork clears it when the resume begins.
        /// </summary>
        private bool m_bScanStopped;
        /// <summary>
        /// Set on every worker completion and cleared only when a scan failed to start. While it is
        /// set, UpdateButtons can disable Start but never enable it.
        /// </summary>
        private bool m_bScanFinished;
        /// <summary>
        /// Set when the user confirms closing during a scan, so that ScanStopped closes the form
        /// once the worker has wound down.
        /// </summary>
        private bool m_closeApp;
        /// <summary>
        /// User-defined property definitions keyed by id, built from the configured names. While it
        /// is null, no properties are collected; it is also passed to the output writer.
        /// </summary>
        private Dictionary<long, Autodesk.Connectivity.WebServices.PropDef> mapIdToPropDef;
        /// <summary>
        /// One settings dialog instance, reused for every Settings click and enabled or disabled
        /// through SetOkBtnState.
        /// </summary>
        private SettingsWindow m_settingsWnd = new SettingsWindow();
        /// <summary>
        /// Passed to FileUtil.GetFilterdFileVersions to pick between every version of a file and a
        /// filtered set.
        /// </summary>
        private bool m_ProcessAllVersions;

        /// <summary>
        /// True only during a retry pass. ProcessOneFile then treats the file it is given as the
        /// single version to check and leaves m_ProcessedFiles alone. ProgressChanged sizes the bar
        /// by the error list instead of the folder.
        /// </summary>
        private bool m_bProcessingErrorFiles;
        #endregion

        #region constructor
        public MainWindow()
        {
            // Must run first, because the assignments below and the event wiring need the controls
            // it creates.
            InitializeComponent();
            // Mono raises no HelpRequested for F1, so the key itself asks for the help.
            this.KeyPreview = true;
            // The lambda passes null HelpEventArgs; MainWindow_HelpRequested never reads the
            // argument, so the call works.
            this.KeyDown += (sender, e) => { if (e.KeyCode == Keys.F1) { e.Handled = true; MainWindow_HelpRequested(this, null); } };
            
            // Each assignment that changes a box's text raises its TextChanged handler. The
            // handler stores the same value back into the field and calls UpdateButtons, so Start
            // is enabled at startup when all required saved values are present.
            this.txtUser.Text = m_user;
            this.txtPassword.Text = m_password;
            this.txtServer.Text = m_server;
            this.txtVault.Text = m_vault;
            this.txtPath.Text = m_path;

            // The manager that supplies the check-reference handlers ProcessOneFile asks for by
            // file name.
            m_ExtHandlerManager = new ExtHandlerMgr();
            // Makes Debug output flush after every write.
            Debug.AutoFlush = true;
        }
        #endregion constructor


        #region Form Events
        private void MainWindow_Load(object sender, EventArgs e)
        {
            // Loaded here rather than in a field initializer. btnSetting_Click later writes this
            // field back into the setting when the dialog is cancelled.
            m_ProcessAllVersions = Settings.Default.ProcessAllVersions;

            // Fallbacks are used only for directories whose setting is empty. The config directory
            // falls back to the executable's folder; output and logs fall back to My Documents.
            // The next PersistSettings saves these values.
            string asmLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string docPlace = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(m_configFileDirectory))
                m_configFileDirectory = asmLocation;
            if (string.IsNullOrEmpty(m_outputDirectory))
                m_outputDirectory = docPlace;
            if (string.IsNullOrEmpty(m_logFileDirectory))
                m_logFileDirectory = docPlace;
            // The caption comes from the resources, replacing the one applied by
            // InitializeComponent.
            this.Text = AppResources.MainWindowCaption;
        }

        #region Traversal of Folders
        /// <summary>
        /// Mirrors a vault folder under m_localDir by trimming leading '$', '/' and '\' and turning
        /// '/' into '\'. For example, "$/Designs/Parts" becomes "Designs\Parts". The progress bar's
        /// Maximum must leave room for one step per file.
        /// </summary>
        private void DownloadFileVersions(Autodesk.Connectivity.WebServices.Folder parentFolder,
            Autodesk.Connectivity.WebServices.File[] files,
            Autodesk.Connectivity.WebServicesTools.WebServiceManager serviceManager)
        {
            string saveDir = Path.Combine(m_localDir, parentFolder.FullName.TrimStart(new char[] { '$', '/', '\\' }).Replace("/", "\\"));
            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }
            foreach (Autodesk.Connectivity.WebServices.File file in files)
            {
                DownloadFileInParts(file, serviceManager.DocumentService, saveDir);
                this.progressBar1.Value += 1;
            }
        }

        /// <summary>
        /// Downloads a file in chunks of at most 51380224 bytes, asking for [offset, end) with end
        /// capped at FileSize. The offset moves by the bytes actually returned. A 120000000-byte
        /// file takes three calls: 0–51380224, 51380224–102760448 and 102760448–120000000. A
        /// zero-byte file just creates an empty file.
        /// </summary>
        private void DownloadFileInParts(Autodesk.Connectivity.WebServices.File file,
           Autodesk.Connectivity.WebServices.DocumentService docSvc, string localDir)
        {
            //51380224 is 49 MB
            int maxSizeOfRetrievalInBytes = 51380224;
            // Declared outside the try so the finally block can close whatever stream was opened,
            // even when a part download throws.
            FileStream fout = null;
            try
            {
                long offset = 0;
                string fileName = Path.Combine(localDir, file.Name);
                fout = System.IO.File.OpenWrite(fileName);
                while (offset < file.FileSize)
                {
                    long end = offset + maxSizeOfRetrievalInBytes;
                    if (end > file.FileSize)
                        end = file.FileSize;
                    byte[] bytes = docSvc.DownloadFilePart(file.Id, offset, end, true).Bytes;
                    fout.Write(bytes, 0, bytes.Length);
                    offset += bytes.Length;
                }
            }
            finally
            {
                if (fout != null)
                    fout.Close();
            }
        }

        /// <summary>
        /// Makes a GUID-named working folder under the configured download directory and stores it
        /// in m_localDir. The directory setting is trimmed first, so stray spaces in the
        /// preferences file do not end up in the path.
        /// </summary>
        private void CreateLocalDir()
        {
            string localPath = m_UserConfiguration.DownloadDirectory.Trim();
            string subDir;

            Guid g = Guid.NewGuid();
            subDir = g.ToString();
            string dir = Path.Combine(localPath, subDir);
            while (Directory.Exists(dir))
            {
                dir = Guid.NewGuid().ToString();
            }
            Directory.CreateDirectory(dir);
            m_localDir = dir;
        }

        /// <summary>
        /// Errors are swallowed, so cleanup on completion or close never stops those paths. A null
        /// m_localDir just throws inside the try.
        /// </summary>
        private void DeleteLocalDir()
        {
            //remove the vault directory
            try
            {
                Directory.Delete(m_localDir, true);
            }
            catch
            {
                //ignore any errors
            }
        }

        /// <summary>
        /// Walks the tree depth-first and recurses once per folder level. For example, root with A
        /// (3 files) and B (none) gives mapFolderToFiles[A], mapFolderToSubFolders[root] = [A, B],
        /// false flags for root, A and B, and parent links from A and B to root. It only gathers;
        /// no file is processed here.
        /// </summary>
        private void GatherFilesInFolder(Autodesk.Connectivity.WebServices.Folder parentFolder,
            Autodesk.Connectivity.WebServicesTools.WebServiceManager serviceManager,
            bool recursive)
        {
            Autodesk.Connectivity.WebServices.File[] files =
                serviceManager.DocumentService.GetLatestFilesByFolderId(parentFolder.Id, false);
            if (files != null && files.Length > 0)
            {
                this.mapFolderToFiles[parentFolder] = files;
                this.m_NumberOfFiles += files.Length;
            }
            // Every visited folder gets a false flag, even an empty one, because
            // TraverseFilesInFolder reads the flag with the indexer and would throw on a missing
            // key.
            mapFolderToProcessed[parentFolder] = false;
            if (recursive)
            {
                Autodesk.Connectivity.WebServices.Folder[] folders =
                    serviceManager.DocumentService.GetFoldersByParentId(parentFolder.Id, false);
                if (folders != null && folders.Length > 0)
                {
                    mapFolderToSubFolders[parentFolder] = folders;
                    foreach (Autodesk.Connectivity.WebServices.Folder folder in folders)
                    {
                        mapFolderToParentFolder[folder] = parentFolder;
                        GatherFilesInFolder(folder, serviceManager, recursive);
                    }
                }
            }
        }
        #endregion Traversal of Folders
        #endregion Form Events

        #region misc functions
        /// <summary>
        /// Saves connection and directory values to the user settings. The password is left out,
        /// and ProcessAllVersions is handled by btnSetting_Click.
        /// </summary>
        private void PersistSettings()
        {
            Settings.Default.Server = m_server;
            Settings.Default.Vault = m_vault;
            Settings.Default.User = m_user;
            Settings.Default.Path = m_path;

            Settings.Default.InventorProjectFile = m_InventorProjectFile;
            Settings.Default.OutputDirectory = m_outputDirectory;
            Settings.Default.ConfigurationFileDirectory = m_configFileDirectory;
            Settings.Default.LogFileDirectory = m_logFileDirectory;
            Settings.Default.Save();
        }

        /// <summary>
        /// Deserializes the preferences XML. Any failure (missing file, bad XML) goes back to the
        /// caller; ScanStarted reports it as an unreadable config file and aborts.
        /// </summary>
        private UserConfiguration ReadConfigurationFile(string fullFileName)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(UserConfiguration));
                using (XmlReader reader = XmlReader.Create(fullFileName))
                {
                    UserConfiguration userConfig = (UserConfiguration)ser.Deserialize(reader);
                    reader.Close();
                    return userConfig;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the configuration as indented XML. A failure is shown in a message box rather
        /// than thrown, so RunWorkerCompleted still goes on to PersistSettings.
        /// </summary>
        private void UpdateConfigurationFile(string fullFileName)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(UserConfiguration));
                XmlWriterSettings setting = new XmlWriterSettings();
                setting.Indent = true;
                using (XmlWriter writer = XmlWriter.Create(fullFileName, setting))
                {
                    ser.Serialize(writer, m_UserConfiguration);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a default configuration holding one property name and a fixed download directory.
        /// </summary>
        private UserConfiguration CreateNewUserConfiguration()
        {
            UserConfiguration newConfig = new UserConfiguration();
            newConfig.UDPs.Add("Author");
            newConfig.DownloadDirectory = @"c:\temp";
            return newConfig;
        }

        /// <summary>
        /// Names the report "&lt;server&gt;_&lt;vault&gt;_&lt;yyyy-MM-dd-HH-mm&gt;.xml" in the
        /// output directory, using the scan's start time. Any exception while writing is logged,
        /// not thrown, so neither RunWorkerCompleted nor form close is stopped by a bad report.
        /// </summary>
        private void GenerateOutputFile()
        {
            string serializedForm = "yyyy-MM-dd-HH-mm";
            string filename = Path.Combine(m_outputDirectory, string.Format("{0}_{1}_{2}.xml", m_server, m_vault, m_StartTime.ToString(serializedForm)));

            OutputWriter writer = new OutputWriter();
            writer.PropDefs = this.mapIdToPropDef;

            try
            {
                writer.Open(filename);
                
                // Each record is written with the scan's path, server and vault and its own ids,
                // folder, version, child name, matches and properties.
                foreach (ReferenceRecord rr in m_ReferenceRecords )
                {
                    int parentId = rr.ParentId;
                    if (parentId == 0)
                    {
                        writer.WriteOneMissingReference(m_path, parentId, rr.RefId, rr.ParentFolder,
                            rr.ParentFileVersion, rr.ChildFileName, rr.matches, m_server, m_vault, rr.properties);
                    }
                    else
                    {
                        writer.WriteOneMissingReference(m_path, parentId, rr.RefId, rr.ParentFolder,
                            rr.ParentFileVersion, rr.ChildFileName, rr.matches, m_server, m_vault, rr.properties);
                    }
                }
                writer.Close();
            }
            catch (Exception)
            {
                m_logWriter.Log(AppResources.ErrorWritingXML);
            }
        }

        /// <summary>
        /// Starts the worker with true, which selects the new-scan branch of DoWork, and returns at
        /// once; the rest happens on the worker thread. BackgroundWorker throws if it is already
        /// busy.
        /// </summary>
        private bool SearchAndMatchReferences()
        {
            //kick off the first round of search
            backgroundWorker1.RunWorkerAsync(true);
            return true;
        }

        #endregion misc functions

        #region UI event handling
        private void btnStart_Click(object sender, EventArgs e)
        {
            // m_bScanStopped decides the mode: a stopped scan is resumed at its folder tree with
            // the existing maps; otherwise ScanStarted checks everything and begins a fresh scan.
            if (!m_bScanStopped)					//start a new scan
                ScanStarted();
            else									//resume a scan stopped previously
            {
                lstActivity.Items.Add(string.Format(AppResources.ScanResumed, m_currentFolder.FullName));
                ScanResumed();
                // Passing false while m_bScanStopped is true selects the resume branch of DoWork.
                backgroundWorker1.RunWorkerAsync(false);
            }
        }

        /// <summary>
        /// Copies the current directories and project file into the dialog. Only OK copies the
        /// edits back and saves them.
        /// </summary>
        private void btnSetting_Click(object sender, EventArgs e)
        {
            m_settingsWnd.ConfigurationFileDirectory = m_configFileDirectory;
            m_settingsWnd.LogFileDirectory = m_logFileDirectory;
            m_settingsWnd.OutputDirectory = m_outputDirectory;
            m_settingsWnd.InventorProjectFile = m_InventorProjectFile;

            DialogResult ok = m_settingsWnd.ShowDialog();
            if (ok == DialogResult.OK)
            {
                m_configFileDirectory = m_settingsWnd.ConfigurationFileDirectory;
                m_logFileDirectory = m_settingsWnd.LogFileDirectory;
                m_outputDirectory = m_settingsWnd.OutputDirectory;
                m_InventorProjectFile = m_settingsWnd.InventorProjectFile;
                m_ProcessAllVersions = m_settingsWnd.ProcessAllVersions;
                PersistSettings();
            }
            else
                Settings.Default.ProcessAllVersions = m_ProcessAllVersions;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // CancelAsync only raises a request. DoWork checks CancellationPending between folders
            // and files, so the current file finishes before the worker stops. The stopped UI
            // state is set later by ScanStopped in RunWorkerCompleted.
            DialogResult res = MessageBox.Show(AppResources.ConfirmStopScan, AppResources.Warning,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
            if ((res == DialogResult.Yes) && !m_bScanSuccess)	//don't stop if we are actually completed
            {
                backgroundWorker1.CancelAsync();
                btnStop.Enabled = false;
                btnStart.Text = AppResources.ButtonResumeText;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Goes through MainWindow_FormClosing, which may cancel the close while a scan runs or
            // is stopped.
            this.Close();
        }
        #endregion UI Event Handling

        #region Backgroud worker
        /// <summary>
        /// Runs on a worker thread and picks one of three modes. An argument of true starts a new
        /// scan. False resumes while m_bScanStopped is set; otherwise it retries
        /// m_FileVersionErrors if any are listed. Failures are reported through e.Result, as a
        /// PurgeException for start-up problems or any other Exception, while null means the pass
        /// ended normally. UI changes must go through ReportProgress.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            m_scanInProgress = true;
            bool newScan = (bool)e.Argument;

            if (newScan)							    //start a new scan
            {
            #region start a new scan mode
                //login
                Autodesk.Connectivity.WebServicesTools.WebServiceManager mgr;
                // Login returns a result code and, through the out parameter, the service manager
                // that every later call uses.
                LoginManager.LoginResult res = m_loginManager.Login(m_server, m_vault, m_user, m_password, out mgr);
                if (res != LoginManager.LoginResult.Success)
                {
                    PurgeException pe;
                    // Maps each login failure to its own message; any result not listed gets the
                    // unknown-login message.
                    switch (res)
                    {
                        case LoginManager.LoginResult.InvalidServer:
                            pe = new PurgeException(AppResources.InvalidServer);
                            break;
                        case LoginManager.LoginResult.InvalidVault:
                            pe = new PurgeException(AppResources.InvalidVault);
                            break;
                        case LoginManager.LoginResult.InvalidCredential:
                            pe = new PurgeException(AppResources.InvalidCredentials);
                            break;
                        case LoginManager.LoginResult.IncompatibleServer:
                            pe = new PurgeException(AppResources.IncompatibleServer);
                            break;
                        case LoginManager.LoginResult.InCompatibleServicePack:
                            pe = new PurgeException(AppResources.InCompatibleServicePack);
                            break;
                        case LoginManager.LoginResult.NotAdministrator:
                            pe = new PurgeException(AppResources.UserNotAdministrator);
                            break;
                        default:
                            pe = new PurgeException(AppResources.UnknownLoginError);
                            break;
                    }
                    // Returning the PurgeException as the result, rather than throwing it, lets
                    // RunWorkerCompleted tell start-up failures, which unlock the input fields,
                    // from unexpected errors.
                    e.Result = pe;
                    return;
                }

                BackgroundWorker bw = sender as BackgroundWorker;
                try
                {
                    //set up the log file
                    string serializedForm = "yyyy-MM-dd-HH-mm";
                    // Uses the same name pattern as the XML report with a .log extension, so a
                    // scan's log and report are easy to pair.
                    string filename = Path.Combine(m_logFileDirectory, string.Format("{0}_{1}_{2}.log", m_server, m_vault, m_StartTime.ToString(serializedForm)));
                    m_logWriter.Open(filename);

                    //check the path
                    try
                    {
                        // A path the vault cannot resolve throws; that is logged and returned as a
                        // start-up failure before any file is touched.
                        Autodesk.Connectivity.WebServices.Folder folder = mgr.DocumentService.GetFolderByPath(m_path);
                        m_startFolder = folder;
                    }
                    catch (Exception)
                    {
                        m_logWriter.Log(AppResources.InvalidUserSuppliedPath);
                        PurgeException pe = new PurgeException(AppResources.InvalidUserSuppliedPath);
                        e.Result = pe;
                        return;
                    }

                    try
                    {
                        m_logWriter.Log(string.Format("server={0}, vault={1}, path={2}, user={3}", m_server, m_vault, m_path, m_user));
                        // Stored before the project file and property steps, because
                        // ProcessOneFile and the resume branch read m_serviceManager rather than
                        // the local mgr.
                        m_serviceManager = mgr;
                        if (!String.IsNullOrEmpty(m_InventorProjectFile))
                        {
                            m_logWriter.Log(string.Format(AppResources.InventorPrjDownload, m_InventorProjectFile));
                            try
                            {
                                // Downloads the project file into m_localDir, which is why
                                // ScanStarted creates that folder before starting the worker. The
                                // previous setting is kept in m_oldInventorProjectFile for later
                                // restoring.
                                FileUtil.DownloadAndFixupInventorProjectFile(mgr.DocumentService, m_localDir, m_InventorProjectFile, out m_oldInventorProjectFile);
                            }
                            catch (Exception)
                            {
                                this.m_logWriter.Log(AppResources.InventorProjectFileInvalid);
                                PurgeException pe = new PurgeException(AppResources.InventorProjectFileInvalid);
                                e.Result = pe;
                                return;
                            }
                        }

                        //Update the context in case we had to switch a vault to download the inventor workspace
                        try
                        {
                            // A failure here is only logged; the scan goes on with the current
                            // context.
                            FileUtil.UpdateContext(mgr.PropertyService, mgr.DocumentService);
                        }
                        catch (Exception)
                        {
                            //ignore any update context errors
                            m_logWriter.Log(AppResources.CannotUpdateContext);
                        }

                        //get user definded property map
                        mapIdToPropDef = FileUtil.GetUDPDefinitionMapping(mgr.PropertyService, m_UserConfiguration.UDPs);
                        // A Begining state only updates the status label in ProgressChanged; the
                        // progress bar is left alone.
                        ProgressUserState pus = new ProgressUserState();
                        pus.Type = ProgressUserState.ProgressUserStateType.Begining;
                        pus.StatusData = "Gathering files...";
                        bw.ReportProgress(0, pus);
                        //gather all the files we encounter in the sub tree
                        m_logWriter.Log(string.Format(AppResources.GatheringDirStruct, m_path));
                        // Gathers the whole subtree before any processing, so that ProgressChanged
                        // can size the bar for each folder from mapFolderToFiles.
                        GatherFilesInFolder(m_startFolder, mgr, true);
                        //gather all files under the start folder
                        mapFolderToParentFolder[m_startFolder] = m_startFolder;

                        pus.StatusData = AppResources.ProcessingFiles;
                        bw.ReportProgress(0, pus);
                        m_logWriter.Log(string.Format(AppResources.ProcessingFilesDownload, m_UserConfiguration.DownloadDirectory));
                    }
                    catch (Exception ex)
                    {
                        e.Result = ex;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    //this is an unexpected error
                    m_errorCount++;
                    e.Result = ex;
                    return;
                }

                // Set before traversal, so a stop that happens before the first folder is entered
                // still names the start folder.
                m_currentFolder = m_startFolder;
                TraverseFilesInFolder(m_startFolder, m_serviceManager, true);
                // A null result with Cancel set tells RunWorkerCompleted the user stopped the
                // scan; a null result without Cancel means a normal finish.
                e.Result = null;
                if (bw.CancellationPending)
                    e.Cancel = true;
            #endregion start a new scan mode
            }
            else if (m_bScanStopped)          //resume scanning
            {
            #region resume scanning
                // Cleared at once, so a later Stop can set it again through ScanStopped.
                m_bScanStopped = false;

                BackgroundWorker bw = sender as BackgroundWorker;

                // A resumed scan gets a new service manager built from the current fields. The
                // log, the maps and the progress so far are reused from the stopped scan.
                Autodesk.Connectivity.WebServicesTools.UserPasswordCredentials credential =
                        new Autodesk.Connectivity.WebServicesTools.UserPasswordCredentials(m_server, m_vault, m_user, m_password, true);
                try
                {
                    Autodesk.Connectivity.WebServicesTools.WebServiceManager mgr =
                        new Autodesk.Connectivity.WebServicesTools.WebServiceManager(credential);
                    try
                    {
                        m_serviceManager = mgr;

                        ProgressUserState pus = new ProgressUserState();
                        pus.Type = ProgressUserState.ProgressUserStateType.Begining;
                        pus.StatusData = AppResources.ProcessingFiles;
                        bw.ReportProgress(0, pus);
                        m_logWriter.Log(string.Format(AppResources.ProcessingFilesDownload, m_UserConfiguration.DownloadDirectory));
                    }
                    catch (Exception ex)
                    {
                        e.Result = ex;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    //this is an unexpected error
                    m_errorCount++;
                    e.Result = ex;
                    return;
                }

                // Starts again from the start folder. Subfolders already marked processed are
                // skipped, but a folder that was cut off partway has all its files processed
                // again.
                TraverseFilesInFolder(m_startFolder, m_serviceManager, true);

                e.Result = null;
                if (bw.CancellationPending)
                    e.Cancel = true;
            #endregion resume scanning
            }
            else if (m_FileVersionErrors.Count > 0)
            {
                // This retry pass never sets e.Result. RunWorkerCompleted therefore treats it as a
                // normal finish: it rewrites the report and configuration and offers the retry
                // dialog again while errors remain.
                List<ReferenceRecord> tempReferencesList = new List<ReferenceRecord>();
                ProgressUserState pus = new ProgressUserState();
                // Counts retried entries and becomes the progress bar value; the first report,
                // with 0, sizes the bar to the error count.
                int nProcessed = 0;
                try
                {
                    //need to process the files that have had errors.
                    m_bProcessingErrorFiles = true;

                    //since we are running the error files again - we're pretending no errors
                    m_errorCount = 0;

                    pus.Type = ProgressUserState.ProgressUserStateType.Processing;
                    pus.StatusData = AppResources.ProcessingFiles;
                    // Reports 0 while m_bProcessingErrorFiles is true, so ProgressChanged sets the
                    // bar maximum to the number of listed errors.
                    backgroundWorker1.ReportProgress(0, pus);

                    List<FileVersionError> failedAgain = new List<FileVersionError>();
                    while (m_FileVersionErrors.Count > 0)
                    {
                        // Always takes the head of the list, so the loop goes through the errors
                        // in order and stops when the list is empty.
                        FileVersionError fve = m_FileVersionErrors[0];
                        if (backgroundWorker1.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        string strMessage;
                        m_logWriter.Log(string.Format(AppResources.ProcessingXofY,fve.ParentFolder.FullName,fve.FileVersion.Name));
                        // Retries only this version. New failures go into failedAgain, not
                        // m_FileVersionErrors, so the list being walked is not extended.
                        pus = ProcessOneFile(fve.FileVersion, fve.ParentFolder, m_serviceManager.DocumentService, tempReferencesList, failedAgain);

                        // The limit of 25 must match the checks in TraverseFilesInFolder and
                        // RunWorkerCompleted. The entry that just failed again is in failedAgain already.
                        if (m_consecutiveErrors >= 25)
                        {
                            m_FileVersionErrors.RemoveAt(0);
                            break;
                        }

                        // Sent before the log line, so the activity list shows the file at the
                        // same time the bar moves.
                        backgroundWorker1.ReportProgress(++nProcessed, pus);

                        if (pus.Type != ProgressUserState.ProgressUserStateType.NotProcessed)
                            strMessage = string.Format(AppResources.FileProcessed, fve.ParentFolder.FullName + "/" + fve.FileVersion.Name);
                        else
                            strMessage = string.Format(AppResources.NoNeedToProcess, fve.ParentFolder.FullName + "/" + fve.FileVersion.Name);

                        // The head entry is removed only after it has been processed. A cancel
                        // leaves it, and everything after it, in the list.
                        m_FileVersionErrors.RemoveAt(0);
                        m_logWriter.Log(strMessage);
                    }

                    // Versions that failed again during this pass were collected in failedAgain and,
                    // ahead of any not retried after a stop, become the new error list, so the
                    // retry can be offered repeatedly until the list is empty.
                    failedAgain.AddRange(m_FileVersionErrors);
                    m_FileVersionErrors = failedAgain;

                    //move the error handled records over the new ReferenceRecord list
                    foreach (ReferenceRecord rr in tempReferencesList)
                    {
                        // Records from the retry are added to the main list only after the loop
                        // ends, whether it finished or was cancelled.
                        m_ReferenceRecords.Add(rr);
                    }

                    // Put back to false, so the next ProgressChanged and ProcessOneFile calls act
                    // in scan mode again.
                    m_bProcessingErrorFiles = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Gathers, across every version's association array, the child files whose lower-cased
        /// extension is ".iam"; arrays with null FileAssocs are skipped. The same assembly can
        /// appear once per version that references it; callers skip repeats through
        /// m_ProcessedFiles.
        /// </summary>
        private List<Autodesk.Connectivity.WebServices.File> GetInventorDependencies(Autodesk.Connectivity.WebServices.FileAssocArray[] versionToDepArray)
        {
            List<Autodesk.Connectivity.WebServices.File> list = new List<Autodesk.Connectivity.WebServices.File>();
            try
            {
                //look through all the file version results
                foreach (Autodesk.Connectivity.WebServices.FileAssocArray fa in versionToDepArray)
                {
                    //if there are any file associations
                    if (fa.FileAssocs != null)
                    {
                        foreach (Autodesk.Connectivity.WebServices.FileAssoc assoc in fa.FileAssocs)
                        {
                            if (".iam" == Path.GetExtension(assoc.CldFile.Name.ToLower()))
                            {
                                list.Add(assoc.CldFile);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return list;
        }


        //
        //  This function process a single file
        //
        private ProgressUserState ProcessOneFile(Autodesk.Connectivity.WebServices.File file, Autodesk.Connectivity.WebServices.Folder parentFolder,
            Autodesk.Connectivity.WebServices.DocumentService docService, List<ReferenceRecord> referenceListForFolder,
            List<FileVersionError> fileVersionErrors)
        {
            // The state starts as Processing and becomes NotProcessed only when a handler has no
            // working folder. Callers use that difference for their log line and for the activity
            // list.
            ProgressUserState pus = new ProgressUserState();
            pus.Type = ProgressUserState.ProgressUserStateType.Processing;
            pus.ParentFolder = parentFolder;
            pus.CurrentFile = file;
            pus.Handler = null;
            //get the plugin for this file
            try
            {
                // Returning early on cancel skips the m_ProcessedFiles entry, so the file is
                // handled again if the scan is resumed.
                if (backgroundWorker1.CancellationPending)
                    return pus;

                IEnumerable<ICheckReferenceExtHandler> handlers = null;
                try
                {
                    // Asks the manager for the check-references handlers matching this file name.
                    // A failure here is logged and thrown on to the outer catch, which records
                    // every version of the file as failed.
                    handlers = m_ExtHandlerManager.GetCommandHandler(DefaultExtHandler.CHECK_REFERENCES_EXT_HANDLER, file.Name, String.Empty).Cast<ICheckReferenceExtHandler>();
                }
                catch (Exception ex)
                {
                    m_logWriter.Log(AppResources.NoCADApplication);
                    throw ex;
                }

                if (handlers != null)
                {
                    //use to filter the lists of handlers
                    List<Autodesk.Connectivity.WebServices.File> inventorDependencies = null;
                    // Drawings get extra handling below: a check on which handler produced them
                    // and a possible walk into child assemblies.
                    bool bIsDwg = ".dwg" == Path.GetExtension(file.Name.ToLower());
                    // Versions and associations are fetched only once per file, by the first
                    // handler that has a working folder, and later handlers reuse them.
                    bool bFirstFile = true;

                    Autodesk.Connectivity.WebServices.File[] fileVersions = null;
                    Autodesk.Connectivity.WebServices.FileAssocArray[] dependencyArrays = null;

                    // Holds the version last visited by the loop below; CleanFileVersion and the
                    // error records use it.
                    Autodesk.Connectivity.WebServices.File fileVersion = new Autodesk.Connectivity.WebServices.File();
                    string vaultDir = null;

                    foreach (ICheckReferenceExtHandler fileExt in handlers)
                    {
                        m_logWriter.Log(string.Format(AppResources.UsingHandler, fileExt.GetType().ToString()));
                        pus.Handler = handlers;
                        bool found = false;
                        // Each handler gets the local root, the vault location and the project
                        // file before it is asked for its working folder.
                        fileExt.SetPhysicalVaultRoot(m_localDir);
                        fileExt.SetFilePath(parentFolder.FullName, file.Name);
                        fileExt.SetProjectFile(m_InventorProjectFile);
                        // A handler with no working folder can't process the file, so the file is
                        // marked NotProcessed and the next handler is tried.
                        if (fileExt.GetWorkingFolder(out vaultDir))
                        {
                            if (bFirstFile)
                            {
                                if (!m_bProcessingErrorFiles)
                                {
                                    // In a normal scan the versions come from FileUtil, filtered
                                    // by m_ProcessAllVersions.
                                    fileVersions = FileUtil.GetFilterdFileVersions(docService, m_serviceManager.ItemService, m_serviceManager.InformationService, file, m_ProcessAllVersions);
                                }
                                else
                                {
                                    // In a retry the given file already is the failed version, so
                                    // it is the only one checked.
                                    fileVersions = new Autodesk.Connectivity.WebServices.File[1];
                                    fileVersions[0] = file;
                                }
                                // Ids are in version order, and dependencyArrays[i] is later
                                // paired with fileVersions[i], so the association lookup must
                                // return one array per id in that same order.
                                long[] fileIds = new long[fileVersions.Length];
                                for (int i = 0; i < fileVersions.Length; ++i)
                                {
                                    fileIds[i] = fileVersions[i].Id;
                                }
                                //get all the reference infor for these files
                                dependencyArrays = docService.GetFileAssociationsByIds(fileIds, Autodesk.Connectivity.WebServices.FileAssociationTypeEnum.None, false,
                                    Autodesk.Connectivity.WebServices.FileAssociationTypeEnum.All, false, false, false);

                                bFirstFile = false;
                            }

                            // Every version is downloaded under the file's own name in the working
                            // folder, so this path always names the most recently downloaded
                            // version.
                            string latestVersionFullName = string.Empty;
                            for (int i = 0; i < fileVersions.Length; ++i)
                            {
                                // fileVersion keeps the last version visited, and that version is
                                // the one cleaned up after the loop.
                                fileVersion = fileVersions[i];

                                try
                                {
                                    // Skips versions whose check-in date is less than a day after
                                    // DateTime.MinValue, for example an unset default date. Those
                                    // versions are not downloaded or counted.
                                    TimeSpan timeFromCheckin = fileVersion.CkInDate - DateTime.MinValue;
                                    TimeSpan timeForComparison = new TimeSpan(24, 0, 0);
                                    if (timeFromCheckin < timeForComparison)
                                        continue;
                                    string strMessage = string.Format(AppResources.ProcessingVersionXinY, fileVersion.VerNum, fileVersion.VerName, vaultDir);
                                    m_logWriter.Log(strMessage);
                                    // Downloads the version into the handler's working folder,
                                    // where the handler's own checks below expect to find it.
                                    FileUtil.DownloadFileInParts(fileVersion, docService, vaultDir);

                                    latestVersionFullName = Path.Combine(vaultDir, file.Name);
                                    // A drawing that this INVENTOR-type handler does not recognise
                                    // ends all work on the file. The return skips the remaining
                                    // versions, the other handlers and the m_ProcessedFiles entry,
                                    // and the state stays Processing.
                                    if (bIsDwg && !fileExt.IsInventorDWG(latestVersionFullName) &&
                                        String.Compare(fileExt.GetHandlerType(), "INVENTOR", true) == 0)
                                    {
                                        return pus;
                                    }
                                    //for each download
                                    Autodesk.Connectivity.WebServices.FileAssocArray dependencyArray = dependencyArrays[i];
                                    // Preprocess runs before the search, and Postprocess runs only
                                    // if nothing between them throws.
                                    fileExt.Preprocess(fileVersion, docService);
                                    System.Collections.IList unfoundFile = fileExt.FindMissingReferences(dependencyArray, docService);

                                    strMessage = string.Format(AppResources.MissingRef, unfoundFile.Count);
                                    m_logWriter.Log(strMessage);

                                    if (unfoundFile.Count > 0)
                                    {
                                        // Maps each missing child name to its candidate matches;
                                        // every name becomes one ReferenceRecord.
                                        Dictionary<string, List<ReferenceMatch>> map = fileExt.MatchReferences(unfoundFile, m_serviceManager);
                                        // Numbers this version's records from 1. For example, with
                                        // m_parentId at 7 and missing "a.ipt" and "b.ipt", the
                                        // records are (7,1) and (7,2), and m_parentId then becomes
                                        // 8.
                                        int j = 1;

                                        foreach (KeyValuePair<string, List<ReferenceMatch>> item in map)
                                        {
                                            strMessage = string.Format(AppResources.ReferenceMatch, j, item.Key, item.Value.Count);
                                            m_logWriter.Log(strMessage);
                                            ReferenceRecord rr = new ReferenceRecord(m_parentId, j++, fileVersion, parentFolder, item.Key, item.Value);
                                            if (mapIdToPropDef != null)
                                            {
                                                // Reads the configured property values for the
                                                // parent version and for each candidate, limited to
                                                // the ids in mapIdToPropDef.
                                                Autodesk.Connectivity.WebServices.PropInst[] props =
                                                    FileUtil.GetUDPs(m_serviceManager.PropertyService, fileVersion, mapIdToPropDef.Keys.ToArray());
                                                rr.properties = props;

                                                foreach (ReferenceMatch match in item.Value)
                                                {
                                                    props = FileUtil.GetUDPs(m_serviceManager.PropertyService, match.FilePath.File, mapIdToPropDef.Keys.ToArray());
                                                    match.properties = props;
                                                }
                                            }
                                            // Goes into the caller's list, which reaches
                                            // m_ReferenceRecords only when the folder or retry
                                            // pass completes.
                                            referenceListForFolder.Add(rr);
                                        }

                                        m_parentId++;
                                    }

                                    fileExt.Postprocess();
                                }
                                catch (Exception ex)
                                {
                                    // A failure in one version is logged, counted and queued, and
                                    // the loop moves on to the next version. Only 25 failures in a
                                    // row cut it short.
                                    m_logWriter.Log(string.Format(AppResources.ErrorInExtensionHandler, fileVersion.Name));

                                    if (!string.IsNullOrEmpty(ex.Message))
                                    {
                                        m_logWriter.Log(ex.Message);
                                    }

                                    m_errorCount++;

                                    FileVersionError fve = new FileVersionError();
                                    fve.FilePath = parentFolder.FullName;
                                    fve.FileName = file.Name;
                                    fve.Version = fileVersion.VerNum;
                                    fve.FileVersion = fileVersion;
                                    fve.ParentFolder = parentFolder;
                                    // The failing version goes to the list passed in:
                                    // m_FileVersionErrors during a scan, or the retry pass's failedAgain
                                    // list during a retry.
                                    fileVersionErrors.Add(fve);

                                    m_consecutiveErrors++;

                                    // The early return leaves cleanup and the reset undone; the
                                    // caller sees the count and stops its own loop.
                                    if (m_consecutiveErrors >= 25)
                                        return pus;
                                }
                            }
                            //if the CAD file can be read by the inventor handler we can stop processing this file at this point.

                            //if the latest version of the dwg is not made by inventor it may be a child of an assembly
                            if (bIsDwg && String.Compare(fileExt.GetHandlerType(), "AUTOCAD", true) == 0)
                            {
                                ///this code path is the inventor designed autoCAD dwg path.

                                //as this is a dwg, get the information about which inventor assemblies use it
                                //and process those first.  Once those inventor files are processed this may be skipped. 
                                foreach (ICheckReferenceExtHandler handler in handlers)
                                {
                                    // The first handler of type INVENTOR alone decides whether the
                                    // latest downloaded drawing is recognised.
                                    if (String.Compare(handler.GetHandlerType(), "INVENTOR", true) == 0)
                                    {
                                        // The path checked is that of the most recently downloaded
                                        // version, and it is empty when no version was downloaded.
                                        found = handler.IsInventorDWG(latestVersionFullName);
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    // When the drawing is not recognised, every .iam child found
                                    // in its associations is processed through a recursive call.
                                    // That call shares the same reference and error lists and the
                                    // same consecutive-error counter.
                                    inventorDependencies = GetInventorDependencies(dependencyArrays);

                                    foreach (Autodesk.Connectivity.WebServices.File fl in inventorDependencies)
                                    {
                                        // m_ProcessedFiles prevents processing an assembly already
                                        // handled in this scan, found by its master id. Files are
                                        // added to it only outside error-retry mode.
                                        if (!m_ProcessedFiles.Any(p => p.MasterId == fl.MasterId))//only process the files that haven't been already.
                                            ProcessOneFile(fl, parentFolder, docService, referenceListForFolder, fileVersionErrors);
                                    }
                                }
                            }
                            //clean up the downloaded version after use
                            FileUtil.CleanFileVersion(fileVersion, docService, vaultDir);
                            //reset the count of consecutive errors.
                            m_consecutiveErrors = 0;
                        }
                        else
                        {
                            // Once set, this state is not reset for later handlers, so the caller
                            // logs the file as not needing processing.
                            pus.Type = ProgressUserState.ProgressUserStateType.NotProcessed;
                        }
                    }
                }

                // Only files fully handled in scan mode are remembered; retries and skipped files
                // never block a later assembly walk.
                if (!m_bProcessingErrorFiles && pus.Type != ProgressUserState.ProgressUserStateType.NotProcessed)
                    m_ProcessedFiles.Add(file);
            }
            catch (Exception)
            {
                // Catches failures outside the per-version catch: handler lookup, the version list
                // or the association fetch. The whole file counts as one failure.
                m_logWriter.Log(string.Format(AppResources.ErrorInExtensionHandler, file.Name));

                m_errorCount++;

                m_consecutiveErrors++;

                //If we are processing all of the files add the file to a failure list so we can come back to it later
                if (!m_bProcessingErrorFiles)
                {
                    //Need to process all versions of the failed file so need to add all file version errors
                    Autodesk.Connectivity.WebServices.File[] arrVersions;
                    // In a scan every filtered version is queued straight into
                    // m_FileVersionErrors, whatever list was passed in. For a file with 3
                    // versions, that means 3 entries.
                    arrVersions = FileUtil.GetFilterdFileVersions(docService, m_serviceManager.ItemService, m_serviceManager.InformationService, file, m_ProcessAllVersions);
                    for (int i = 0; i < arrVersions.Length; i++)
                    {
                        FileVersionError fve = new FileVersionError();
                        fve.FilePath = parentFolder.FullName;
                        fve.FileName = file.Name;
                        fve.ParentFolder = parentFolder;
                        fve.FileVersion = arrVersions[i];
                        fve.Version = arrVersions[i].VerNum;
                        m_FileVersionErrors.Add(fve);
                    }
                }
                else
                {
                    //In the retry pass the file is the one version that failed: keep it for another retry.
                    fileVersionErrors.Add(new FileVersionError { FilePath = parentFolder.FullName, FileName = file.Name,
                        ParentFolder = parentFolder, FileVersion = file, Version = file.VerNum });
                }
            }
            // Callers read the state's Type for their log line and pass the state on to
            // ReportProgress.
            return pus;
        }

        //We need to traverse the file tree as we cannot tell which level is of concern
        private void TraverseFilesInFolder(Autodesk.Connectivity.WebServices.Folder parentFolder, Autodesk.Connectivity.WebServicesTools.WebServiceManager serviceManager,
            bool recursive)
        {
            // Post-order walk: unfinished subfolders first, then this folder's files, then the
            // folder is marked processed. For root with A, and A with A1, the files run in the
            // order A1, A, root.
            if (backgroundWorker1.CancellationPending)
                return;

            // Set on entry, so a stop during a deep subfolder names the folder most recently
            // entered.
            m_currentFolder = parentFolder;
            //handle the subfolder
            if (recursive)
            {
                Autodesk.Connectivity.WebServices.Folder[] subFolders = null;
                // Folders without subfolders have no entry, so TryGetValue leaves subFolders null.
                mapFolderToSubFolders.TryGetValue(parentFolder, out subFolders);
                if (subFolders != null)
                {
                    foreach (Autodesk.Connectivity.WebServices.Folder folder in subFolders)
                    {
                        // Every subfolder got a flag during gathering, so the indexer lookup
                        // succeeds; on resume, subfolders already finished are skipped.
                        if (!mapFolderToProcessed[folder])
                            TraverseFilesInFolder(folder, serviceManager, recursive);
                    }
                }
            }

            // Checked after the subfolders so that a run of failures deep in the tree stops the
            // walk at every level on the way back up.
            if (m_consecutiveErrors >= 25)
                return;

            if (backgroundWorker1.CancellationPending)
                return;

            //handle the files
            m_currentFolder = parentFolder;
            // A folder with no files has no entry, and the file step is skipped, but the folder is
            // still marked processed below.
            Autodesk.Connectivity.WebServices.File[] files = null;
            mapFolderToFiles.TryGetValue(parentFolder, out files);

            //Get the latest version of the file from the vault
            if (files != null)
            {
                int i = 0;
                ProgressUserState pus = new ProgressUserState();
                pus.Type = ProgressUserState.ProgressUserStateType.Processing;
                pus.ParentFolder = parentFolder;
                // Reporting 0 makes ProgressChanged reset the bar and set its maximum to this
                // folder's file count.
                backgroundWorker1.ReportProgress(i, pus);

                // The records for this folder are discarded on cancel or after 25 failures. The
                // folder also stays unmarked, so a resumed scan redoes it completely.
                List<ReferenceRecord> referenceListForFolder = new List<ReferenceRecord>();
                foreach (Autodesk.Connectivity.WebServices.File file in files)
                {
                    if (backgroundWorker1.CancellationPending)
                        return;
                    string strMessage;

                    m_logWriter.Log(string.Format(AppResources.ProcessingXofY,parentFolder.FullName,file.Name));

                    // During a scan, failed versions go straight into m_FileVersionErrors.
                    pus = ProcessOneFile(file, parentFolder, serviceManager.DocumentService,  referenceListForFolder,m_FileVersionErrors);
                    
                    if (m_consecutiveErrors >= 25)
                        return;

                    // The counter grows once per file, so it never goes past the maximum that was
                    // set from this folder's file count.
                    backgroundWorker1.ReportProgress(++i, pus);

                    if (pus.Type != ProgressUserState.ProgressUserStateType.NotProcessed)
                        strMessage = string.Format(AppResources.FileProcessed, parentFolder.FullName + "/" + file.Name);
                    else
                        strMessage = string.Format(AppResources.NoNeedToProcess, parentFolder.FullName + "/" + file.Name);

                    m_logWriter.Log(strMessage);
                }

                //move the error handled records over the new ReferenceRecord list
                foreach (ReferenceRecord rr in referenceListForFolder)
                {
                    m_ReferenceRecords.Add(rr);
                }
            }

            //Before we finish mark the folder as processed after processing the files.
            {
                //remove all the old records with the matching server-vault-folder
                List<string> oldRecords = new List<string>();
                // History records look like "server|vault|folder|time". Any earlier record for the
                // same server, vault and folder is replaced by one stamped with the current time.
                // Each record needs at least three '|'-separated parts.
                foreach (string strRecord in m_UserConfiguration.ScannedFolders)
                {
                    string[] ary = strRecord.Split(new char[] { '|' });
                    if (ary[0] == m_server && ary[1] == m_vault && ary[2] == parentFolder.FullName)
                    {
                        oldRecords.Add(strRecord);
                    }
                }

                // Removal happens in a second loop because changing ScannedFolders while looping
                // over it with foreach would throw.
                foreach (string strRecord in oldRecords)
                {
                    m_UserConfiguration.ScannedFolders.Remove(strRecord);
                }

                // The time is the last '|' field; ScanStarted reads it back as the text after the
                // last '|'.
                string record = string.Format("{0}|{1}|{2}|{3}", m_server, m_vault, parentFolder.FullName, System.DateTime.Now.ToString());
                m_UserConfiguration.ScannedFolders.Add(record);
                // Marks the folder finished only after its files and history record are done; this
                // is what a resumed scan checks.
                mapFolderToProcessed[parentFolder] = true;
            }
        }
        /// <summary>
        /// Runs on the UI thread. Any report whose UserState isn't a ProgressUserState is ignored.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressUserState pus = e.UserState as ProgressUserState;
            if (pus == null)
                return;

            // Begining reports carry the status text in StatusData.
            if (pus.Type == ProgressUserState.ProgressUserStateType.Begining)
            {
                string status = pus.StatusData as string;
                this.lblStatus.Text = status;
            }
            else if (pus.Type == ProgressUserState.ProgressUserStateType.Processing ||
                    pus.Type == ProgressUserState.ProgressUserStateType.NotProcessed)
            {
                // A report of 0 starts a new stretch of work. In a scan, the bar is sized by the
                // reported folder's file count, and folders without files keep the old maximum. In
                // a retry, it is sized by the current error count.
                if (e.ProgressPercentage == 0)
                {
                    this.progressBar1.Minimum = 0;
                    this.progressBar1.Value = 0;
                    if (!m_bProcessingErrorFiles)
                    {
                        Autodesk.Connectivity.WebServices.Folder parentFolder = pus.ParentFolder;
                        if (parentFolder != null)
                        {
                            Autodesk.Connectivity.WebServices.File[] files = null;
                            mapFolderToFiles.TryGetValue(parentFolder, out files);
                            if (files != null)
                            {
                                this.progressBar1.Maximum = files.Length;
                                this.lblProgress.Text = string.Format(AppResources.Progress, parentFolder.FullName);
                            }
                        }
                    }
                    else
                        this.progressBar1.Maximum = m_FileVersionErrors.Count;
                }
                else if (e.ProgressPercentage > 0)
                {
                    // Any value above zero is the number of files processed so far, used directly
                    // as the bar position.
                    this.progressBar1.Value = e.ProgressPercentage;

                    Autodesk.Connectivity.WebServices.Folder parentFolder = pus.ParentFolder;
                    Autodesk.Connectivity.WebServices.File file = pus.CurrentFile;
                    string info = string.Format(AppResources.FileProcessed, parentFolder.FullName + "/" + file.Name);

                    // Only processed files go into the activity list; NotProcessed reports just
                    // move the bar.
                    if (pus.Type == ProgressUserState.ProgressUserStateType.Processing)
                        this.lstActivity.Items.Add(info);

                }
            }
        }

        /// <summary>
        /// The order of the checks matters. Too many consecutive errors come first, then
        /// cancellation, which must be checked before e.Result because reading Result after a
        /// cancel throws. Next come the result-based failures, each guarded by e.Error being null,
        /// then e.Error, and last the normal finish.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_scanInProgress = false;
            m_bScanFinished = true;

            // Twenty-five failures in a row end in the stopped state rather than completion, so
            // Start offers Resume and the maps are kept.
            if (m_consecutiveErrors >= 25)
            {
                //we have had 25 consecutive errors
                m_logWriter.Log(AppResources.ConsecutiveFailures ); 
                MessageBox.Show(AppResources.ConsecutiveFailuresMsg, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_consecutiveErrors = 0;
                ScanStopped();
                return;
            }
            else if (e.Cancelled)
            {
                // the user canceled the scan.
                ScanStopped();
            }
            else if (e.Error == null && e.Result is PurgeException)
            {
                // the scan could not be started.
                m_bScanFinished = false;
                // A scan that never started unlocks the inputs so the user can correct the server,
                // vault, credentials or path.
                this.txtUser.ReadOnly = this.txtPassword.ReadOnly = this.txtServer.ReadOnly =
                    this.txtVault.ReadOnly = this.txtPath.ReadOnly = false;
                this.m_settingsWnd.SetOkBtnState(true);
                PurgeException pe = e.Result as PurgeException;
                MessageBox.Show(pe.Message, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.m_logWriter.Log(pe.Message);
                // Closes the log and clears the state of the attempt that never ran.
                ScanCompleted();
            }
            else if (e.Error == null && e.Result is Exception)
            {
                // There was an unexpected error in processing the scan.
                string info = AppResources.Error + e.Result.ToString();
                // Unexpected errors caught inside DoWork arrive here through e.Result.
                MessageBox.Show(info, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.m_logWriter.Log(info);
                ScanCompleted();
            }
            else if (e.Error != null)
            {
                // There was an unexpected error in running the scan.
                string info = string.Format( AppResources.ErrorOccurred, e.Error.Message );
                // e.Error holds an exception that escaped DoWork itself; the earlier checks skip
                // e.Result in that case.
                MessageBox.Show(info, AppResources.messageBoxCaption);
                this.m_logWriter.Log(info);
                ScanCompleted();
            }
            else
            {
                //  generate the output xml file
                GenerateOutputFile();

                //save the user configuration settings
                string configFile = Path.Combine(m_configFileDirectory, "RepairReferences_UserPreferences.config");
                // Uses the same fixed file name in the config directory that ScanStarted reads
                // from.
                this.UpdateConfigurationFile(configFile);
                //save the settings for the app
                PersistSettings();

                // A clean success needs both an empty error list and a zero error count.
                if (m_FileVersionErrors.Count == 0 && this.m_errorCount == 0)
                {
                    m_logWriter.Log(AppResources.ScanSuccess);
                    this.lstActivity.Items.Add(AppResources.ScanSuccess);
                    MessageBox.Show(AppResources.ScanSuccessful, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ScanCompleted();
                    btnSetting.Enabled = true;
                    this.m_settingsWnd.SetOkBtnState(false);
                }
                else if (m_FileVersionErrors.Count > 0)
                {
                    // ScanCompletedWithErrors leaves the log and the service manager open because
                    // the dialog may start a retry pass that needs them.
                    ScanCompletedWithErrors();
                    this.lstActivity.Items.Add(AppResources.ScanFinishedWithErrors);
                    this.m_logWriter.Log(AppResources.ScanFinishedWithErrors );
                    ShowPostScanDialog();
                }

                // Runs after either branch. With no errors counted, Start is disabled even after
                // ScanCompleted enabled it, so a finished scan can't be started again from this
                // window.
                if( m_errorCount == 0)
                    btnStart.Enabled = false;
            }
        }

        #region Scanning status management
        /// <summary>
        /// Sets the UI for a finished scan with errors. The log, the working folder and the service
        /// manager are left open for a possible retry.
        /// </summary>
        private void ScanCompletedWithErrors()
        {
            btnStart.Text = AppResources.ButtonStartText;
            btnStart.Enabled = false;
            btnSetting.Enabled = true;
            this.m_settingsWnd.SetOkBtnState(false);
            btnStop.Enabled = false;
            btnClose.Enabled = true;
            lblStatus.Text = AppResources.ScanFinishedWithErrors;
            lblProgress.Text = AppResources.ProgressStatus;
            progressBar1.Value = progressBar1.Minimum;
        }
        /// <summary>
        /// Returns the UI to Ready and cleans up the scan. It restores the project file setting
        /// when one was used, deletes the working folder, disposes the service manager, closes the
        /// log and resets the error count.
        /// </summary>
        private void ScanCompleted()
        {
            btnStart.Text = AppResources.ButtonStartText;
            btnStart.Enabled = true;
            btnSetting.Enabled = true;
            btnStop.Enabled = false;
            btnClose.Enabled = true;
            lblStatus.Text = AppResources.Ready;
            lblProgress.Text = AppResources.ProgressStatus;
            progressBar1.Value = progressBar1.Minimum;

            if (!string.IsNullOrEmpty(m_InventorProjectFile))
            {
                // Restored only when a project file was configured, since only then did
                // DownloadAndFixupInventorProjectFile change the setting.
                FileUtil.SetOldInventorProjectFile(m_oldInventorProjectFile);
            }

            m_oldInventorProjectFile = null;

            try
            {
                // Both cleanup steps can throw; errors are swallowed so the UI reset and the log
                // close below still run.
                DeleteLocalDir();
                if (null != m_serviceManager)
                    m_serviceManager.Dispose();
            }
            catch (Exception)
            {
                //eat it as we tried and we can be ignored
            }

            m_logWriter.Close();
            m_serviceManager = null;
            m_startFolder = null;
            m_errorCount = 0;
        }

        /// <summary>
        /// Checks and resets everything for a new scan, then starts the worker. Any check that
        /// fails returns before the inputs are locked.
        /// </summary>
        private void ScanStarted()
        {
            PersistSettings();

            // The non-short-circuit & runs all three permission checks, even after one has already
            // failed.
            if (!(DirectoryUtil.HasWritePermissionOnDir(m_outputDirectory)
                & DirectoryUtil.HasWritePermissionOnDir(m_logFileDirectory)
                & DirectoryUtil.HasWritePermissionOnDir(m_configFileDirectory)))
            {
                MessageBox.Show(AppResources.noWritePermission, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_logWriter.Log(AppResources.noWritePermission);
            }
            else
            {
                string configFile = Path.Combine(m_configFileDirectory, "RepairReferences_UserPreferences.config");
                try
                {
                    // An unreadable preferences file stops the scan here, before anything has been
                    // reset.
                    UserConfiguration config = ReadConfigurationFile(configFile);
                    this.m_UserConfiguration = config;
                }
                catch (Exception)
                {
                    MessageBox.Show(AppResources.ConfigFileNotReadable, AppResources.UtilName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    m_logWriter.Log(AppResources.ConfigFileNotReadable);
                    return;
                }

                //check the folder to see if it has been processed yet.
                foreach (string strRecord in m_UserConfiguration.ScannedFolders)
                {
                    // Looks for a history record for this server, vault and path. For example,
                    // "vs1|Vault|$/Designs|<time>" matches server "vs1", vault "Vault" and path
                    // "$/Designs". OK goes ahead; Cancel logs and aborts.
                    string[] ary = strRecord.Split(new char[] { '|' });
                    if (ary[0] == m_server && ary[1] == m_vault && ary[2] == m_path)
                    {
                        string strScanTime = strRecord.Substring(strRecord.LastIndexOf("|") + 1);
                        string strMessage = string.Format(AppResources.FolderAlreadyScanned, strScanTime, m_path);
                        DialogResult res;
                        if ((res = MessageBox.Show(strMessage, AppResources.messageBoxCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question)) == DialogResult.OK)
                        {
                            break;
                        }
                        else
                        {
                            m_logWriter.Log(strMessage);
                            return;
                        }
                    }
                }

                // With no project file configured, the user must answer Yes to go on; any other
                // answer unlocks the inputs and aborts.
                if (String.IsNullOrEmpty(m_InventorProjectFile) && MessageBox.Show(AppResources.InventorProjectFileEmpty, AppResources.messageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    this.txtUser.ReadOnly = this.txtPassword.ReadOnly = this.txtServer.ReadOnly =
                        this.txtVault.ReadOnly = this.txtPath.ReadOnly = false;
                    m_logWriter.Log(AppResources.InventorProjFileEmptyMsg);
                    return;
                }

                // Locks the connection fields, because the worker reads m_user, m_server and the
                // others while it runs.
                this.txtUser.ReadOnly = this.txtPassword.ReadOnly = this.txtServer.ReadOnly =
                    this.txtVault.ReadOnly = this.txtPath.ReadOnly = true;
                btnStart.Text = AppResources.ButtonResumeText;
                btnStart.Enabled = false;
                btnSetting.Enabled = false;
                btnStop.Enabled = true;
                btnClose.Enabled = false;

                // Counters and maps are reset before the worker starts. mapFolderToProcessed is
                // not cleared here; GatherFilesInFolder sets each folder it finds to false.
                this.m_errorCount = 0;
                this.m_consecutiveErrors = 0;

                lblStatus.Text = AppResources.LoggingIn;

                this.lstActivity.Items.Clear();
                this.mapFolderToFiles.Clear();
                this.mapFolderToSubFolders.Clear();
                this.mapFolderToParentFolder.Clear();
                m_FileVersionErrors.Clear();
                this.m_NumberOfFiles = 0;
                m_parentId = 0;
                // A new list, not Clear, so earlier records are no longer part of this scan.
                m_ReferenceRecords = new List<ReferenceRecord>();
                m_oldInventorProjectFile = null;
                // One timestamp per scan; both the log and the report names are built from it.
                m_StartTime = System.DateTime.Now;
                this.m_settingsWnd.SetOkBtnState(false);

                // Must come before the worker starts, because DoWork downloads the project file
                // into m_localDir.
                CreateLocalDir();
                SearchAndMatchReferences();
            }
        }

        /// <summary>
        /// Puts the UI into the paused state after a cancel or after too many consecutive errors.
        /// The maps, the log and m_localDir are kept so the scan can resume.
        /// </summary>
        private void ScanStopped()
        {
            lblStatus.Text = AppResources.Ready;
            lblProgress.Text = AppResources.ProgressStatus;
            progressBar1.Value = progressBar1.Minimum;
            if (m_currentFolder != null)
            {
                string info = string.Format(AppResources.ScanStopped, m_currentFolder.FullName);
                m_logWriter.Log(info);
                this.lstActivity.Items.Add(info);
            }

            btnStart.Text = AppResources.ButtonResumeText;
            btnStart.Enabled = true;
            btnSetting.Enabled = true;
            this.m_settingsWnd.SetOkBtnState(false);
            btnStop.Enabled = false;
            btnClose.Enabled = true;

            // Set after the UI update, so the next Start click takes the resume path.
            m_bScanStopped = true;
            // When the close was put off because a scan was running, the form closes now that the
            // worker has ended.
            if (m_closeApp)
            {
                m_logWriter.Log(AppResources.ClosedWhenScanning);
                m_logWriter.Close();
                this.Close();
            }
        }

        /// <summary>
        /// Locks the inputs and buttons as for a fresh start, but leaves the maps and error lists
        /// in place.
        /// </summary>
        private void ScanResumed()
        {
            this.txtUser.ReadOnly = this.txtPassword.ReadOnly = this.txtServer.ReadOnly =
                this.txtVault.ReadOnly = this.txtPath.ReadOnly = true;
            m_settingsWnd.SetOkBtnState(true);
            if (m_currentFolder != null)
                m_logWriter.Log(string.Format(AppResources.ScanResumed, m_currentFolder.FullName));

            btnStart.Text = AppResources.ButtonResumeText;
            btnStart.Enabled = false;
            btnSetting.Enabled = false;
            btnStop.Enabled = true;
            btnClose.Enabled = false;
        }

        #endregion Scanning status management

        /// <summary>
        /// Hands the live error list to the dialog. Yes starts the worker with false; since the
        /// scan is not in the stopped state, DoWork takes the retry branch. Any other answer ends
        /// the scan with Start disabled.
        /// </summary>
        private void ShowPostScanDialog()
        {
            //put ui logic to another place
            ErrorFilesDlg errfilesdlg = new ErrorFilesDlg();
            errfilesdlg.FileVersionErrors = this.m_FileVersionErrors;
            DialogResult dr = errfilesdlg.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                //Run the error list process
                this.lblStatus.Text = AppResources.ProcessingFiles;
                // The worker has finished when this dialog shows, so RunWorkerAsync can start it
                // again.
                backgroundWorker1.RunWorkerAsync(false);
            }
            else
            {
                // ScanCompleted enables Start; the lines below disable it again and show the
                // finished-with-errors status.
                ScanCompleted();
                btnStart.Text = AppResources.ButtonStartText;
                btnStart.Enabled = false;
                btnSetting.Enabled = true;
                btnStop.Enabled = false;
                btnClose.Enabled = true;
                lblStatus.Text = AppResources.ScanFinishedWithErrors;
                lblProgress.Text = AppResources.ProgressStatus;
                progressBar1.Value = progressBar1.Minimum;
            }
        }
        #endregion Backgroud worker

        /// <summary>
        /// Only closes started by the user are checked. During a scan this close is always
        /// cancelled; a Yes answer also requests a cancel and sets m_closeApp, so ScanStopped
        /// closes the form once the worker ends.
        /// </summary>
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (m_scanInProgress)
                {
                    if (MessageBox.Show(AppResources.ClosingWhileScanning,
                        AppResources.messageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        //rebut the closure
                        backgroundWorker1.CancelAsync();
                        m_closeApp = true;
                    }
                    e.Cancel = true;
                }
                else
                {
                    // Closing while a scan is paused needs confirmation, because the paused scan
                    // cannot be resumed after closing.
                    if (m_bScanStopped && MessageBox.Show(AppResources.UserClosingWhileScanStoped,
                        AppResources.messageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Final cleanup. It closes the log, writes any collected records to the report, restores
        /// the project file setting if one was changed, deletes the working folder and disposes the
        /// service manager.
        /// </summary>
        private void MainWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_logWriter.Close();

            if (m_ReferenceRecords.Count > 0)
                //  generate the output xml file
                GenerateOutputFile();

            if (null != m_oldInventorProjectFile)
            {
                FileUtil.SetOldInventorProjectFile(m_oldInventorProjectFile);
            }

            try
            {
                //remove the vault directory
                DeleteLocalDir();
                if (null != m_serviceManager)
                    m_serviceManager.Dispose();
            }
            catch (Exception)
            {
                //eat it as we tried and we can be ignored
            }
        }

        /// <summary>
        /// The help topic id is the string stored in helpProvider.Tag; hlpevent is never read, so
        /// the null passed by the F1 key handler works.
        /// </summary>
        private void MainWindow_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            Util.ShowHelp(helpProvider.Tag.ToString());
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            Util.ShowHelp(helpProvider.Tag.ToString());
        }

        /// <summary>
        /// Each input handler copies the text into its field. All but the password handler also
        /// recheck Start, since the password may be empty.
        /// </summary>
        private void txtUser_TextChanged(object sender, EventArgs e)
        {
            m_user = txtUser.Text;
            UpdateButtons();
        }

        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            m_password = txtPassword.Text;
        }

        private void txtServer_TextChanged(object sender, EventArgs e)
        {
            m_server = txtServer.Text;
            UpdateButtons();
        }

        private void txtVault_TextChanged(object sender, EventArgs e)
        {
            m_vault = txtVault.Text;
            UpdateButtons();
        }

        private void txtPath_TextChanged(object sender, EventArgs e)
        {
            m_path = txtPath.Text;
            UpdateButtons();
        }

        /// <summary>
        /// Start is enabled only when user, server, vault and path are all non-empty and no scan
        /// has finished. After a scan finishes, this can only disable the button.
        /// </summary>
        private void UpdateButtons()
        {
            if (String.IsNullOrEmpty(txtUser.Text) || String.IsNullOrEmpty(txtServer.Text) || String.IsNullOrEmpty(txtVault.Text) || String.IsNullOrEmpty(txtPath.Text))
            {
                btnStart.Enabled = false;
                return;
            }

            if (!m_bScanFinished)
                btnStart.Enabled = true;
        }
    }//class
}//namespace
