using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using PurgeDataHealing;
using PurgeDataHealing.DataModels;

namespace ExtensionHandlerInventor
{
    // The program also has a namespace named Apprentice; this picks its class.
    using Apprentice = PurgeDataHealing.Apprentice;

    public class CheckReferenceExtHandler : CheckReferenceExtHandlerBase
    {
        private const string SOURCE = "INVENTOR";
        private String m_inventorProjectFile;
        private String m_physicalDocPath;
        private Apprentice m_Apprentice;

        private Autodesk.Connectivity.WebServices.File m_fileVersion;
        public override void SetProjectFile(string projectFilePath)
        {
            m_inventorProjectFile = projectFilePath;
        }

        /// <summary>
        /// Returns false, so the file is not handled, when no project file is set or the file is
        /// itself an .ipj. This must run before FindMissingReferences, because it sets the document
        /// path that method opens.
        /// </summary>
        public override bool GetWorkingFolder(out string downloadFolder)
        {
            // if we are not handled, return null;
            if (String.IsNullOrEmpty(m_inventorProjectFile))
            {
                downloadFolder = null;
                return false;
            }
            string extension = Path.GetExtension(m_fileName);
            if (String.Compare(extension, ".ipj", true) == 0)
            {
                // the file is ipj file, we do not resolve it
                downloadFolder = null;
                return false;
            }
            // else we always handle .iam .idw and .ipt
            if (m_phisicalVaultRoot == null)
            {
                // The physical path cannot be built without the root, so this fails hard instead
                // of returning false.
                throw new Exception("Physical vault root must be set!");
            }
            String physicalPath = FileUtil.GetPhysicalPath(m_phisicalVaultRoot, m_parentFolder);

            
            
            if (!Directory.Exists(physicalPath))
            {
                Directory.CreateDirectory(physicalPath);
            }

            downloadFolder = physicalPath;

            m_physicalDocPath = Path.Combine(physicalPath, m_fileName);

            return true;
        }

        /// <summary>
        /// This must run before FindMissingReferences and MatchReferences. It supplies the project
        /// file and m_fileVersion, whose check-in date bounds the candidate versions.
        /// </summary>
        public override void Preprocess(Autodesk.Connectivity.WebServices.File file, DocumentService docService)
        {
            m_Apprentice = new Apprentice();
            try
            {
                String iprPath = FileUtil.GetPhysicalPath(m_phisicalVaultRoot, m_inventorProjectFile);
                m_Apprentice.ProjectFile = iprPath;
                m_fileVersion = file;

            }
            catch (Exception ex)
            {
                // On failure the Apprentice is disposed and cleared, and the error is rethrown
                // wrapped with the cause attached.
                m_Apprentice.Dispose();
                m_Apprentice = null;
                throw new Exception("Cannot set Inventor project file!", ex);
            }
        }

        /// <summary>
        /// Disposes the Apprentice if one was created and clears the file version. m_Apprentice
        /// itself keeps its reference.
        /// </summary>
        public override void Postprocess()
        {
            if (m_Apprentice != null)
            {
                m_Apprentice.Dispose();
            }

            m_fileVersion = null;

        }

