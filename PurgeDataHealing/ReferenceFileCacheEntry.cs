namespace PurgeDataHealing
{
    /// <summary>
    /// One reference of the open document, as Apprentice reads it: the original name, redirection
    /// id and index, library and locations. The new name and library stay empty until
    /// SetCacheReferencedFileName sets them.
    /// </summary>
    public class ReferenceFileCacheEntry
    {
        public ReferenceFileCacheEntry(string fullFileName, bool isDatabaseRedirection, string redirectionId, int redirectionIndex,
            string libraryName, string libraryPath, string lastLocation, string resolvedPath)
        {
            FullFileName = fullFileName;
            IsDatabaseRedirection = isDatabaseRedirection;
            RedirectionId = redirectionId;
            RedirectionIndex = redirectionIndex;
            OriginalLibraryName = libraryName;
            OriginalLibraryPath = libraryPath;
            LastLocation = lastLocation;
            ResolvedPath = resolvedPath;
        }

        public string FullFileName { get; private set; }
        public string OriginalFullFileName { get { return FullFileName; } }
        /// <summary>
        /// True for a native reference, false for a foreign one.
        /// </summary>
        public bool IsDatabaseRedirection { get; private set; }
        public string RedirectionId { get; private set; }
        public int RedirectionIndex { get; set; }
        public string OriginalLibraryName { get; private set; }
        public string OriginalLibraryPath { get; private set; }
        public string LastLocation { get; private set; }
        public string ResolvedPath { get; private set; }
        public string NewFullFileName { get; set; }
        public string NewLibraryName { get; set; }
        public string NewLibraryPath { get; set; }
    }
}
