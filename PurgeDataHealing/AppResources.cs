/*
 * Holds the program's user-visible texts as compile-time constants: accepted server versions,
 * captions, button and status words, sign-in and folder errors, scan progress lines, end-of-scan
 * messages and help texts. Strings with {0}, {1} or {2} are composite format patterns, so the
 * caller must pass at least as many arguments as the highest index plus one, or string.Format
 * throws a FormatException. Util reads UtilName and the two help texts from here.
 */
namespace PurgeDataHealing
{
    /// <summary>
    /// The program's texts: messages, status lines, log lines and the help of each window.
    /// </summary>
    public static class AppResources
    {
        // Accepted server product versions, ';'-separated: "major" and "major.minor".
        public const string ADMS_Version = "19;20;21;22";
        /// <summary>
        /// Lists the same four major versions as ADMS_Version, each with minor version 0, in the
        /// same order.
        /// </summary>
        public const string ADMS_ServicePack_Version = "19.0;20.0;21.0;22.0";

        /// <summary>
        /// Util.ShowHelp uses UtilName as its message box caption; MainWindowCaption and
        /// messageBoxCaption hold the same text but are separate constants, so changing one leaves
        /// the others as they are.
        /// </summary>
        public const string UtilName = "Purge Data Healing";
        public const string MainWindowCaption = "Purge Data Healing";
        public const string messageBoxCaption = "Purge Data Healing";
        public const string Warning = "Warning";
        /// <summary>
        /// Ends in a colon and a space so that a message can be appended directly.
        /// </summary>
        public const string Error = "Error: ";
        public const string ErrorOccurred = "An error occurred: {0}";

        public const string ButtonStartText = "Start";
        public const string ButtonResumeText = "Resume";
        public const string Ready = "Ready";
        public const string ProgressStatus = "Progress";
        /// <summary>
        /// {0} takes one argument, so "Progress in {0}" with "$/Designs" reads "Progress in
        /// $/Designs".
        /// </summary>
        public const string Progress = "Progress in {0}";
        public const string LoggingIn = "Signing in...";
        public const string ProcessingFiles = "Processing files...";

        public const string InvalidServer = "The server cannot be reached.";
        public const string InvalidVault = "The vault does not exist on this server.";
        public const string InvalidCredentials = "The user name or password is wrong.";
        public const string IncompatibleServer = "The server's version is not supported.";
        public const string InCompatibleServicePack = "The server's service pack is not supported.";
        public const string UserNotAdministrator = "The user does not have the Administrator role.";
        public const string UnknownLoginError = "Sign-in failed for an unknown reason.";
        public const string InvalidUserSuppliedPath = "The vault path does not exist.";

        public const string noWritePermission = "The output, log or configuration folder is missing or not writable.";
        public const string ConfigurationFilePathInvalid = "The configuration folder is missing or not writable.";
        public const string LogFilePathInvalid = "The log folder is missing or not writable.";
        public const string OutputFilePathInvalid = "The output folder is missing or not writable.";
        public const string ConfigFileNotReadable = "The configuration file RepairReferences_UserPreferences.config cannot be read from the configuration folder.";
        /// <summary>
        /// The placeholders are out of order: the first format argument ({0}) is the time of the
        /// earlier scan and the second ({1}) is the folder, so the time must be passed first.
        /// </summary>
        public const string FolderAlreadyScanned = "The folder {1} was already scanned on {0}. Scan it again?";
        /// <summary>
        /// This text asks before a scan without a project file, while InventorProjFileEmptyMsg
        /// below reports that no scan was started.
        /// </summary>
        public const string InventorProjectFileEmpty = "No project file is set, so CAD files will not be checked. Start anyway?";
        public const string InventorProjFileEmptyMsg = "The scan was not started: no project file is set.";
        public const string InventorPrjDownload = "Downloading the project file {0}";
        public const string InventorProjectFileInvalid = "The project file cannot be downloaded or set.";
        public const string CannotUpdateContext = "The vault's search context cannot be read.";
        public const string ErrorWritingXML = "The review sheet cannot be written.";

        public const string GatheringDirStruct = "Gathering the folders under {0}";
        public const string ProcessingFilesDownload = "Processing files, downloading under {0}";
        /// <summary>
        /// Takes two arguments, the current count and then the total, so 3 and 40 give "Processing
        /// 3/40".
        /// </summary>
        public const string ProcessingXofY = "Processing {0}/{1}";
        public const string ProcessingVersionXinY = "Version {0} ({1}) into {2}";
        public const string UsingHandler = "Using handler {0}";
        public const string MissingRef = "{0} missing reference(s)";
        /// <summary>
        /// Takes three arguments; {2} is a count, so 2 gives "2 candidate(s)".
        /// </summary>
        public const string ReferenceMatch = "Reference {0}: {1}, {2} candidate(s)";
        public const string FileProcessed = "Processed {0}";
        public const string NoNeedToProcess = "{0} does not need processing";
        public const string NoCADApplication = "The CAD handler cannot be loaded.";
        public const string ErrorInExtensionHandler = "Error while processing {0}";

        public const string ConfirmStopScan = "Stop the scan?";
        public const string ScanStopped = "Scan stopped in {0}";
        public const string ScanResumed = "Scan resumed in {0}";
        public const string ClosingWhileScanning = "A scan is running. Stop it and close?";
        public const string UserClosingWhileScanStoped = "The scan is stopped and not finished. Close anyway?";
        public const string ClosedWhenScanning = "Closed during a scan.";
        /// <summary>
        /// This string and ConsecutiveFailuresMsg both write the count 25 into their text and have
        /// no placeholder for it.
        /// </summary>
        public const string ConsecutiveFailures = "25 files failed in a row; the scan stopped.";
        public const string ConsecutiveFailuresMsg = "25 files failed in a row, so the scan was stopped. See the log for details.";
        public const string ScanFinishedWithErrors = "The scan finished with errors.";
        public const string ScanSuccess = "The scan finished.";
        public const string ScanSuccessful = "The scan finished. The review sheet is in the output folder.";

        // Help texts, named by the help topic ids of the windows.
        public const string ID_PURGEUTILITY_MAIN =
            "Sign in with user, password, server and vault, name the vault folder to scan ($ is the root) and click Start. " +
            "Each CAD file version under the folder is checked for references that the vault does not know; " +
            "the review sheet (XML) in the output folder lists them with the files that once carried the missing name. " +
            "Stop halts the scan between files and Resume goes on. Settings sets the project file and the folders.";
        /// <summary>
        /// Util.HelpText compares the topic id with the literal "ID_PURGEUTILITY_SETTINGS", not
        /// with this constant's name, so renaming the constant does not change which id selects
        /// this text.
        /// </summary>
        public const string ID_PURGEUTILITY_SETTINGS =
            "Project file: the vault path of the design project file that the scan uses. " +
            "Configuration folder: where RepairReferences_UserPreferences.config is read and saved. " +
            "Log and output folders: where the log and the review sheet are written; each must be writable. " +
            "Process all versions: check every version instead of only the kept ones.";
    }
}
