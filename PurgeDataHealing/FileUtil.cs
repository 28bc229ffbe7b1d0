/*
 * Helpers around the Vault web services that map between server vault paths ("$/...") and local
 * physical paths, download files in fixed-size parts, look up file versions and property values,
 * and search by property value. UpdateContext fills two static fields, the historical name
 * property id and the root folder id, that the historical-name searches read, so it has to run
 * before them. DownloadAndFixupInventorProjectFile downloads a project file, makes it active in an
 * Apprentice instance and remaps its libraries. It hands back the prior project file, which
 * SetOldInventorProjectFile takes to set it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.Connectivity.WebServices;
using File = Autodesk.Connectivity.WebServices.File;
using System.Linq;

namespace PurgeDataHealing
{
    public class FileUtil
    {

        /// <summary>
        /// Strips every leading '$', '/' and '\' and switches '/' to '\' before combining with the
        /// root. For root "C:\V\Sample" and "$/Designs/a.iam", the trimmed part is "Designs\a.iam"
        /// and the result is "C:\V\Sample\Designs\a.iam".
        /// </summary>
        public static string GetPhysicalPath(string physicalVaultRoot, string serverVaultPath)
        {
            //$/Designs/Inventor_BaseLine_Files/12666_BaseLine.iam
            string physicalPath = Path.Combine(physicalVaultRoot,
                                    serverVaultPath.TrimStart(new char[] { '$', '/', '\\' })
                                        .Replace("/", "\\"));
            //C:\Users\All Users\Autodesk\Vault 2013\Vaults\Sample\Designs\Inventor_BaseLine_Files
            return physicalPath;
        }

        //First param has the format "C:\Users\All Users\Autodesk\Vault 2013\Vaults\Sample"
        //Second param has format c:\Users\All Users\Autodesk\Vault 2013\Vaults\Sample\Designs\Inventor_BaseLine_Files
        //Output : $/Designs/Inventor_BaseLine_Files
        public static string GetVaultPath(string physicalVaultRoot, string physicalVaultPath)
        {
            // Trailing backslashes are removed from the root so the separator check below looks at
            // the character right after the root.
            physicalVaultRoot = physicalVaultRoot.TrimEnd(new char[] { '\\' });
            // The match ignores case and counts only when it starts at index 0; a root found later
            // in the path, or not at all, returns null.
            int idx = physicalVaultPath.IndexOf(physicalVaultRoot, StringComparison.CurrentCultureIgnoreCase);
            // The root must end at a separator, so "C:\V\Sample2\x" is not under "C:\V\Sample".
            if (idx == 0 && (physicalVaultPath.Length == physicalVaultRoot.Length || physicalVaultPath[physicalVaultRoot.Length] == '\\'))
            {
                // For root "C:\V\Sample" and path "C:\V\Sample\Designs\A", this leaves
                // "\Designs\A", which becomes "$/Designs/A"; a path equal to the root yields "$".
                string serverPath = physicalVaultPath.Substring(physicalVaultRoot.Length);
                serverPath = "$" + serverPath;
                return serverPath.Replace('\\', '/');
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the copy at localDir plus file.Name, the same location DownloadFileInParts
        /// writes to; any exception, such as one for a missing directory, is swallowed.
        /// </summary>
        public static void CleanFileVersion(File file, DocumentService docSvc, string localDir)
        {
            try
            {

                System.IO.File.Delete(Path.Combine(localDir, file.Name));
            }
            catch (Exception ex)
            {
            }

        }//method CleaFileVersion

        /// <summary>
        /// Writes the file to localDir under its Vault name by requesting ranges of at most
        /// partSize bytes. A 60,000,000-byte file takes two requests: 0 to 51,380,224, then
        /// 51,380,224 to 60,000,000.
        /// </summary>
        public static void DownloadFileInParts(File file, DocumentService docSvc, string localDir)
        {

            const int partSize = 51380224;
            FileStream filStrm = null;
            try
            {


                long offset = 0;
                // File.Create overwrites any existing file of the same name.
                filStrm = System.IO.File.Create(Path.Combine(localDir, file.Name));


                // Zero-byte files skip the loop and leave an empty file.
                while (offset < file.FileSize)
                {
                    long nextOffset = offset + partSize;
                    // Capping at FileSize keeps the last request from reaching past the end of the
                    // file.
                    if (nextOffset > file.FileSize)
                    {
                        nextOffset = file.FileSize;
                    }

                    byte[] fileBytes = docSvc.DownloadFilePart(file.Id, offset, nextOffset, true).Bytes;


                    filStrm.Write(fileBytes, 0, fileBytes.Length);

                    // The offset advances by the bytes actually returned, so the next request
                    // begins where this write ended.
                    offset += fileBytes.Length;

                }
            }
            finally
            {
                // The stream is closed on success and on failure; a failed download leaves the
                // bytes written so far in the file.
                if (filStrm != null)
                    filStrm.Close();
            }
        }//Method DownloadFileInParts

        /// <summary>
        /// Same part-by-part download as DownloadFileInParts, but the caller gives the full target
        /// path, so the file can be stored under any name or folder.
        /// </summary>
        public static void DownloadFileWithPhysicalName(File file, DocumentService docSvc, string localFilePath)
        {
            const int partSize = 51380224;
            FileStream filStrm = null;
            try
            {
                long offset = 0;
                filStrm = System.IO.File.Create(localFilePath);
                while (offset < file.FileSize)
                {
                    long nextOffset = offset + partSize;
                    if (nextOffset > file.FileSize)
                    {
                        nextOffset = file.FileSize;
                    }

                    byte[] fileBytes = docSvc.DownloadFilePart(file.Id, offset, nextOffset, true).Bytes;


                    filStrm.Write(fileBytes, 0, fileBytes.Length);

                    offset += fileBytes.Length;

                }
            }
            finally
            {
                if (filStrm != null)
                    filStrm.Close();
            }
        }//Method DownloadFileWithPhysicalName

        /// <summary>
        /// Downloads the project file named by its server path to its physical location under the
        /// vault root and makes it the active project file of an Apprentice instance. It then
        /// points each library at the physical path derived from that library's vault path. Any
        /// failure is rethrown wrapped in the download failure message.
        /// </summary>
        public static void DownloadAndFixupInventorProjectFile(DocumentService docService, string physicalVaultRoot, string projectFile, out string oldProjectFile)
        {
            Apprentice appTemp = null;
            try
            {
                // The out parameter must be assigned on every path; it stays null unless the
                // project file is found.
                oldProjectFile = null;
                //Download the project file
                appTemp = new Apprentice();

                string physicalProjectFile = GetPhysicalPath(physicalVaultRoot, projectFile);
                string projectDirPath = Path.GetDirectoryName(physicalProjectFile);
                string projectFileName = Path.GetFileName(physicalProjectFile);

                // The folder is created first because File.Create in the download does not create
                // missing directories.
                if (!Directory.Exists(projectDirPath))
                {
                    Directory.CreateDirectory(projectDirPath);
                }

                // The lookup is by file name only, so it can return files in several folders; the
                // loop picks the one whose full path matches projectFile, ignoring case. Only one
                // name is sent, so only the first array is read.
                FilePathArray[] projFilePathArrays = docService.GetLatestFilePathsByNames(new string[] { projectFileName });
                bool projFileFound = false;
                foreach (FilePath fp in projFilePathArrays[0].FilePaths)
                {
                    if (fp != null && String.Compare(fp.Path, projectFile, true) == 0)
                    {
                        var projFile = fp.File;
                        DownloadFileWithPhysicalName(projFile, docService, physicalProjectFile);
                        oldProjectFile = appTemp.ProjectFile; //Store the current project file to set back later.
                        appTemp.ProjectFile = physicalProjectFile;
                        projFileFound = true;
                        break;
                    }
                }
                if (!projFileFound)//if the project file is not downloaded
                    throw new Exception("No project file found!");

                //Get the library mapping.
                string[] paramKeyNames = new string[0];
                string[] paramValues = new string[0];
                int paramNr = 0;
                appTemp.Libraries(out paramNr, ref paramKeyNames, ref paramValues);

                for (int i = 0; i < paramNr;i++)
                {
                    // Libraries that have no vault path keep their current setting.
                    var vaultPath =  appTemp.GetLibraryVault(paramKeyNames[i]);
                    if (!String.IsNullOrEmpty(vaultPath))
                    {
                        var libPath = GetPhysicalPath(physicalVaultRoot, vaultPath);
                        // A failure to set one library is ignored, so the remaining libraries are
                        // still remapped.
                        try
                        {
                            appTemp.SetLibrary(paramKeyNames[i], libPath, vaultPath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Inventor project file download failed!", ex);
            }
            finally
            {
                // The Apprentice instance is disposed whether the download and remapping succeeded
                // or not.
                if (appTemp != null)
                    appTemp.Dispose();
            }
        }

        /// <summary>
        /// Sets the project file back through a fresh Apprentice instance; null leaves the current
        /// setting untouched.
        /// </summary>
        public static void SetOldInventorProjectFile(string oldInventorProjectFile)
        {
            using (Apprentice appTemp = new Apprentice())
            {
                if (oldInventorProjectFile != null)
                    appTemp.ProjectFile = oldInventorProjectFile;
            }
        }

        /// <summary>
        /// Gets the latest file version based on a given server vault path
        /// </summary>
        public static File GetLastestFileVersionByPath(DocumentService docService, string serverVaultPath)
        {
            try
            {
                // The "c:\temp" root serves only to let GetPhysicalPath split off the file name;
                // for "$/Designs/a.iam" the name is "a.iam".
                string physicalPath = GetPhysicalPath("c:\\temp", serverVaultPath);
                string fileName = Path.GetFileName(physicalPath);

                FilePathArray[] filePathArrays = docService.GetLatestFilePathsByNames(new string[] { fileName });
                foreach (FilePath fp in filePathArrays[0].FilePaths)
                {
                    // Paths are compared with case-sensitive equality, unlike the case-insensitive
                    // match in DownloadAndFixupInventorProjectFile; no match returns null.
                    if (fp != null && fp.Path == serverVaultPath)
                    {
                        return fp.File;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get latest file version!", ex);
            }
        }

        /// <summary>
        /// Gets the file revisions based on a given server vault path
        /// </summary>
        public static File[] GetFileVersionsByPath(DocumentService docService, string serverVaultPath)
        {
            try
            {
                string physicalPath = GetPhysicalPath("c:\\temp", serverVaultPath);
                string fileName = Path.GetFileName(physicalPath);

                FilePathArray[] filePathArrays = docService.GetLatestFilePathsByNames(new string[] { fileName });
                foreach (FilePath fp in filePathArrays[0].FilePaths)
                {
                    if (fp != null && fp.Path == serverVaultPath)
                    {
                        // The matched entry is the latest version, and its MasterId fetches every
                        // version of the same file.
                        return docService.GetFilesByMasterId(fp.File.MasterId);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get file versions!", ex);
            }
        }

        /// <summary>
        /// Reads a single property for the file, found through the file property definition whose
        /// display name matches. Returns null when no definition matches or no instance comes back
        /// for this file and definition; if several definitions share the name, the first one is
        /// used.
        /// </summary>
        public static PropInst GetUDP(WebServiceManager serviceManager, File file, string propDispName)
        {
            PropDef[] propDefs = serviceManager.PropertyService.GetPropertyDefinitionsByEntityClassId("FILE");

            var v = from n in propDefs
                    where n.DispName == propDispName
                    select n;
            if (v.Count() == 0)
                return null;

            PropDef propDef = v.First();

            PropInst[] propInsts = serviceManager.PropertyService.GetProperties(
                "FILE",
                new long[] { file.Id },
                new long[] { propDef.Id }
                );
            try
            {
                var q1 = from n in propInsts where n.EntityId == file.Id && n.PropDefId == propDef.Id select n;
                // First throws on an empty sequence, and the query throws on a null array; the
                // catch below turns either case into the null return.
                return q1.First();
            }
            catch (Exception)
            {
            }

            return null;

        }//Method GetUDP

        /// <summary>
        /// Reads, in one server call, every property whose definition display name appears in
        /// propDispNames. Returns null when no name matches; otherwise the server array is returned
        /// as it is.
        /// </summary>
        public static PropInst[] GetUDPs(WebServiceManager serviceManager, File file, List<string> propDispNames)
        {
            PropDef[] propDefs = serviceManager.PropertyService.GetPropertyDefinitionsByEntityClassId("FILE");

            var v = from n in propDefs
                    where propDispNames.Contains(n.DispName)
                    select n;
            if (v.Count() == 0)
                return null;

            // The query runs again on each Count and ElementAt call; ids keep the order in which
            // the server listed the definitions.
            long[] propIds = new long[v.Count()];
            for (int i = 0; i < v.Count(); i++)
            {
                propIds[i] = v.ElementAt(i).Id;
            }

            PropInst[] props = serviceManager.PropertyService.GetProperties(
                "FILE",
                new long[] { file.Id },
                propIds
                );
            return props;
        }//Method GetUDPs 

        public static void GetAllUDPDefinitions(PropertyService propertySvc)
        {
            PropDef[] propDefs = propertySvc.GetPropertyDefinitionsByEntityClassId("FILE");
        }//Method GetAllUDPDefinitions

        /// <summary>
        /// Unlike the overload above, a null server result becomes an empty array, so callers can
        /// loop without a null check.
        /// </summary>
        public static PropInst[] GetUDPs(
            PropertyService propertySvc,
            File file,
            long[] propIds)
        {
            PropInst[] propInsts = propertySvc.GetProperties(
                "FILE",
                new long[] { file.Id },
                propIds
                );
            if (propInsts != null)
                return propInsts;
            else
                return new PropInst[0];
        }

        /// <summary>
        /// Constructs a dictionary with propId as key and the property definition as value
        /// </summary>
        public static Dictionary<long, PropDef> GetUDPDefinitionMapping(PropertyService propertySvc,
            IEnumerable<string> propDispNames)
        {
            PropDef[] propDefs = propertySvc.GetPropertyDefinitionsByEntityClassId("FILE");

            var v = from n in propDefs
                    where propDispNames.Contains(n.DispName)
                    select n;

            Dictionary<long, PropDef> dict = new Dictionary<long, PropDef>();

            foreach (var item in v)
            {
                // Assigning by index instead of Add makes a repeated id overwrite rather than
                // throw; names with no definition are absent, and no match yields an empty
                // dictionary.
                dict[item.Id] = item;
            }

            return dict;
        }//Method GetUDPDefinitionMapping

        /// <summary>
        /// Returns every version when processAllVersions is set; otherwise it keeps, in their
        /// original order, only the versions that pass at least one of the tests below.
        /// </summary>
        public static File[] GetFilterdFileVersions(DocumentService docSvc, ItemService itemSvc, InformationService infoSvc, File file, bool processAllVersions)
        {
            //Get all file versions                 
            long fileMasterId = file.MasterId;
            File[] vers = docSvc.GetFilesByMasterId(fileMasterId);

            if (processAllVersions)
                return vers;

            List<File> verList = new List<File>();

            //Check if Vault contains the Consume state and the Max File Id, Max CheckIN version
            Autodesk.Connectivity.WebServices.Product[] prods = infoSvc.GetSystemProducts();
            // The product list is read once per call, before the loop, and enables the item lookup
            // only when it contains the named product.
            bool isPS = false;
            foreach (Autodesk.Connectivity.WebServices.Product prod in prods)
            {
                if (prod.ProductName == "Autodesk.Productstream")
                {
                    isPS = true;
                    break;
                }
            }
            foreach (File ver in vers)
            {
                // Tests run in order and the first match adds the version, so no version is added
                // twice; the item query runs only for versions that fail the first three tests.
                if (ver.FileRev != null && ver.FileRev.MaxFileId == ver.Id)  //Max File for Filerevsion
                { verList.Add(ver); }
                else if (ver.MaxCkInVerNum == ver.VerNum)  //Max version.
                { verList.Add(ver); }
                else if (ver.FileLfCyc != null && ver.FileLfCyc.Consume)  //Consume
                { verList.Add(ver); }
                else if (isPS)//System Product list contaisn PS
                {
                    //Get all the items associated with the file version.
                    Item[] items = itemSvc.GetItemsByFileId(ver.Id);

                    //If date is not minimum for a version then this is also added in the list
                    foreach (Item item in items)
                    {
                        // An item whose EffStart is more than one day past DateTime.MinValue keeps
                        // the version; an EffStart equal to DateTime.MinValue gives 0 days and is
                        // passed over.
                        if ((item.EffStart - DateTime.MinValue).Days > 1)
                        {
                            verList.Add(ver);
                            break;
                        }
                    }

                }
            }//foreach version
            return verList.ToArray();
        }//GetFilterdFileVersions

        /// <summary>
        /// Matches on the system name, not on the display name the UDP helpers use; returns null
        /// when no definition matches.
        /// </summary>
        public static PropDef GetPropertyDefinition(
            PropertyService propService,
            string propName)
        {
            PropDef[] propDefs = propService.GetPropertyDefinitionsByEntityClassId("FILE");
            var v = from n in propDefs
                    where n.SysName == propName
                    select n;
            if (v.Count() == 0)
                return null;

            return v.First();
        }

        public static List<File> FindFilesByPropertyValue(
            DocumentService docSvc,
            long[] foldIds,
            string propertyValue,
            long propDefId)
        {
            List<File> filesWithPropertyValue = new List<File>();
            try
            {
                //First level search condition.
                var firstSrchCond = new SrchCond();
                firstSrchCond.PropDefId = propDefId;
                firstSrchCond.SrchOper = 3;
                firstSrchCond.SrchTxt = propertyValue;
                firstSrchCond.PropTyp = PropertySearchType.SingleProperty;
                firstSrchCond.SrchRule = SearchRuleType.Must;

                string bookmark = string.Empty;
                SrchStatus status = null;
                // The first pass always runs because status starts null; later passes continue
                // while fewer files than TotalHits have been collected, with bookmark carrying the
                // search position from page to page.
                while (status == null || filesWithPropertyValue.Count < status.TotalHits)
                {
                    File[] files = docSvc.FindFilesBySearchConditions(
                        new SrchCond[] { firstSrchCond },
                        null,
                        foldIds,
                        true,
                        false,
                        ref bookmark,
                        out status);
                    filesWithPropertyValue.AddRange(files);
                }
            }
            catch (Exception ex)
            {
                // A failed page is rethrown rather than returning the files gathered so far as if
                // they were all.
                throw;
            }

            return filesWithPropertyValue;
        }

        public static List<FileFolder> FindFileFoldersByPropertyValue(DocumentService docSvc,
            long[] foldIds,
            string propertyValue,
            long propDefId)
        {
            List<FileFolder> filesWithPropertyValue = new List<FileFolder>();
            try
            {
                //First level search condition.
                var firstSrchCond = new SrchCond();
                firstSrchCond.PropDefId = propDefId;
                firstSrchCond.SrchOper = 3;
                firstSrchCond.SrchTxt = propertyValue;
                firstSrchCond.PropTyp = PropertySearchType.SingleProperty;
                firstSrchCond.SrchRule = SearchRuleType.Must;

                string bookmark = string.Empty;
                SrchStatus status = null;
                while (status == null || filesWithPropertyValue.Count < status.TotalHits)
                {
                    FileFolder[] fileFolders = docSvc.FindFileFoldersBySearchConditions(
                        new SrchCond[] { firstSrchCond },
                        null,
                        foldIds,
                        true,
                        false,
                        ref bookmark,
                        out status);

                    // Every page is checked, so a search made while indexing is unfinished throws
                    // instead of returning a partial list.
                    if (status.IndxStatus != IndexingStatus.IndxCompleted)
                    {
                        throw new Exception("Search returned partial result. Indexing is not complete.");
                    }

                    filesWithPropertyValue.AddRange(fileFolders);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return filesWithPropertyValue;
        }

        /// <summary>
        /// Both fields are filled by UpdateContext and read by FindFileFoldersByHistoricalName;
        /// until UpdateContext runs they hold 0.
        /// </summary>
        private static long historicalNamePropertyId;
        private static long rootId;

        //Do this only once.
        public static void UpdateContext(
            PropertyService propService,
            DocumentService docService)
        {
            //Get historical name property id
            string propSysName = "ClientFileName(Ver)";
            // GetPropertyDefinition returns null when no definition has this system name, and
            // reading Id then throws.
            PropDef propDef = FileUtil.GetPropertyDefinition(propService, propSysName);
            historicalNamePropertyId = propDef.Id;

            //get id of the root folder
            Folder rootfolder = docService.GetFolderByPath("$");
            rootId = rootfolder.Id;
        }

        /// <summary>
        /// Searches from the root folder for file-folder pairs whose historical name property
        /// matches, using the ids stored by UpdateContext.
        /// </summary>
        public static List<FileFolder> FindFileFoldersByHistoricalName(
            PropertyService propService,
            DocumentService docService,
            string historicalName)
        {            
            return FindFileFoldersByPropertyValue(
                                    docService,
                                    new long[] { rootId },
                                    historicalName,
                                    historicalNamePropertyId);
        }

        /// <summary>
        /// Builds one FilePath array per historical name, in input order, each holding every match
        /// for that name; a name with no match gives an empty array.
        /// </summary>
        public static List<FilePath[]> GetFilePathsByHistoricalNames(
            PropertyService propService,
            DocumentService docService, 
            string[] historicalNames)
        {
            List<FilePath[]> filePaths = new List<FilePath[]>();
            foreach (var item in historicalNames)
            {
                var fileFolders = FindFileFoldersByHistoricalName(propService, docService, item);
                FilePath[] filePath = new FilePath[fileFolders.Count];
                for (int i = 0; i < fileFolders.Count;i++ )
                {
                    FileFolder fileFolder = fileFolders[i];
                    FilePath fp = new FilePath();
                    fp.File = fileFolder.File;
                    // Trailing '/' is trimmed so the folder name joins with one separator: folder
                    // "$/Designs/" and file "a.ipt" give "$/Designs/a.ipt", and root "$" gives
                    // "$/a.ipt".
                    fp.Path = string.Format("{0}/{1}", fileFolder.Folder.FullName.TrimEnd(new char[] { '/' }), fileFolder.File.Name);
                    filePath[i] = fp;
                }
                filePaths.Add(filePath);                
            }
            return filePaths;
        }//Method GetFilePathsByHistoricalNames

    }//class    
}
