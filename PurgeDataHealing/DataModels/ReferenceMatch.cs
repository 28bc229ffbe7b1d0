using Autodesk.Connectivity.WebServices;

namespace PurgeDataHealing.DataModels
{
    /// <summary>
    /// One candidate for a missing reference: a vault file version and where it lies.
    /// </summary>
    public class ReferenceMatch
    {
        public FilePath FilePath { get; set; }
        public string ParentFileName { get; set; }
        public string Source { get; set; }
        public string RedirectionId { get; set; }
        /// <summary>
        /// True when the candidate lies where the reference's library expects it.
        /// </summary>
        public bool Default { get; set; }
        public PropInst[] properties { get; set; }
    }
}
