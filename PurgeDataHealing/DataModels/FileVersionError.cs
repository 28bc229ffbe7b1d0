using Autodesk.Connectivity.WebServices;

namespace PurgeDataHealing.DataModels
{
    /// <summary>
    /// A file version that failed, kept for the retry offered at the end of the scan.
    /// </summary>
    public class FileVersionError
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int Version { get; set; }
        public File FileVersion { get; set; }
        public Folder ParentFolder { get; set; }
    }
}
