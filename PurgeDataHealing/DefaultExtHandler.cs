using System;
using System.Collections;
using Autodesk.Connectivity.WebServices;
using System.Collections.Generic;
using Autodesk.Connectivity.WebServicesTools;

namespace PurgeDataHealing
{
	public class ExtHandler
	{
		public ExtHandler()
		{
		}
	}

    /// <summary>
    /// No-op defaults for every handler step; a subclass overrides only what its file type needs.
    /// By default FindMissingReferences and MatchReferences return null rather than an empty
    /// collection, so callers must handle null.
    /// </summary>
    public class CheckReferenceExtHandlerBase : ICheckReferenceExtHandler
    {
        protected string m_phisicalVaultRoot;
        protected string m_parentFolder;
        protected string m_fileName;

        public virtual void SetPhysicalVaultRoot(string directory) { m_phisicalVaultRoot = directory; }
        public virtual void SetProjectFile(string projectFilePath) { }
        public virtual void SetFilePath(string parentFolder, string filename) { m_parentFolder = parentFolder; m_fileName = filename; }
        /// <summary>
        /// Returning false means no download folder is provided.
        /// </summary>
        public virtual bool GetWorkingFolder(out string downloadFolder) { downloadFolder = null; return false; }
        public virtual void Preprocess(File file, DocumentService docService) { }
        public virtual IList FindMissingReferences(FileAssocArray dependencyArray, DocumentService docService) { return null; }
        public virtual void SuggestReplacement() { }
        public virtual Dictionary<string, List<DataModels.ReferenceMatch>> MatchReferences(IList missingReferences, WebServiceManager svcManager) { return null; }
        public virtual void Postprocess() { }
        public virtual Boolean IsInventorDWG(string fullFileName) { return false; }
        public virtual string GetHandlerType() { return null; }
    }

    /// <summary>
    /// Reference handler for file types that do not have special needs.
    /// </summary>
    public class DefaultCheckReferenceExtHandler : CheckReferenceExtHandlerBase
    {
    }

    /// <summary>
    /// Sample extension handler that links in the available handlers for file commands.
    /// </summary>
    public class DefaultExtHandler : IExtHandler
    {
        /// <summary>
        /// Command ID for missing reference check
        /// </summary>
        public const string CHECK_REFERENCES_EXT_HANDLER = "checkreferences";

        /// <summary>
        /// For custom workflows, return the custom implementation here.
        /// </summary>
        public object GetCommandHandler(string command, string filename, string fileClass)
        {
            // filename and fileClass are ignored, so every file gets the default handler for the
            // command.
            return this.GetDefaultCommandHandler(command);
        }

        /// <summary>
        /// Default handlers
        /// </summary>
        public object GetDefaultCommandHandler(string command)
        {
            // An unknown command yields null. Each call creates a new handler, so state set
            // through SetFilePath belongs to that instance alone.
            switch(command)
            {
                case CHECK_REFERENCES_EXT_HANDLER:
                    return new DefaultCheckReferenceExtHandler();
            }

            return null;
        }
    }
}
