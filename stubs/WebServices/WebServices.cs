// STAND-IN: a small working replacement for the vault web services (namespace
// Autodesk.Connectivity.WebServices), with only the types and members that PurgeDataHealing calls.
// Every answer is computed from the store that VaultStore.cs describes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Connectivity.WebServices
{
    public class File
    {
        public long Id { get; set; }
        public long MasterId { get; set; }
        public string Name { get; set; }
        public int VerNum { get; set; }
        public string VerName { get; set; }
        public DateTime CkInDate { get; set; }
        public long FileSize { get; set; }
        public FileRev FileRev { get; set; }
        public int MaxCkInVerNum { get; set; }
        public FileLfCyc FileLfCyc { get; set; }
    }

    public class FileRev { public long MaxFileId { get; set; } }
    public class FileLfCyc { public bool Consume { get; set; } }

    public class Folder
    {
        public long Id { get; set; }
        public long ParId { get; set; }
        public string FullName { get; set; }
    }

    public class FilePath { public string Path { get; set; } public File File { get; set; } }
    public class FilePathArray { public FilePath[] FilePaths { get; set; } }
    public class FileFolder { public File File { get; set; } public Folder Folder { get; set; } }
    public class FileAssoc { public File ParFile { get; set; } public File CldFile { get; set; } public string RefId { get; set; } }
    public class FileAssocArray { public FileAssoc[] FileAssocs { get; set; } }
    public enum FileAssociationTypeEnum { None, Dependency, Attachment, All }
    public class ByteArray { public byte[] Bytes { get; set; } }

    public class PropDef { public long Id { get; set; } public string DispName { get; set; } public string SysName { get; set; } }
    public enum DataType { String, Numeric, Bool, DateTime, Image }
    public class PropInst
    {
        public long EntityId { get; set; }
        public long PropDefId { get; set; }
        public object Val { get; set; }
        public DataType ValTyp { get; set; }
    }

    public class Item { public DateTime EffStart { get; set; } }
    public class Product { public string ProductName { get; set; } public string ProductVersion { get; set; } }
    public class Role { public long Id { get; set; } public string Name { get; set; } }
    public class Permission { public long UserId { get; set; } }
    public class SecurityHeader { public long UserId { get; set; } }

    public enum PropertySearchType { SingleProperty, AllProperties }
    public enum SearchRuleType { May, Must, MustNot }
    public enum IndexingStatus { IndxCompleted, IndxInProgress }
    public class SrchCond
    {
        public long PropDefId { get; set; }
        /// <summary>1 contains, 3 is exactly; both ignore case.</summary>
        public long SrchOper { get; set; }
        public string SrchTxt { get; set; }
        public PropertySearchType PropTyp { get; set; }
        public SearchRuleType SrchRule { get; set; }
    }
    public class SrchSort { }
    public class SrchStatus { public long TotalHits { get; set; } public IndexingStatus IndxStatus { get; set; } }

    /// <summary>
    /// Base of the services: a signed-in one reads its vault; an anonymous one has none.
    /// </summary>
    public abstract class VaultService
    {
        internal VaultStore m_store;

        internal VaultStore Store
        {
            get
            {
                if (m_store == null)
                    throw VaultStore.Fault("300", "Sign in first.");
                return m_store;
            }
        }
    }

    public class DocumentService : VaultService
    {
        private const int PageSize = 50;

        public Folder GetFolderByPath(string path)
        {
            return Store.FolderByPath(path);
        }

        public Folder[] GetFoldersByParentId(long parentFolderId, bool recurse)
        {
            return Store.Folders.Where(x => recurse ? x.Id != parentFolderId && Store.IsUnder(x.Id, parentFolderId) : x.ParId == parentFolderId).ToArray();
        }

        /// <summary>
        /// This method ignores includeHidden, while the vault service uses it to decide whether
        /// hidden files are returned.
        /// </summary>
        public File[] GetLatestFilesByFolderId(long folderId, bool includeHidden)
        {
            return Store.LatestFiles().Where(x => Store.FileFolderIds[x.Id] == folderId).ToArray();
        }

        public File[] GetFilesByMasterId(long fileMasterId)
        {
            return Store.Files.Where(x => x.MasterId == fileMasterId).OrderBy(x => x.VerNum).ToArray();
        }

        /// <summary>
        /// The bytes from startByte up to endByte (exclusive) of the version's content.
        /// </summary>
        public ByteArray DownloadFilePart(long fileId, long startByte, long endByte, bool allowSync)
        {
            byte[] content = Store.Contents[Store.FileById(fileId).Id];
            long end = Math.Min(endByte, content.Length);
            byte[] part = new byte[Math.Max(0, end - startByte)];
            Array.Copy(content, startByte, part, 0, part.Length);
            return new ByteArray { Bytes = part };
        }

        /// <summary>
        /// Here only whether each association type is None matters. The recurse flags,
        /// includeRelatedDocuments and includeHidden are ignored, and only direct links come back,
        /// whereas the vault service follows those flags and can return associations recursively.
        /// </summary>
        public FileAssocArray[] GetFileAssociationsByIds(long[] fileIds, FileAssociationTypeEnum parentAssociationType, bool parentRecurse,
            FileAssociationTypeEnum childAssociationType, bool childRecurse, bool includeRelatedDocuments, bool includeHidden)
        {
            return fileIds.Select(id =>
            {
                FileAssoc[] assocs = Store.Assocs.Where(a =>
                    (childAssociationType != FileAssociationTypeEnum.None && a.ParFile.Id == id) ||
                    (parentAssociationType != FileAssociationTypeEnum.None && a.CldFile.Id == id)).ToArray();
                return new FileAssocArray { FileAssocs = assocs.Length == 0 ? null : assocs };
            }).ToArray();
        }

        public FilePathArray[] GetLatestFilePathsByNames(string[] fileNames)
        {
            return fileNames.Select(name => new FilePathArray
            {
                FilePaths = Store.LatestFiles().Where(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new FilePath { File = x, Path = Store.FolderOf(x).FullName.TrimEnd('/') + "/" + x.Name }).ToArray(),
            }).ToArray();
        }

        /// <summary>
        /// sortConditions is ignored here, so hits come in store order; the vault service sorts its
        /// results by them.
        /// </summary>
        public File[] FindFilesBySearchConditions(SrchCond[] conditions, SrchSort[] sortConditions, long[] folderIds, bool recurseFolders,
            bool latestOnly, ref string bookmark, out SrchStatus searchstatus)
        {
            return Search(conditions, folderIds, recurseFolders, latestOnly, ref bookmark, out searchstatus).ToArray();
        }

        public FileFolder[] FindFileFoldersBySearchConditions(SrchCond[] conditions, SrchSort[] sortConditions, long[] folderIds, bool recurseFolders,
            bool latestOnly, ref string bookmark, out SrchStatus searchstatus)
        {
            return Search(conditions, folderIds, recurseFolders, latestOnly, ref bookmark, out searchstatus)
                .Select(x => new FileFolder { File = x, Folder = Store.FolderOf(x) }).ToArray();
        }

        /// <summary>
        /// The versions whose property values meet every condition, one page after the bookmark,
        /// which holds the count already handed out.
        /// </summary>
        private IEnumerable<File> Search(SrchCond[] conditions, long[] folderIds, bool recurseFolders, bool latestOnly,
            ref string bookmark, out SrchStatus searchstatus)
        {
            IEnumerable<File> files = latestOnly ? Store.LatestFiles() : Store.Files;
            List<File> hits = files.Where(x => conditions.All(c => Matches(x, c)))
                .Where(x => folderIds == null || folderIds.Any(id => recurseFolders
                    ? Store.IsUnder(Store.FileFolderIds[x.Id], id) : Store.FileFolderIds[x.Id] == id)).ToList();
            int skip = string.IsNullOrEmpty(bookmark) ? 0 : int.Parse(bookmark);
            List<File> page = hits.Skip(skip).Take(PageSize).ToList();
            bookmark = (skip + page.Count).ToString();
            searchstatus = new SrchStatus { TotalHits = hits.Count, IndxStatus = IndexingStatus.IndxCompleted };
            return page;
        }

        private bool Matches(File file, SrchCond condition)
        {
            PropDef def = Store.PropDefs.FirstOrDefault(x => x.Id == condition.PropDefId);
            string value = def == null ? null : Store.PropValue(file, def);
            // Any SrchOper other than 3 acts as contains here, while the vault service defines
            // further operators with other meanings.
            bool found = value != null && (condition.SrchOper == 3
                ? string.Equals(value, condition.SrchTxt, StringComparison.OrdinalIgnoreCase)
                : value.IndexOf(condition.SrchTxt ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0);
            return condition.SrchRule == SearchRuleType.MustNot ? !found : found;
        }
    }

    public class PropertyService : VaultService
    {
        /// <summary>
        /// entityClassId is ignored, so every definition is returned; the vault service returns
        /// only those of the given entity class.
        /// </summary>
        public PropDef[] GetPropertyDefinitionsByEntityClassId(string entityClassId)
        {
            return Store.PropDefs.ToArray();
        }

        public PropInst[] GetProperties(string entityClassId, long[] entityIds, long[] propertyDefIds)
        {
            return (from id in entityIds
                    from def in Store.PropDefs.Where(d => propertyDefIds.Contains(d.Id))
                    select new PropInst { EntityId = id, PropDefId = def.Id, Val = Store.PropValue(Store.FileById(id), def), ValTyp = DataType.String })
                .ToArray();
        }
    }

    public class ItemService : VaultService
    {
        public Item[] GetItemsByFileId(long fileId)
        {
            return Store.Items.Where(x => x.Key == fileId).Select(x => x.Value).ToArray();
        }
    }

    public class InformationService : VaultService
    {
        internal string m_serverFolder;

        /// <summary>
        /// A signed-in service gives its vault's products; an anonymous one those of every vault on
        /// the server.
        /// </summary>
        public Product[] GetSystemProducts()
        {
            if (m_store != null)
                return m_store.Products.ToArray();
            return System.IO.Directory.GetFiles(m_serverFolder, "*.txt").SelectMany(f => VaultStore.Load(f).Products)
                .GroupBy(p => p.ProductName + "|" + p.ProductVersion).Select(g => g.First()).ToArray();
        }
    }

    public class AdminService : VaultService
    {
        public Permission GetPermissionsByUserId(long userId)
        {
            User(userId);
            return new Permission { UserId = userId };
        }

        public Role[] GetRolesByUserId(long userId)
        {
            return User(userId)[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((name, i) => new Role { Id = i + 1, Name = name.Trim() }).ToArray();
        }

        private string[] User(long userId)
        {
            if (userId < 1 || userId > Store.Users.Count)
                throw VaultStore.Fault("302", "The user " + userId + " does not exist.");
            return Store.Users[(int)userId - 1];
        }
    }

    public class SecurityService : VaultService
    {
        public SecurityHeader SecurityHeader { get; set; }
    }

    public class KnowledgeVaultService : VaultService
    {
        internal string m_serverFolder;

        public void Discover()
        {
            if (m_serverFolder == null)
                throw new System.Net.WebException("No vault server answers at this name.");
        }
    }
}
