using System;
using System.Collections.Generic;
using Autodesk.Connectivity.WebServices;

namespace PurgeDataHealing.DataModels
{
    public class ReferenceRecord
    {
        public int ParentId { get; set; }
        public int RefId { get; set; }
        public File ParentFileVersion { get; set; }
        public Folder ParentFolder { get; set; }
        public string ChildFileName { get; set; }
        public List<ReferenceMatch> matches { get; set; }
        public PropInst[] properties { get; set; }


        public ReferenceRecord(int parentId, int refId, File parentFileVersion, Folder parentFolder, string childFileName, List<ReferenceMatch> matches)
        {
            ParentId = parentId;
            RefId = refId;
            ParentFolder = parentFolder;
            ParentFileVersion = parentFileVersion;
            ChildFileName = childFileName;
            this.matches = matches;
            properties = null;
        }

        /// <summary>
        /// Records are equal when they share parent file version, child file name and parent
        /// folder. ParentId, RefId, matches and properties are ignored. All three compared members
        /// must be non-null on this record.
        /// </summary>
        public override bool Equals(object obj)
        {
            ReferenceRecord other = obj as ReferenceRecord;
            if (other == null)
                return (false);
            return (ParentFileVersion.Equals(other.ParentFileVersion) && ChildFileName == other.ChildFileName
                && ParentFolder.Equals(other.ParentFolder));
        }

        public override int GetHashCode()
        {
            // Uses a subset of the Equals members, so equal records always hash alike.
            // ChildFileName and ParentFileVersion must be non-null.
            return (ParentFileVersion.GetHashCode() + ChildFileName.GetHashCode());
        }
    }

    /// <summary>
    /// Custom comparer for comparing ReferenceRecords holding file versions.
    /// Records are sorted by file path followed by version.
    /// </summary>
    public class CompareByFullNameAndVersion : IComparer<ReferenceRecord>
    {
        public int Compare(ReferenceRecord r1, ReferenceRecord r2)
        {
            // Both records must be non-null. Example: folder "$/A" and file "b.ipt" give
            // "$/A/b.ipt". Versions 3 and 5 of that path give 3 - 5 = -2, so version 3 sorts
            // first.
            if (r1.Equals(r2))
                return (0); // if totally identical, no need to do any more checks
            // create full path of the files:
            string f1 = string.Format("{0}/{1}", r1.ParentFolder.FullName, r1.ParentFileVersion.Name);
            string f2 = string.Format("{0}/{1}", r2.ParentFolder.FullName, r2.ParentFileVersion.Name);
            // Different paths fall back to String.CompareTo, which uses the current culture.
            if (f1 == f2)
            {  // if identical file name and folder, simply sort by version number:
                return (r1.ParentFileVersion.VerNum - r2.ParentFileVersion.VerNum);
            }
            else    // if different files/folders, sort by string:
                return (f1.CompareTo(f2));
        }
    }
}