        public override IList FindMissingReferences(FileAssocArray dependencyArray, DocumentService docService)
        {
            // if we are working on substitution file, do nothing.
            bool substitutePart = false;
            Apprentice apprentice = m_Apprentice;
            try
            {
                apprentice.OpenDoc(m_physicalDocPath);
                substitutePart = apprentice.IsSubstitutePart;
                Dictionary<String, ReferenceFileCacheEntry> referenceCache = apprentice.GetCacheReferencedFiles();
                // A substitute part reports no missing references, so an empty list is returned
                // after closing the document.
                if (substitutePart)
                {
                    apprentice.CloseDoc();
                    return new ArrayList();
                }

                HashSet<string> unmatchedFullFileNames = new HashSet<string>();
                Dictionary<string, bool> fullFileNameCheckResults = new Dictionary<string, bool>();
                Dictionary<string, string> redirectionIdMapper = new Dictionary<string, string>();
                
                // NOTE: case insensitive dictionary is needed here, because
                // .NET IO is case-insensitive, and Inventor returns file path based on the way
                // that user created the part. It's possible that user often creates file path in lowercase
                // even though the file name contains uppercase. In this case our matching algorithm
                // will not work because C# will translate a file path from lower case to upper case
                // while in client code, returned path might still contains lower case (depending on
                // the way that Apprentice fetches the file path).
                Dictionary<string, ReferenceFileCacheEntry> fileNameDictionary = new Dictionary<string, ReferenceFileCacheEntry>(StringComparer.OrdinalIgnoreCase);
                // This is keyed by the exact full name so that the lookup when building the result
                // uses the same keys as fullFileNameCheckResults.
                Dictionary<string, ReferenceFileCacheEntry> caseSensitiveFileNameDictionary = new Dictionary<string, ReferenceFileCacheEntry>();
                // Collect all files being referenced by the current file.
                IDictionaryEnumerator enumerator = referenceCache.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ReferenceFileCacheEntry refCacheEntry = enumerator.Value as ReferenceFileCacheEntry;
                    String fileName = refCacheEntry.FullFileName;
                    String justAFileName = Path.GetFileName(fileName);
                    fileNameDictionary[justAFileName] = refCacheEntry;
                    fullFileNameCheckResults[fileName] = false;
                    caseSensitiveFileNameDictionary[fileName] = refCacheEntry;
                    String redirectionId = refCacheEntry.RedirectionId;
                    // If two references share a redirection id, the later full name overwrites the
                    // earlier one.
                    redirectionIdMapper[redirectionId] = fileName;
                    unmatchedFullFileNames.Add(fileName);
                }

                // now check if the file is already in vault
                // For inventor file, the reference id might not be returned
                // we need to check the file name and count is identical
                // If we find a reference which bypass Design Data control, then we'll check file name and count

                if (dependencyArray.FileAssocs != null)
                {
                    HashSet<String> unmatchedFileNames = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
                    foreach (FileAssoc fileAssoc in dependencyArray.FileAssocs)
                    {
                        Autodesk.Connectivity.WebServices.File cldFile = fileAssoc.CldFile;
                        String refIdString = fileAssoc.RefId;
                        // A reference id that maps to a known full name marks that reference as
                        // found in the vault without any name matching.
                        if (refIdString != null && refIdString != String.Empty)
                        {
                            String fullFileName = null;
                            redirectionIdMapper.TryGetValue(refIdString, out fullFileName);
                            if (fullFileName != null)
                            {
                                fullFileNameCheckResults[fullFileName] = true;
                                unmatchedFullFileNames.Remove(fullFileName);
                            }
                            else
                            {
                                // An unknown or empty reference id falls back to matching by
                                // version name.
                                unmatchedFileNames.Add(cldFile.VerName); // this is our last chance
                            }
                        }
                        else
                        {
                            unmatchedFileNames.Add(cldFile.VerName); // this is our last chance
                        }
                    }

                    // 1. count how many files for the same filename we have
                    Dictionary<String, int> fileNameCounters = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    Dictionary<String, List<String>> fileNameFullNameDictionary = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    foreach (String fullFileName in unmatchedFullFileNames)
                    {
                        String fileName = Path.GetFileName(fullFileName);
                        if (fileNameCounters.ContainsKey(fileName))
                        {
                            int fileNameCount = fileNameCounters[fileName];
                            fileNameCounters[fileName] = fileNameCount + 1;
                            fileNameFullNameDictionary[fileName].Add(fullFileName);
                        }
                        else
                        {
                            fileNameCounters[fileName] = 1;
                            fileNameFullNameDictionary[fileName] = new List<string>();
                            fileNameFullNameDictionary[fileName].Add(fullFileName);
                        }
                    }

                    foreach (String fullFileName in unmatchedFullFileNames)
                    {
                        String fileName = Path.GetFileName(fullFileName);
                        int fileNameCount = 0;
                        fileNameCounters.TryGetValue(fileName, out fileNameCount);
                        // the count on our side is at most one, and the server side
                        // has a file with the same name.
                        if (fileNameCount <= 1 && unmatchedFileNames.Contains(fileName))
                        {
                            // we matched it.
                            fullFileNameCheckResults[fullFileName] = true;
                        }
                    }
                }

                IList missingRefList = new ArrayList();
                // Compose a reverse missing reference list
                foreach (String fullFileName in fullFileNameCheckResults.Keys)
                {
                    bool fileIsInVault = fullFileNameCheckResults[fullFileName];
                    if (!fileIsInVault)
                    {
                        missingRefList.Add(caseSensitiveFileNameDictionary[fullFileName]);
                    }
                }

                apprentice.CloseDoc();

                return missingRefList;
            }
            catch (Exception ex)
            {

                // Errors from closing the document are swallowed so that the original exception is
                // the one propagated.
                try
                {
                    apprentice.CloseDoc();
                }
                catch (Exception)
                {

                }
                throw ex;
            }
        }



