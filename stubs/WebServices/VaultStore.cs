// STAND-IN: a small working replacement for the vault web services, not the maker's library.
// It serves vaults from a store on this machine: the folder named by the environment variable
// VAULT_STORE holds a folder per server name, and each of those one plain file per vault,
// "<vault>.txt". One record a line, fields separated by '|'; '#' starts a comment:
//   user|<name>|<password>|<role>,<role>          user ids count from 1 in file order
//   product|<name>|<version>                       e.g. product|Vault|20.0.100
//   folder|<full path>                             "$" is always there; parents come first
//   file|<id>|<master id>|<folder>|<name>|<version number>|<version name>|<check-in date>|<revision's max file id>|<max checked-in version>|<lifecycle consume>
//   > <content line>                               lines of the file version above, as its content
//   assoc|<parent version id>|<child version id>|<reference id>
//   propdef|<id>|<display name>|<system name>
//   prop|<version id>|<property id>|<value>
//   item|<version id>|<effectivity start>
// The historical name property (system name "ClientFileName(Ver)") is each version's version name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;

namespace Autodesk.Connectivity.WebServices
{
    internal class VaultStore
    {
        public const string HistoricalNameSysName = "ClientFileName(Ver)";

        public readonly List<string[]> Users = new List<string[]>();
        public readonly List<Product> Products = new List<Product>();
        public readonly List<Folder> Folders = new List<Folder>();
        public readonly Dictionary<long, Folder> FoldersById = new Dictionary<long, Folder>();
        public readonly List<File> Files = new List<File>();
        public readonly Dictionary<long, File> FilesById = new Dictionary<long, File>();
        public readonly Dictionary<long, byte[]> Contents = new Dictionary<long, byte[]>();
        public readonly Dictionary<long, long> FileFolderIds = new Dictionary<long, long>();
        public readonly List<FileAssoc> Assocs = new List<FileAssoc>();
        public readonly List<PropDef> PropDefs = new List<PropDef>();
        public readonly Dictionary<string, string> PropValues = new Dictionary<string, string>();
        public readonly List<KeyValuePair<long, Item>> Items = new List<KeyValuePair<long, Item>>();

        public static string ServerFolder(string server)
        {
            // Here vaults come only from folders under VAULT_STORE. If the variable is unset or
            // the server's folder is missing, this returns null, whereas the real services contact
            // a server over the network.
            string root = Environment.GetEnvironmentVariable("VAULT_STORE");
            string folder = string.IsNullOrEmpty(root) ? null : Path.Combine(root, server);
            return folder != null && Directory.Exists(folder) ? folder : null;
        }

        public static VaultStore Load(string vaultFile)
        {
            VaultStore store = new VaultStore();
            store.AddFolder(new Folder { Id = 1, FullName = "$", ParId = -1 });
            File current = null;
            List<string> content = null;
            foreach (string raw in System.IO.File.ReadAllLines(vaultFile))
            {
                if (raw.StartsWith(">"))
                {
                    content.Add(raw.Length > 1 && raw[1] == ' ' ? raw.Substring(2) : raw.Substring(1));
                    continue;
                }
                store.EndContent(current, content);
                current = null;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('|');
                switch (f[0])
                {
                    case "user":
                        store.Users.Add(f);
                        break;
                    case "product":
                        store.Products.Add(new Product { ProductName = f[1], ProductVersion = f[2] });
                        break;
                    case "folder":
                        string parent = f[1].Substring(0, f[1].LastIndexOf('/'));
                        store.AddFolder(new Folder { Id = store.Folders.Count + 1, FullName = f[1], ParId = store.FolderByPath(parent).Id });
                        break;
                    case "file":
                        current = new File
                        {
                            Id = long.Parse(f[1]), MasterId = long.Parse(f[2]), Name = f[4], VerNum = int.Parse(f[5]), VerName = f[6],
                            CkInDate = Date(f[7]), FileRev = new FileRev { MaxFileId = long.Parse(f[8]) },
                            MaxCkInVerNum = int.Parse(f[9]), FileLfCyc = new FileLfCyc { Consume = bool.Parse(f[10]) },
                        };
                        store.Files.Add(current);
                        store.FilesById[current.Id] = current;
                        store.FileFolderIds[current.Id] = store.FolderByPath(f[3]).Id;
                        content = new List<string>();
                        break;
                    case "assoc":
                        store.Assocs.Add(new FileAssoc { ParFile = store.FileById(long.Parse(f[1])), CldFile = store.FileById(long.Parse(f[2])), RefId = f[3] });
                        break;
                    case "propdef":
                        store.PropDefs.Add(new PropDef { Id = long.Parse(f[1]), DispName = f[2], SysName = f[3] });
                        break;
                    case "prop":
                        store.PropValues[f[1] + "|" + f[2]] = f[3];
                        break;
                    case "item":
                        store.Items.Add(new KeyValuePair<long, Item>(long.Parse(f[1]), new Item { EffStart = Date(f[2]) }));
                        break;
                    default:
                        throw new InvalidDataException("Unknown record in " + vaultFile + ": " + line);
                }
            }
            store.EndContent(current, content);
            return store;
        }

        private void AddFolder(Folder folder)
        {
            Folders.Add(folder);
            FoldersById[folder.Id] = folder;
        }

        private void EndContent(File file, List<string> lines)
        {
            if (file == null)
                return;
            // FileSize is the UTF-8 byte count of the joined content. Each line gets a trailing
            // "\n", so two lines "a" and "b" give 4 bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(lines.Count == 0 ? string.Empty : string.Join("\n", lines) + "\n");
            Contents[file.Id] = bytes;
            file.FileSize = bytes.Length;
        }

        private static DateTime Date(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        public Folder FolderByPath(string path)
        {
            string wanted = path.TrimEnd('/');
            Folder folder = Folders.FirstOrDefault(x => string.Equals(x.FullName, wanted, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
                throw Fault("1008", "The folder " + path + " does not exist.");
            return folder;
        }

        public Folder FolderOf(File file)
        {
            return FoldersById[FileFolderIds[file.Id]];
        }

        public File FileById(long id)
        {
            File file;
            if (!FilesById.TryGetValue(id, out file))
                throw Fault("1013", "The file version " + id + " does not exist.");
            return file;
        }

        /// <summary>
        /// The newest version of each file, in file order.
        /// </summary>
        public IEnumerable<File> LatestFiles()
        {
            return Files.GroupBy(x => x.MasterId).Select(g => g.OrderBy(x => x.VerNum).Last());
        }

        public bool IsUnder(long folderId, long ancestorId)
        {
            for (long id = folderId; id > 0; id = FoldersById[id].ParId)
            {
                if (id == ancestorId)
                    return true;
            }
            return false;
        }

        public string PropValue(File file, PropDef def)
        {
            if (def.SysName == HistoricalNameSysName)
                return file.VerName;
            string value;
            PropValues.TryGetValue(file.Id + "|" + def.Id, out value);
            return value;
        }

        /// <summary>
        /// A fault as the vault's SOAP services give it: the code sits in the detail as
        /// sl:errorcode.
        /// </summary>
        public static SoapException Fault(string errorCode, string message)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement detail = doc.CreateElement("detail");
            detail.InnerXml = "<sl:sldetail xmlns:sl=\"urn:vault-store\"><sl:errorcode>" + errorCode + "</sl:errorcode></sl:sldetail>";
            return new SoapException(message, SoapException.ServerFaultCode, string.Empty, detail);
        }
    }
}
