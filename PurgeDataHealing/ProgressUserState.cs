using System.Collections.Generic;
using Autodesk.Connectivity.WebServices;

namespace PurgeDataHealing
{
    /// <summary>
    /// What the background worker reports to the window with each progress step.
    /// </summary>
    public class ProgressUserState
    {
        public enum ProgressUserStateType
        {
            Begining,
            Processing,
            NotProcessed,
        }

        public ProgressUserStateType Type { get; set; }
        public object StatusData { get; set; }
        public Folder ParentFolder { get; set; }
        public File CurrentFile { get; set; }
        public IEnumerable<ICheckReferenceExtHandler> Handler { get; set; }
    }
}