        public override Dictionary<String, List<ReferenceMatch>> MatchReferences(IList missingReferences,
                                                                        WebServiceManager svcManager)
        {
            DocumentService docSvc = svcManager.DocumentService;
            int missingReferencesCount = missingReferences.Count;
            ReferenceFileCacheEntry[] missingReferenceArray = new ReferenceFileCacheEntry[missingReferencesCount];
            String[] missingFileNames = new String[missingReferencesCount];
            for (int i = 0; i < missingReferences.Count; i++)
            {
                ReferenceFileCacheEntry refCacheEntry = missingReferences[i] as ReferenceFileCacheEntry;
                missingFileNames[i] = Path.GetFileName(refCacheEntry.FullFileName);
                missingReferenceArray[i] = refCacheEntry;
            }

            // The result is indexed in parallel with missingFileNames; each entry may be null when
            // no history was found.
            List<FilePath[]> possibleFileVersions = FileUtil.GetFilePathsByHistoricalNames(svcManager.PropertyService, docSvc, missingFileNames);

            List<long> fileMasterIdList = new List<long>();
            Dictionary<long, string> masterIdToFilePathDictionary = new Dictionary<long, string>();
            List<long>[] missingRefMasterIds = new List<long>[missingReferencesCount];
            // the ref id might not be unique
            Dictionary<long, List<Autodesk.Connectivity.WebServices.File>> masterIdFileDictionary = new Dictionary<long, List<Autodesk.Connectivity.WebServices.File>>();

            // find the MIDs of the matched files.
            // Dedupe different versions
            for (int i = 0; i < missingReferencesCount; i++)
            {
                missingRefMasterIds[i] = new List<long>();
                FilePath[] filePaths = possibleFileVersions[i];
                if (filePaths != null)
                {
                    for (int j = 0; j < filePaths.Length; j++)
                    {
                        long fileMasterId = filePaths[j].File.MasterId;
                        if (!masterIdFileDictionary.ContainsKey(fileMasterId))
                        {
                            masterIdFileDictionary[fileMasterId] = new List<Autodesk.Connectivity.WebServices.File>();
                        }
                        List<Autodesk.Connectivity.WebServices.File> filesList = masterIdFileDictionary[fileMasterId];
                        filesList.Add(filePaths[j].File);

                        // A master id goes once into the list of each missing reference whose
                        // history returned it, so references with the same name share it.
                        if (!masterIdToFilePathDictionary.ContainsKey(fileMasterId))
                        {
                            fileMasterIdList.Add(fileMasterId);

                            masterIdToFilePathDictionary[fileMasterId] = filePaths[j].Path;
                        }
                        if (!missingRefMasterIds[i].Contains(fileMasterId))
                            missingRefMasterIds[i].Add(fileMasterId);
                    }
                }
            }

            // we cannot make sure each missing reference will be "matched"
            // let's build a dictionary.
            Dictionary<String, List<ReferenceMatch>> refAndMatchedFileList = new Dictionary<String, List<ReferenceMatch>>();

            for (int index = 0; index < missingReferencesCount; index++)
            {
                // this is an absolute path under vault, if we are refering the file outside vault
                // then this is still "something under vault" :)
                Dictionary<long, FilePath> masterIdMatchedFileVersion = new Dictionary<long, FilePath>();
                ReferenceFileCacheEntry missingRefEntry = missingReferenceArray[index];
                // Every missing reference gets an entry, possibly an empty list, so callers can
                // see which references were left unmatched.
                refAndMatchedFileList[missingRefEntry.FullFileName] = new List<ReferenceMatch>();
                // build the library file path in which we are supposed to get
                // if we are takingo something from library it does not exist
                String defaultfilePath = null;
                if (missingRefEntry.NewLibraryName != null && missingRefEntry.NewLibraryPath != null)
                {
                    String vaultURIString = m_Apprentice.GetLibraryVault(missingRefEntry.NewLibraryName);
                    if (!String.IsNullOrEmpty(vaultURIString))
                    {
                        String libraryFilePath = missingRefEntry.NewLibraryPath;
                        // This resolves the library path relative to the library vault URI.
                        // AbsolutePath keeps only the path part, which is then compared as an
                        // exact string with the matched vault folder path.
                        Uri uri = new Uri(new Uri(vaultURIString), libraryFilePath);
                        defaultfilePath = uri.AbsolutePath;
                    }
                }
                List<long> masterIds = missingRefMasterIds[index];
                foreach (long masterId in masterIds)
                {
                    // The 1900 floor lets any real check-in date win the first comparison, which
                    // is reset for each master id. For a parent checked in at 10:00 with
                    // candidates at 08:00, 09:30 and 11:00, the 09:30 version is kept because it
                    // is the latest one strictly before the parent.
                    DateTime matchTime = new DateTime(1900,1,1);
                    List<Autodesk.Connectivity.WebServices.File> candidateVersions = masterIdFileDictionary[masterId];
                    if (candidateVersions != null)
                    {
                        string formatString = "yyyy-MM-dd HH:mm:ss";
                        // find the latest file version that is equal or less than current file version
                        string dbgStr = String.Empty;
                        dbgStr +=
                            String.Format("TP_{0}", m_fileVersion.CkInDate.ToString(formatString));
                        for (int i = 0; i < candidateVersions.Count; i++)
                        {
                            Autodesk.Connectivity.WebServices.File candidateVersion = candidateVersions[i];
                            // some inventor files can refer LocalLib files that has share part flag. We don't care.
                            if (String.Compare(candidateVersion.VerName, missingFileNames[index], true) != 0)
                            {
                                continue;
                            }

                            dbgStr += String.Format("|TC{0}_{1}", candidateVersion.VerNum, candidateVersion.CkInDate.ToString(formatString));
                            // only when we find a file that checked in before then.
                            if (candidateVersion.CkInDate < m_fileVersion.CkInDate
                                && candidateVersion.CkInDate > matchTime)
                            {
                                FilePath filePath = new FilePath();
                                filePath.Path = masterIdToFilePathDictionary[masterId];
                                filePath.File = candidateVersion;
                                masterIdMatchedFileVersion[masterId] = filePath;
                                matchTime = candidateVersion.CkInDate;
                            }
                        }
                        // No match is recorded when no candidate version was checked in before the
                        // parent.
                        if (masterIdMatchedFileVersion.ContainsKey(masterId))
                        {
                            ReferenceMatch match = new ReferenceMatch();
                            match.FilePath = masterIdMatchedFileVersion[masterId];
                            match.ParentFileName = m_fileVersion.Name;
                            match.Source = SOURCE;
                            match.RedirectionId = missingRefEntry.RedirectionId;
                            
                            // if this match is same with the default file path from library
                            if (match.FilePath.Path == defaultfilePath)
                            {
                                match.Default = true;
                            }

                            refAndMatchedFileList[missingRefEntry.FullFileName].Add(match);
                        }
                    }
                }
            }

            return refAndMatchedFileList;
        }
        /// <summary>
        /// A separate Apprentice is created and disposed for each call, independent of the one used
        /// for the current document.
        /// </summary>
        public override bool IsInventorDWG(string fullFileName)
        {
            using (Apprentice app = new Apprentice())
            {
                return app.IsInventorDWG(fullFileName);
            }
        }

        public override string GetHandlerType()
        {
            return SOURCE;
        }
    }
}
