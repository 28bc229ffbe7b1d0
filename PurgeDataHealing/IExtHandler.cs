using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;

namespace PurgeDataHealing
{
    /// <summary>
    /// An extension handler hands out the command handlers for the files it serves.
    /// </summary>
    public interface IExtHandler
    {
        object GetCommandHandler(string command, string filename, string fileClass);
        object GetDefaultCommandHandler(string command);
    }

    /// <summary>
    /// The steps of the "checkreferences" command, in the order the scan calls them.
    /// </summary>
    public interface ICheckReferenceExtHandler
    {
        void SetPhysicalVaultRoot(string directory);
        void SetProjectFile(string projectFilePath);
        void SetFilePath(string parentFolder, string filename);
        bool GetWorkingFolder(out string downloadFolder);
        void Preprocess(File file, DocumentService docService);
        IList FindMissingReferences(FileAssocArray dependencyArray, DocumentService docService);
        void SuggestReplacement();
        Dictionary<string, List<DataModels.ReferenceMatch>> MatchReferences(IList missingReferences, WebServiceManager svcManager);
        void Postprocess();
        Boolean IsInventorDWG(string fullFileName);
        string GetHandlerType();
    }
}
