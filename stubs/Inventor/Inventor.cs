// STAND-IN for the CAD document server (namespace Inventor): not the CAD system, only the types
// and members that Apprentice.cs and the CAD handler use, so that the project's code runs. State is
// kept in memory; the registered design projects and the active one last for the whole process, as
// the host keeps them between instances. It reports major version 17.
//
// A document file, in the stand-in's own plain form, one entry a line:
//   CADDOC                          first line; any other file cannot be opened
//   substitute                      the document is a substitute part
//   drawing                         the document is a drawing made by the CAD system (.dwg)
//   ref|<full file name>|<redirection index>|<last saved location>|<library name>|native or foreign
// A design project file:
//   CADPROJECT                      first line
//   library|<name>|<local path>|<vault path>
// Applied library changes are written back to the project file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Inventor
{
    public enum MultiUserModeEnum { kSingleUserMode, kSharedMode, kSemiIsolatedMode, kVaultMode }
    public enum DocumentTypeEnum { kUnknownDocumentObject, kPartDocumentObject, kAssemblyDocumentObject, kDrawingDocumentObject, kForeignModelDocumentObject }
    public enum ReferencedFileTypeEnum { kInventorFileType, kForeignFileType, kOLEFileType }

    public class SoftwareVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int ServicePack { get; set; }
    }

    public class ApprenticeServerComponentClass
    {
        private readonly FileLocations m_fileLocations = new FileLocations();

        /// <summary>
        /// Here the major version is always 17; the real Apprentice server reports the installed
        /// release.
        /// </summary>
        public SoftwareVersion SoftwareVersion { get { return new SoftwareVersion { Major = 17 }; } }
        public FileLocations FileLocations { get { return m_fileLocations; } }
        public DesignProjectManager DesignProjectManager { get { return DesignProjectManager.Host; } }
        public FileManager FileManager { get { return new FileManager(); } }
        public FileSaveAs FileSaveAs { get { return new FileSaveAs(); } }
        public MultiUserModeEnum MultiUserMode { get; set; }

        public ApprenticeServerDocument Open(string fullDocumentName)
        {
            return new ApprenticeServerDocument(fullDocumentName);
        }

        /// <summary>
        /// Here this does nothing; the real Apprentice server closes its open documents.
        /// </summary>
        public void Close()
        {
        }
    }

    public class FileManager
    {
        public bool IsInventorDWG(string fullFileName)
        {
            try
            {
                return new ApprenticeServerDocument(fullFileName).IsDrawing;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class FileSaveAs
    {
        public void AddFileToSave(ApprenticeServerDocument document, string fullFileName) { }
        /// <summary>
        /// Here nothing is written; the real ExecuteSave saves the documents added with
        /// AddFileToSave.
        /// </summary>
        public void ExecuteSave() { }
    }

    public class ApprenticeServerDocument
    {
        private readonly List<string[]> m_refs = new List<string[]>();

        internal ApprenticeServerDocument(string fullFileName)
        {
            string[] lines = System.IO.File.ReadAllLines(fullFileName);
            if (lines.Length == 0 || lines[0].Trim() != "CADDOC")
                throw new IOException("The CAD server cannot read " + fullFileName + ".");
            FullFileName = fullFileName;
            foreach (string line in lines.Skip(1).Select(l => l.Trim()))
            {
                if (line == "substitute")
                    IsSubstitutePart = true;
                else if (line == "drawing")
                    IsDrawing = true;
                else if (line.StartsWith("ref|"))
                    m_refs.Add(line.Split('|'));
            }
            File = new File
            {
                FullFileName = fullFileName,
                ReferencedFileDescriptors = new FileDescriptors(m_refs.Select(r => new FileDescriptor
                {
                    FullFileName = r[1],
                    ResolvedFullFileName = System.IO.File.Exists(r[1]) ? r[1] : null,
                    LibraryName = r[4],
                    ReferencedFileType = IsForeign(r) ? ReferencedFileTypeEnum.kForeignFileType : ReferencedFileTypeEnum.kInventorFileType,
                })),
            };
        }

        internal bool IsDrawing { get; private set; }
        public bool IsSubstitutePart { get; private set; }
        public string FullFileName { get; private set; }
        public string DisplayName { get { return Path.GetFileName(FullFileName); } }
        public string DatabaseRevisionId { get { return string.Empty; } }
        /// <summary>
        /// Here this is always false; in Inventor it is true for documents that an older release
        /// saved.
        /// </summary>
        public bool NeedsMigrating { get { return false; } }
        public SoftwareVersion SoftwareVersionSaved { get { return new SoftwareVersion { Major = 17 }; } }
        public string RedirectionInfo { get; set; }
        /// <summary>
        /// Here this is always null; Inventor returns the part or assembly component definition.
        /// </summary>
        public object ComponentDefinition { get { return null; } }
        public File File { get; private set; }
        /// <summary>
        /// FileDescriptors is a zero-based List here, while Inventor's collections are indexed from
        /// 1.
        /// </summary>
        public FileDescriptors ReferencedFileDescriptors { get { return File.ReferencedFileDescriptors; } }
        /// <summary>
        /// Here ReferencedDocuments is null and the two lists below are empty; Inventor lists the
        /// referenced documents.
        /// </summary>
        public object ReferencedDocuments { get { return null; } }
        public List<DocumentDescriptor> ReferencedDocumentDescriptors { get { return new List<DocumentDescriptor>(); } }
        public ApprenticeServerDocuments AllReferencedFiles { get { return new ApprenticeServerDocuments(); } }
        public PropertySets PropertySets { get { return new PropertySets(); } }
        public ReferencedOLEFileDescriptors ReferencedOLEFileDescriptors { get { return new ReferencedOLEFileDescriptors(); } }

        private static bool IsForeign(string[] reference)
        {
            return reference.Length > 5 && reference[5] == "foreign";
        }

        private static string LastSaved(string[] reference)
        {
            return string.IsNullOrEmpty(reference[3]) ? reference[1] : reference[3];
        }

        /// <summary>
        /// The native references: redirection indices, last saved and current locations.
        /// </summary>
        public void _GetReferenceInfo(out string databaseRevisionId, out string lastSavedLocation, out object redirectionIndices,
            out object lastSavedLocations, out object currentLocations, bool skipUnreferenced)
        {
            List<string[]> native = m_refs.Where(r => !IsForeign(r)).ToList();
            databaseRevisionId = DatabaseRevisionId;
            lastSavedLocation = FullFileName;
            redirectionIndices = native.Select(r => int.Parse(r[2])).ToArray();
            lastSavedLocations = native.Select(LastSaved).ToArray();
            currentLocations = native.Select(r => r[1]).ToArray();
        }

        /// <summary>
        /// The foreign references: redirection indices and full file names.
        /// </summary>
        public void _GetForeignFileReferenceInfo(out object redirectionIndices, out object referenceInfo)
        {
            List<string[]> foreign = m_refs.Where(IsForeign).ToList();
            redirectionIndices = foreign.Select(r => int.Parse(r[2])).ToArray();
            referenceInfo = foreign.Select(r => r[1]).ToArray();
        }
    }

    public class ApprenticeServerDocuments : List<ApprenticeServerDocument> { }

    public class File
    {
        public string FullFileName { get; set; }
        public FileDescriptors ReferencedFileDescriptors { get; set; }
    }

    public class FileDescriptors : List<FileDescriptor>
    {
        public FileDescriptors(IEnumerable<FileDescriptor> descriptors) : base(descriptors) { }
    }

    public class FileDescriptor
    {
        public string FullFileName { get; set; }
        public string ResolvedFullFileName { get; set; }
        public string RelativeFileName { get { return Path.GetFileName(FullFileName); } }
        public string LibraryName { get; set; }
        public ReferencedFileTypeEnum ReferencedFileType { get; set; }
    }

    public class ReferencedFileDescriptor
    {
        public string FullFileName { get; set; }
        public DocumentTypeEnum DocumentType { get; set; }
    }

    public class DocumentDescriptor
    {
        public FileDescriptor ReferencedFileDescriptor { get; set; }
    }

    public class ReferencedOLEFileDescriptor
    {
        public string LogicalName { get; set; }
        public string FullFileName { get; set; }
    }

    /// <summary>
    /// Indexed from 1, as the host's collections are.
    /// </summary>
    public class ReferencedOLEFileDescriptors : List<ReferencedOLEFileDescriptor>
    {
        public new ReferencedOLEFileDescriptor this[int index] { get { return base[index - 1]; } }
    }

    public class Property
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class PropertySet : List<Property>
    {
        public string InternalName { get; set; }
        /// <summary>
        /// Here this always returns null; Inventor returns the Property with that id.
        /// </summary>
        public object get_ItemByPropId(int propId) { return null; }
    }

    public class PropertySets : List<PropertySet>
    {
        /// <summary>
        /// Here nothing is written; in Inventor, FlushToFile writes pending property changes into
        /// the file.
        /// </summary>
        public void FlushToFile() { }
    }

    /// <summary>
    /// Here BreakLinkToFactory does nothing; in Inventor it breaks the member's link to its
    /// factory.
    /// </summary>
    public class iAssemblyMember { public void BreakLinkToFactory() { } }
    public class iPartMember { public void BreakLinkToFactory() { } }
    public class iAssemblyTableRow { public string DocumentName { get; set; } public bool DocumentNameModifiable { get; set; } public string MemberName { get; set; } }
    public class iPartTableRow { public string PartName { get; set; } public bool PartNameModifiable { get; set; } }
    public class iAssemblyFactory { public List<iAssemblyTableRow> TableRows { get; set; } }
    public class iPartFactory { public List<iPartTableRow> TableRows { get; set; } }

    public class AssemblyComponentDefinition
    {
        public bool IsiAssemblyMember { get; set; }
        public bool IsiAssemblyFactory { get; set; }
        public iAssemblyMember iAssemblyMember { get; set; }
        public iAssemblyFactory iAssemblyFactory { get; set; }
    }

    public class PartComponentDefinition
    {
        public bool IsiPartMember { get; set; }
        public bool IsiPartFactory { get; set; }
        public iPartMember iPartMember { get; set; }
        public iPartFactory iPartFactory { get; set; }
    }

    /// <summary>
    /// The registered design projects and the active one, kept for the whole process.
    /// </summary>
    public class DesignProjectManager
    {
        internal static readonly DesignProjectManager Host = new DesignProjectManager();

        public DesignProjects DesignProjects { get; } = new DesignProjects();
        public DesignProject ActiveDesignProject { get; internal set; }
    }

    public class DesignProjects : List<DesignProject>
    {
        public DesignProject AddExisting(string fullFileName)
        {
            DesignProject project = new DesignProject(fullFileName);
            Add(project);
            return project;
        }
    }

    public class DesignProject
    {
        internal readonly List<string[]> Libraries = new List<string[]>();

        internal DesignProject(string fullFileName)
        {
            string[] lines = System.IO.File.ReadAllLines(fullFileName);
            if (lines.Length == 0 || lines[0].Trim() != "CADPROJECT")
                throw new IOException(fullFileName + " is not a design project file.");
            FullFileName = fullFileName;
            Libraries.AddRange(lines.Skip(1).Select(l => l.Trim()).Where(l => l.StartsWith("library|")).Select(l => l.Split('|').Skip(1).ToArray()));
        }

        public string FullFileName { get; private set; }

        /// <summary>
        /// Here setAsDefault is ignored.
        /// </summary>
        public void Activate(bool setAsDefault)
        {
            DesignProjectManager.Host.ActiveDesignProject = this;
        }

        public void Remove()
        {
            DesignProjectManager.Host.DesignProjects.Remove(this);
            if (DesignProjectManager.Host.ActiveDesignProject == this)
                DesignProjectManager.Host.ActiveDesignProject = null;
        }

        internal void Save()
        {
            System.IO.File.WriteAllLines(FullFileName, new[] { "CADPROJECT" }.Concat(Libraries.Select(l => "library|" + string.Join("|", l))));
        }
    }

    /// <summary>
    /// The settings of the active design project; its libraries are name, local path and vault
    /// path, and the first library is the content center library.
    /// </summary>
    public class FileLocations
    {
        private static DesignProject Active { get { return DesignProjectManager.Host.ActiveDesignProject; } }

        private static string[] Library(string name)
        {
            return Active.Libraries.First(l => string.Equals(l[0], name, StringComparison.OrdinalIgnoreCase));
        }

        public string FileLocationsFile
        {
            get { return Active == null ? null : Active.FullFileName; }
            set
            {
                DesignProjects projects = DesignProjectManager.Host.DesignProjects;
                (projects.FirstOrDefault(p => string.Equals(p.FullFileName, value, StringComparison.OrdinalIgnoreCase)) ?? projects.AddExisting(value)).Activate(false);
            }
        }

        public string Workspace { get; set; }

        public void _ApplyCurrentSettings()
        {
            Active.Save();
        }

        public void Libraries(out int numLibraries, ref string[] libraryNames, ref string[] libraryPaths)
        {
            List<string[]> libraries = Active == null ? new List<string[]>() : Active.Libraries;
            numLibraries = libraries.Count;
            libraryNames = libraries.Select(l => l[0]).ToArray();
            libraryPaths = libraries.Select(l => l[1]).ToArray();
        }

        public string _GetLibraryVault(string libraryName)
        {
            return Library(libraryName)[2];
        }

        public void _SetLibraryVault(string libraryName, string vaultPath)
        {
            Library(libraryName)[2] = vaultPath;
        }

        public string ContentCenterPath
        {
            get { return Active.Libraries[0][1]; }
            set { Active.Libraries[0][1] = value; }
        }

        public void RemoveLibrary(string libraryName)
        {
            Active.Libraries.Remove(Library(libraryName));
        }

        public void AddLibrary(string libraryName, string libraryPath)
        {
            Active.Libraries.Add(new[] { libraryName, libraryPath, string.Empty });
        }

        public void GetVaultData(out string activeMode, out string databaseFolder, out string vaultFolder, out string localCachePath)
        {
            // Here every value is empty; Inventor reports the project's vault settings.
            activeMode = databaseFolder = vaultFolder = localCachePath = string.Empty;
        }

        /// <summary>
        /// Here all arguments are ignored; Inventor stores them in the project.
        /// </summary>
        public void SetVaultData(string activeMode, string databaseFolder, string vaultFolder, string localCachePath)
        {
        }
    }
}
