using System.Collections.Generic;

namespace PurgeDataHealing
{
    /// <summary>
    /// The user configuration file RepairReferences_UserPreferences.config, read and written by
    /// XmlSerializer. ScannedFolders holds "server|vault|folder|time" entries.
    /// </summary>
    public class UserConfiguration
    {
        public List<string> UDPs { get; set; } = new List<string>();
        public string DownloadDirectory { get; set; }
        public List<string> ScannedFolders { get; set; } = new List<string>();
    }
}
