/*
 * Wraps an Inventor apprentice server session that holds at most one open document and lets
 * callers read and edit its properties, iPart and iAssembly factory rows, project, vault and
 * library settings, and reference redirections. The server is created lazily by the Server
 * property, which also records the project file that was in use at that moment so ReleaseServer
 * can restore it. Healing references follows OpenDoc, then GetCacheReferencedFiles to build the
 * reference cache, then SetCacheReferencedFileName for each new target, then SaveRedirectionInfo
 * to write the redirections as XML into the document's redirection info. Many calls branch on
 * InventorVersion because older server versions expose different APIs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using Apprentice;
using PurgeDataHealing.XmlHelpers;

using Inventor;

namespace PurgeDataHealing
{
	public class Apprentice : IDisposable
	{
		#region Variables and Constants
		/// <summary>
		/// Outcome of fixing one reference, stored by SaveRedirectionInfo in the caller's map under
		/// the entry's redirection id; Message is empty on success.
		/// </summary>
		public class Result
		{
			public Result(bool success, string message)
			{
				Success = success;
				Message = message;
			}
			public bool Success { get; private set; }
			public string Message { get; private set; }
		}
		/// <summary>
		/// Pairs each reference of a document with its redirection index in two parallel arrays of
		/// equal length, so a full file name can be turned back into the index that the redirection
		/// XML uses.
		/// </summary>
		private class ReferenceInfo
		{
			#region Variables
			private string[] m_indices;
			private string[] m_currentPaths;
			#endregion
			#region Local Helper Functions
			/// <summary>
			/// Turns each integer into prefix plus number; with an empty prefix, {1, 2} becomes
			/// {"1", "2"}.
			/// </summary>
			private string[] ConvertIntIndicesToStringIndices(int[] intIndices, String prefix)
			{
				string[] strIndices = new string[intIndices.Length];
				for (int i = 0; i < intIndices.Length; ++i)
				{
					strIndices[i] = prefix + intIndices[i];
				}

				return strIndices;
			}
			#endregion
			#region Internal Methods
			/// <summary>
			/// Builds the parallel index and path arrays: native references come first with plain
			/// numeric indices, and foreign references follow with ForeignReferenceIdPrefix in
			/// front, so {1, 2} plus foreign {5} gives {"1", "2", "Foreign:5"}.
			/// </summary>
			public ReferenceInfo(ApprenticeServerComponentClass serverCompClass, ApprenticeServerDocument apprenticeServerDocument)
			{
				ApprenticeServerDocuments apprenticeSubDocuments = apprenticeServerDocument.AllReferencedFiles;

				string databaseRevisionId = string.Empty;
				string lastSavedLocation = string.Empty;
				object redirectionIndicesObj;
				object lastSavedLocationsObj;
				object currentLocationsObj;
				bool skipUnreferenced = true;
				apprenticeServerDocument._GetReferenceInfo(out databaseRevisionId, out lastSavedLocation, out redirectionIndicesObj, out lastSavedLocationsObj, out currentLocationsObj, skipUnreferenced);

				string[] cachCurrentLocations = currentLocationsObj as string[];
				string[] cachLastLocations = lastSavedLocationsObj as string[];

				// A reference with no current location falls back to its last saved one, so
				// current {"", "C:\b.ipt"} with last {"C:\a.ipt", "C:\old\b.ipt"} becomes
				// {"C:\a.ipt", "C:\b.ipt"}.
				for (int i = 0; i < cachCurrentLocations.GetLength(0); ++i)
				{
					if (String.IsNullOrEmpty(cachCurrentLocations[i]))
					{
						cachCurrentLocations[i] = cachLastLocations[i];
					}
				}

				// Major version 13 and later report foreign references through
				// _GetForeignFileReferenceInfo; older versions read them from the OLE file
				// descriptors below.
				if (serverCompClass.SoftwareVersion.Major >= 13)
				{
					object foreignRedirectionIndicesObj;
					object foreignReferenceInfoObj;
					apprenticeServerDocument._GetForeignFileReferenceInfo(out foreignRedirectionIndicesObj, out foreignReferenceInfoObj);

					int[] cachRedirectionIndices = redirectionIndicesObj as int[];
					int[] foreignRedirectionIndices = foreignRedirectionIndicesObj as int[];
					string[] foreignReferenceInfo = foreignReferenceInfoObj as string[];

					// With no foreign references, the native arrays are used directly.
					if (foreignRedirectionIndices.GetLength(0) == 0)
					{
						m_indices = ConvertIntIndicesToStringIndices(cachRedirectionIndices, String.Empty);
						m_currentPaths = cachCurrentLocations;
					}
					else
					{
						// Foreign entries are written after the native ones at offset i, which
						// still holds the native count when the first loop ends.
						int totalNumRefs = cachRedirectionIndices.GetLength(0) + foreignRedirectionIndices.GetLength(0);
						string[] refIndices = new string[totalNumRefs];
						string[] refCurrentLocations = new string[totalNumRefs];
						int i = 0;
						for (; i < cachRedirectionIndices.GetLength(0); ++i)
						{
							refIndices[i] = cachRedirectionIndices[i].ToString();
							refCurrentLocations[i] = cachCurrentLocations[i];
						}

						for (int j = 0; j < foreignRedirectionIndices.GetLength(0); ++j)
						{
							refIndices[i + j] = ForeignReferenceIdPrefix + foreignRedirectionIndices[j].ToString();
							refCurrentLocations[i + j] = foreignReferenceInfo[j];
						}

						m_indices = refIndices;
						m_currentPaths = refCurrentLocations;
					}
				}
				else
				{
					ReferencedOLEFileDescriptors refOleFileDescriptors = apprenticeServerDocument.ReferencedOLEFileDescriptors;
					int[] cachRedirectionIndices = redirectionIndicesObj as int[];
					if (refOleFileDescriptors.Count == 0)
					{
						m_indices = ConvertIntIndicesToStringIndices(cachRedirectionIndices, String.Empty);
						m_currentPaths = cachCurrentLocations;
					}
					else
					{
						int totalNumRefs = cachRedirectionIndices.GetLength(0) + refOleFileDescriptors.Count;
						string[] refIndices = new string[totalNumRefs];
						string[] refCurrentLocations = new string[totalNumRefs];
						int i = 0;
						for (; i < cachRedirectionIndices.GetLength(0); ++i)
						{
							refIndices[i] = cachRedirectionIndices[i].ToString();
							refCurrentLocations[i] = cachCurrentLocations[i];
						}

						for (int j = 0; j < refOleFileDescriptors.Count; ++j)
						{
							// The descriptor collection is indexed from 1, hence j + 1.
							string logicalName = refOleFileDescriptors[j + 1].LogicalName;
							int redirectionIndex = -1;

							if (logicalName != null && logicalName != string.Empty)
							{
								// The index is the integer before the first colon of the logical
								// name, so "12:part" yields 12; an empty or null logical name
								// leaves -1, giving "Foreign:-1".
								redirectionIndex = System.Convert.ToInt32(logicalName.Substring(0, logicalName.IndexOf(':', 0)));
							}
							refIndices[i + j] = ForeignReferenceIdPrefix + redirectionIndex.ToString();
							refCurrentLocations[i + j] = refOleFileDescriptors[j + 1].FullFileName;
						}
						m_indices = refIndices;
						m_currentPaths = refCurrentLocations;
					}
				}

				// Releases the runtime callable wrapper for the referenced files collection that
				// was fetched at the start of the constructor.
				if (apprenticeSubDocuments != null && Marshal.IsComObject(apprenticeSubDocuments))
				{
					Marshal.ReleaseComObject(apprenticeSubDocuments);
					apprenticeSubDocuments = null;
				}
			}
			/// <summary>
			/// Linear, case-insensitive search over the current paths; returns the index of the
			/// first match, or an empty string when the name is not a reference.
			/// </summary>
			public string RedirectionIndexFromFullFileName(string fullFileName)
			{
				for (int i = 0; i < m_indices.GetLength(0); ++i)
				{
					if (String.Compare(fullFileName, m_currentPaths[i], true) == 0)
					{
						return m_indices[i];
					}
				}
				return string.Empty;
			}
			#endregion
		}
		public const string MonikerPrefix = "INV:";
		/// <summary>
		/// Marks redirection indices of foreign references, both in ReferenceInfo and when
		/// FillCachedRefFiles parses an index back to an integer.
		/// </summary>
		public const string ForeignReferenceIdPrefix = "Foreign:";
		private ApprenticeServerComponentClass m_apprenticeServer;
		private ApprenticeServerDocument m_openDoc;
		/// <summary>
		/// Project file active when the server was first created; ReleaseServer compares against it
		/// to restore the project.
		/// </summary>
		private string m_inventorDefaultProject;
		/// <summary>
		/// Set by the ProjectFile setter when it had to add a project, so that ReleaseServer
		/// removes that project again.
		/// </summary>
		private bool m_needRemoveCurrentActiveProject;
		/// <summary>
		/// Reference cache keyed by the lower-cased last saved location of each reference; null
		/// until FillCachedRefFiles runs, and reset to null by OpenDoc so each document builds its
		/// own cache.
		/// </summary>
		private Dictionary<string, ReferenceFileCacheEntry> m_rfCache;
		#endregion
		#region Apprentice Server Functions
		public Apprentice()
		{
		}

		/// <summary>
		/// Creates the server on first use and captures the project file in use at that moment;
		/// every other member reaches the server through this property.
		/// </summary>
		private ApprenticeServerComponentClass Server
		{
			get
			{
				if (m_apprenticeServer != null) return m_apprenticeServer;
				m_apprenticeServer = new ApprenticeServerComponentClass();
				m_inventorDefaultProject = m_apprenticeServer.FileLocations.FileLocationsFile;
				return m_apprenticeServer;
			}
		}

		/// <summary>
		/// Closes any open document, then, if the project was changed, restores the default: from
		/// version 15 it reactivates the default project and removes the one that was active, and
		/// before that it writes the project file back directly.
		/// </summary>
		private void ReleaseServer()
		{
			if (Doc != null)
			{
				CloseDoc();
			}

			if (m_apprenticeServer != null)
			{
				if (m_apprenticeServer.FileLocations.FileLocationsFile != m_inventorDefaultProject &&
					m_inventorDefaultProject != null)
				{
					if (InventorVersion >= 15)
					{
						if (m_needRemoveCurrentActiveProject)
						{
							DesignProject currentProject =
								m_apprenticeServer.DesignProjectManager.ActiveDesignProject;
							// ActiveProject activates the default project and reports whether it
							// is in the project list; the previously active project is removed
							// only when the default could be activated.
							if (ActiveProject(m_inventorDefaultProject))
							{
								currentProject.Remove();
							}
						}
					}
					else
					{
						// Set the project back to the default Inventor project when done.
						m_apprenticeServer.FileLocations.FileLocationsFile = m_inventorDefaultProject;
						m_apprenticeServer.FileLocations._ApplyCurrentSettings();
					}
				}
				// Only the reference is dropped, so the next Server access creates a new server
				// and records the project file again.
				m_apprenticeServer = null;
			}
		}
		private ApprenticeServerDocument Doc
		{
			get
			{
				return m_openDoc;
			}
		}
		/// <summary>
		/// Returns an empty string when no document is open.
		/// </summary>
		public string DatabaseRevisionId
		{
			get
			{
				if (m_openDoc != null)
				{
					return m_openDoc.DatabaseRevisionId;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the relative file name of each referenced document descriptor; the list is empty
		/// when no document is open or it has no referenced documents.
		/// </summary>
		public List<string> ReferenceDocumentRelativePaths
		{
			get
			{
				List<string> filePaths = new List<string>();
				if (m_openDoc == null || m_openDoc.ReferencedDocuments == null)
				{
					return filePaths;
				}
				foreach (object refAssemObj in Doc.File.ReferencedFileDescriptors)
				{
					FileDescriptor fd = refAssemObj as FileDescriptor;
					string ignored = fd.ResolvedFullFileName;
				}
				foreach (object subDocObj in m_openDoc.ReferencedDocumentDescriptors)
				{
					DocumentDescriptor dd = subDocObj as DocumentDescriptor;
					if (dd != null)
					{
						filePaths.Add(dd.ReferencedFileDescriptor.RelativeFileName);
					}
				}
				return filePaths;
			}
		}
		public void DumpProps()
		{
			foreach (PropertySet ps in m_openDoc.PropertySets)
			{
				IEnumerator iter = ps.GetEnumerator();
				while (iter.MoveNext())
				{
					Property p = iter.Current as Property;
					if (p != null)
					{
						if (p.Name == "Thumbnail")
						{
						}
					}
				}
			}
		}
		/// <summary>
		/// Produces a readable report of the document's reference information, one block per
		/// redirection index, with empty locations shown as "null"; the three arrays are read in
		/// parallel by position.
		/// </summary>
		public string _GetReferenceInfo()
		{
			string dbId = string.Empty;
			string lastSavedLoc = string.Empty;
			object redirectionIndicesObj;
			object lastSavedLocationsObj;
			object currentLocationsObj;
			bool skipUnreferenced = true;
			Doc._GetReferenceInfo(out dbId, out lastSavedLoc, out redirectionIndicesObj, out lastSavedLocationsObj, out currentLocationsObj, skipUnreferenced);

			string refInfo = "Database revision Id: " + dbId.ToString() + System.Environment.NewLine;
			refInfo += "Last saved location: " + lastSavedLoc + System.Environment.NewLine;

			int[] refIndices = redirectionIndicesObj as int[];
			string[] currentLocations = currentLocationsObj as string[];
			string[] lastSavedLocations = lastSavedLocationsObj as string[];
			int i = 0;
			foreach (int idx in refIndices)
			{
				refInfo += "File " + idx.ToString() + ":" + System.Environment.NewLine;
				refInfo += "\tOld path: " +
					(string.IsNullOrEmpty(lastSavedLocations[i]) ? "null" : lastSavedLocations[i]) + System.Environment.NewLine;
				refInfo += "\tCurrentPath: " +
					(string.IsNullOrEmpty(currentLocations[i]) ? "null" : currentLocations[i]) + System.Environment.NewLine;
				++i;
			}
			refInfo += "Skip unreferenced: " + skipUnreferenced.ToString() + System.Environment.NewLine;
			return refInfo;
		}

		/// <summary>
		/// For the property set with this id (compared case-insensitively), maps the name "Creation
		/// Date" to id "4"; every other input is returned unchanged.
		/// </summary>
		private string ConvertPropId(string propSetId, string propId)
		{
			if (String.Compare(propSetId, "32853f0f-3444-11d1-9e93-0060b03c1ca6", true) == 0)
			{
				switch (propId)
				{
					case "Creation Date":
						propId = "4";
						break;
				}
			}
			return propId;
		}
		/// <summary>
		/// Clears property id 5 in the property set with the given internal name (compared
		/// case-insensitively) and flushes the property sets to the file; the newName argument is
		/// not read.
		/// </summary>
		public void ResetPartNumber(string newName)
		{
			foreach (PropertySet propertySet in m_openDoc.PropertySets)
			{
				if (String.Compare(propertySet.InternalName, "{32853F0F-3444-11D1-9E93-0060B03C1CA6}", true) == 0)
				{
					Property prop = (Property)propertySet.get_ItemByPropId(5);
					if (prop == null) return;
					prop.Value = string.Empty;
					m_openDoc.PropertySets.FlushToFile();
					break;
				}
			}
		}
		/// <summary>
		/// Writes the new value to property id 5 and flushes it to the file; returns false when the
		/// set is absent or the property is null.
		/// </summary>
		public Boolean UpdatePartNumber(string newPartNumber)
		{
			Boolean wasUpdated = false;
			foreach (PropertySet propertySet in m_openDoc.PropertySets)
			{
				// This compare is case-sensitive, so the internal name has to match the braced
				// upper-case form exactly.
				if (String.Compare(propertySet.InternalName, "{32853F0F-3444-11D1-9E93-0060B03C1CA6}") == 0)
				{
					Property prop = (Property)propertySet.get_ItemByPropId(5);
					if (prop == null) return false;
					prop.Value = newPartNumber;
					m_openDoc.PropertySets.FlushToFile();
					wasUpdated = true;
					break;
				}
			}
			return wasUpdated;
		}

		/// <summary>
		/// Same lookup as UpdatePartNumber but writes the DateTime into property id 4.
		/// </summary>
		public Boolean UpdateCreationDate(DateTime newDate)
		{
			Boolean wasUpdated = false;
			foreach (PropertySet propertySet in m_openDoc.PropertySets)
			{
				if (String.Compare(propertySet.InternalName, "{32853F0F-3444-11D1-9E93-0060B03C1CA6}") == 0)
				{
					Property prop = (Property)propertySet.get_ItemByPropId(4);
					if (prop == null) return false;
					prop.Value = newDate;
					m_openDoc.PropertySets.FlushToFile();
					wasUpdated = true;
					break;
				}
			}
			return wasUpdated;
		}
		/// <summary>
		/// Breaks the link of an iAssembly or iPart member to its factory; throws if the document
		/// needs migrating, and saves the document whether or not a link was broken.
		/// </summary>
		public Boolean BreakConfigMemberLink()
		{
			if (Doc.NeedsMigrating)
			{
				throw new Exception(string.Format(ApprenticeResource.
					FileNeedsToBeMigrated, System.IO.Path.GetFileName(Doc.File.FullFileName)));
			}
			Boolean success = false;

			AssemblyComponentDefinition assCompDef = m_openDoc.ComponentDefinition as AssemblyComponentDefinition;
			if (assCompDef != null)
			{
				if (assCompDef.IsiAssemblyMember && assCompDef.iAssemblyMember != null)
				{
					assCompDef.iAssemblyMember.BreakLinkToFactory();
					success = true;
				}
			}
			else
			{
				PartComponentDefinition partCompDef = m_openDoc.ComponentDefinition as PartComponentDefinition;
				if (partCompDef != null && partCompDef.IsiPartMember && partCompDef.iPartMember != null)
				{
					partCompDef.iPartMember.BreakLinkToFactory();
					success = true;
				}
			}
			SaveDoc();
			return success;
		}
		/// <summary>
		/// Renames the factory table row whose document or part name matches oldMemberName
		/// case-insensitively; returns an empty string on success and an error message otherwise,
		/// and saves the document in both cases.
		/// </summary>
		public String UpdateMemberName(string oldMemberName, string newMemberName)
		{
			if (Doc.NeedsMigrating)
			{
				throw new Exception(string.Format(ApprenticeResource.
					FileNeedsToBeMigrated, System.IO.Path.GetFileName(Doc.File.FullFileName)));
			}
			string message = string.Empty;
			Boolean success = false;

			AssemblyComponentDefinition asmComponentDef = m_openDoc.ComponentDefinition 
				as AssemblyComponentDefinition;
			if (asmComponentDef != null)
			{
				if (asmComponentDef.IsiAssemblyFactory && asmComponentDef.iAssemblyFactory != null)
				{
					// Set a reference to the factory definition.
					foreach (iAssemblyTableRow tableRow in asmComponentDef.iAssemblyFactory.TableRows)
					{
						// The first matching row ends the search, whether or not its name may be
						// changed.
						if (String.Compare(tableRow.DocumentName, oldMemberName, true) == 0)
						{
							if (tableRow.DocumentNameModifiable)
							{
								tableRow.DocumentName = newMemberName;
								success = true;
								break;
							}
							message = String.Format(ApprenticeResource.RowNameNotModifiable, tableRow.MemberName);
							break;
						}
					}
				}
			}
			else
			{
				PartComponentDefinition partCompDef = m_openDoc.ComponentDefinition as PartComponentDefinition;
				if (partCompDef != null && partCompDef.IsiPartFactory && partCompDef.iPartFactory != null)
				{
					foreach (iPartTableRow partTableRow in partCompDef.iPartFactory.TableRows)
					{
						if (String.Compare(partTableRow.PartName, oldMemberName, true) == 0)
						{
							if (partTableRow.PartNameModifiable)
							{
								partTableRow.PartName = newMemberName;
								success = true;
								break;
							}
							message = String.Format(ApprenticeResource.RowNameNotModifiable, partTableRow.PartName);
							break;
						}
					}
				}
			}
			// Any failure, including the case where the matching row was not modifiable, ends with
			// this message built from oldMemberName, which replaces the earlier row-specific text.
			if (!success)
			{
				message = String.Format(ApprenticeResource.RowNameNotModifiable, oldMemberName);
			}
			SaveDoc();
			return message;
		}

		public string DocDisplayName
		{
			get
			{
				return m_openDoc.DisplayName;
			}
		}

		/// <summary>
		/// Returns Doc.NeedsMigrating unless the version check below applies; errors while reading
		/// factory or member status count as no.
		/// </summary>
		public bool DocNeedsMigrating
		{
			get
			{
				bool needsMigrating = false;
				// This is an inventor bug, NeedsMigrating doesn't check to see if the
				// file is part of a factory or config.  Only do this if the file doesn't
				// need migrating.
				try
				{
					AssemblyComponentDefinition assCompDef = m_openDoc.ComponentDefinition as AssemblyComponentDefinition;
					if (assCompDef != null)
					{
						if (assCompDef.IsiAssemblyMember || assCompDef.IsiAssemblyFactory)
						{
							needsMigrating = true;
						}
					}
					else
					{
						PartComponentDefinition partCompDef = m_openDoc.ComponentDefinition as PartComponentDefinition;
						if (partCompDef != null)
						{
							if (partCompDef.IsiPartFactory || partCompDef.IsiPartMember)
							{
								needsMigrating = true;
							}
						}
					}
				}
				catch
				{
					needsMigrating = false;
				}

				// Inventor 10 Sp2 has a bug, that considers certain documents that are saved in the past 8
				// Inventor releases to need migration.
				if (!needsMigrating)
				{
					// Applies only to servers newer than major version 10, or version 10 with
					// service pack 2 or later.
					if (InventorVersion > 10 || (InventorVersion == 10 && Server.SoftwareVersion.ServicePack >= 2))
					{
						// Saved by 5.0 SP3 or any later release means no migration: 5.1 returns
						// false here, while 5.0 SP2 falls through to Doc.NeedsMigrating.
						if (Doc.SoftwareVersionSaved.Major > 5 ||
							Doc.SoftwareVersionSaved.Major == 5 && (Doc.SoftwareVersionSaved.Minor > 0 ||
							Doc.SoftwareVersionSaved.ServicePack >= 3))
						{
							return false;
						}
					}
				}
				return Doc.NeedsMigrating;
			}
		}

		public string DocFileName
		{
			get
			{
				if (Doc != null)
				{
					return Doc.FullFileName;
				}
				return null;
			}
		}

		public string Workspace
		{
			get
			{
				return Server.FileLocations.Workspace;
			}
			set
			{
				Server.FileLocations.Workspace = value;
			}
		}
		/// <summary>
		/// Servers before major version 12 always answer false without asking the file manager.
		/// </summary>
		public Boolean IsInventorDWG(string fullFileName)
		{
			return InventorVersion >= 12 ?
				Server.FileManager.IsInventorDWG(fullFileName) : false;
		}

		public Boolean IsSubstitutePart
		{
			get
			{
				return m_openDoc.IsSubstitutePart;
			}
		}

		/// <summary>
		/// Only one document may be open at a time, so a second call throws until CloseDoc runs;
		/// the reference cache is cleared because it belongs to the previous document.
		/// </summary>
		public void OpenDoc(string docName)
		{
			if (m_openDoc != null)
			{
				throw new Exception(ApprenticeResource.RenameOpenTwoApprenticeDocs);
			}

			m_openDoc = Server.Open(docName);
			m_rfCache = null;
		}

		public void CloseDoc()
		{
			// This call is necessary when a file to open is in the same
			// directory as the currently open file.  The apprentice server
			// seems to have a cache that prevents the open from working.
			Server.Close();
			// Releases the document's runtime callable wrapper so the server does not keep it
			// alive after the field is cleared.
			if (m_openDoc != null && Marshal.IsComObject(m_openDoc))
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(m_openDoc);
			}
			m_openDoc = null;
		}

		// This version is used instead of the standard Uri.MakeRelativeUri when we don't want the path to
		// contain '..', but rather leave the old location.
		private string MakeRelativePathWithoutBackingUp(Uri fromUri, Uri toUri)
		{
			// MakeRelativeUri resolves against the folder of fromUri, which is why callers pass a
			// file name appended to the base folder.
			Uri relativeUri = fromUri.MakeRelativeUri(toUri);
			// When the result is just the target's absolute path, no relative form exists, so an
			// empty string is returned.
			if (relativeUri.OriginalString == toUri.AbsolutePath)
			{
				return string.Empty;
			}
			// Unescaping restores characters such as spaces that the Uri had encoded.
			string path = Uri.UnescapeDataString(relativeUri.OriginalString);
			if (path.StartsWith(".."))
			{
				return string.Empty;
			}
			// The result is the folder part only: a file in the base folder gives ".\\", and
			// "Parts/Sub/a.ipt" gives "Parts\Sub".
			if (path.IndexOf('/') == -1)
			{
				return ".\\";
			}
			else
			{
				path = path.Replace('/', '\\');
				path = path.Substring(0, path.LastIndexOf('\\'));
			}
			return path;
		}

		/// <summary>
		/// Default overload: writes the result into the document, remaps the local root and
		/// collects no per-reference results.
		/// </summary>
		public void SaveRedirectionInfo(string localRootDir)
		{
			SaveRedirectionInfo(localRootDir, true, true, null);
		}

		/// <summary>
		/// Builds redirection XML from every cache entry that has a new file name, merges it with
		/// the redirection info already in the document, and writes the result back only when
		/// updateOriginalFile is true. Nothing happens when no entry has a new name.
		/// </summary>
		public void SaveRedirectionInfo(string localRootDir, Boolean updateOriginalFile, Boolean remapLocalRootDir, 
			Dictionary<string, Result> refIdToResultsMap)
		{
			if (InventorVersion >= 10)
			{
				if (InventorVersion == 10)
				{
					int spNum = Server.SoftwareVersion.ServicePack;
				}
			}

			Dictionary<string, ReferenceFileCacheEntry> redirectionData = new
				Dictionary<string, ReferenceFileCacheEntry>();

			if (m_rfCache != null)
			{
				IDictionaryEnumerator refFileEnumerator = m_rfCache.GetEnumerator();
				while (refFileEnumerator.MoveNext())
				{
					ReferenceFileCacheEntry rfcEntry = refFileEnumerator.Value as ReferenceFileCacheEntry;

					if (rfcEntry != null && rfcEntry.NewFullFileName != null)
					{
						redirectionData[refFileEnumerator.Key.ToString()] = rfcEntry;
					}
				}
			}

			if (redirectionData.Count == 0)
			{
				// Nowhere to save the data
				return;
			}
			// Get the existing redirection data, so that we know what I can ignore, and what I can clear out.
			string currentInfo = this.RedirectionInfo;
			RedirectionsOuterTag redirections;

			// An existing non-empty redirection info string is parsed so that earlier redirections
			// are kept and can be overwritten by index.
			if (currentInfo != string.Empty)
			{
				XmlSerializer RedirectXmlSerializer = new XmlSerializer(typeof(RedirectionsOuterTag));
				StringReader sr = new StringReader(currentInfo);

				redirections = (RedirectionsOuterTag)RedirectXmlSerializer.Deserialize(sr);
			}
			else
			{
				redirections = new RedirectionsOuterTag();
			}

			// Add the last save information
			redirections.LastSave = new LastSave();
			redirections.LastSave.RevisionID = this.DatabaseRevisionId;
			// Each call stamps a fresh braced GUID as the redirection revision id.
			redirections.LastSave.RedirectionRevID = "{" + System.Guid.NewGuid().ToString() + "}";

			redirections.OldLoc = new Location();
			redirections.OldLoc.FullPath = m_openDoc.FullFileName;
			string relativePath = MakeRelativePathWithoutBackingUp(
				GetWorkspacePath(),
				new Uri(redirections.OldLoc.FullPath));
			if (relativePath != string.Empty)
			{
				redirections.OldLoc.RelativePath = relativePath;
			}
			// NewLoc refers to the same Location object as OldLoc, so both always describe the
			// document's own path.
			redirections.NewLoc = redirections.OldLoc;

			// XML read from the document may lack either list, so both are created before entries
			// are added to them.
			if (redirections.DatabaseRedirections == null)
			{
				redirections.DatabaseRedirections = new Redirections();
				redirections.DatabaseRedirections.Redirection = new List<Redirection>();
			}
			if (redirections.DocumentRedirections == null)
			{
				redirections.DocumentRedirections = new Redirections();
				redirections.DocumentRedirections.Redirection = new List<Redirection>();
			}

			string fakeLocalRootDir = @"c:\temp";
			IDictionaryEnumerator rfcEnumerator = redirectionData.GetEnumerator();
			while (rfcEnumerator.MoveNext())
			{
				ReferenceFileCacheEntry rfcEntry = rfcEnumerator.Value as ReferenceFileCacheEntry;
				if (rfcEntry != null)
				{
					// Replace the location of the filename first.
					string remappedFilename = string.Empty;
					if (remapLocalRootDir)
					{
						if (!String.IsNullOrEmpty(fakeLocalRootDir) && !string.IsNullOrEmpty(localRootDir))
						{
							// GetDirectoryName of "c:\temp" is "c:\", so remapping happens only
							// when the parent of localRootDir lies on another root: with
							// localRootDir "D:\Local\Root", "D:\Local\Root\A\b.ipt" becomes
							// "c:\temp\A\b.ipt".
							string fakeMainRoot = System.IO.Path.GetDirectoryName(fakeLocalRootDir);
							if (String.IsNullOrEmpty(fakeMainRoot))
							{
								fakeMainRoot = System.IO.Path.GetPathRoot(fakeLocalRootDir);
							}
							string realRoot = System.IO.Path.GetDirectoryName(localRootDir);
							if (!realRoot.StartsWith(fakeMainRoot, StringComparison.InvariantCultureIgnoreCase))
							{
								// String.Replace is ordinal and case-sensitive, so the root must
								// appear in NewFullFileName with the same casing as localRootDir.
								remappedFilename = rfcEntry.NewFullFileName.Replace(localRootDir, fakeLocalRootDir);
							}
						}
					}
					// An entry whose index and kind already exist in the XML updates that
					// redirection rather than adding a second one.
					Redirection foundOriginalRedirection = 
						redirections.FindRedirectionByIndex(rfcEntry.RedirectionIndex, rfcEntry.IsDatabaseRedirection);

					if (foundOriginalRedirection != null)
					{
						// Overwrite the data.
						foundOriginalRedirection.NewLoc.FullPath = 
							String.IsNullOrEmpty(remappedFilename) ? rfcEntry.NewFullFileName : remappedFilename;
						relativePath = MakeRelativePathForRfcEntry(rfcEntry, true);
						if (relativePath != String.Empty)
						{
							foundOriginalRedirection.NewLoc.RelativePath = relativePath;
							if (refIdToResultsMap != null)
							{
								Result result = new Result(true, String.Empty);
								// Dictionary.Add throws if the map already holds this redirection
								// id, so each id may be reported only once per map.
								refIdToResultsMap.Add(rfcEntry.RedirectionId, result);
							}
						}
						else
						{
							if (refIdToResultsMap != null)
							{
								Result result = new Result(false, "Cannot overwrite previously fixed reference.  Path '" 
									+ rfcEntry.NewFullFileName + "' is not in project file " + ProjectFile
									+ " workspace.");
								refIdToResultsMap.Add(rfcEntry.RedirectionId, result);
							}
						}

						foundOriginalRedirection.NewLoc.LibraryName = rfcEntry.NewLibraryName;
					}
					else
					{
						Redirection newRedirection = new Redirection();
						newRedirection.Index = rfcEntry.RedirectionIndex;

						newRedirection.OldLoc = new Location();
						// The cache key is the lower-cased last saved location, which becomes the
						// old full path.
						newRedirection.OldLoc.FullPath = rfcEnumerator.Key.ToString();
						relativePath = MakeRelativePathForRfcEntry(rfcEntry, false);
						if (relativePath != string.Empty)
						{
							newRedirection.OldLoc.RelativePath = relativePath;
						}
						newRedirection.OldLoc.LibraryName = rfcEntry.OriginalLibraryName;

						newRedirection.NewLoc = new Location();
						newRedirection.NewLoc.FullPath =
							String.IsNullOrEmpty(remappedFilename) ? rfcEntry.NewFullFileName : remappedFilename;
						relativePath = MakeRelativePathForRfcEntry(rfcEntry, true);
						if (relativePath != string.Empty)
						{
							newRedirection.NewLoc.RelativePath = relativePath;
							if (refIdToResultsMap != null)
							{
								Result result = new Result(true, string.Empty);
								refIdToResultsMap.Add(rfcEntry.RedirectionId, result);
							}
						}
						else
						{
							if (refIdToResultsMap != null)
							{
								Result result = new Result(false, "Cannot fix reference.  Path '"
									+ rfcEntry.NewFullFileName + "' is not in project file " + ProjectFile
									+ " workspace.");
								refIdToResultsMap.Add(rfcEntry.RedirectionId, result);
							}
						}
						newRedirection.NewLoc.LibraryName = rfcEntry.NewLibraryName;

						if (rfcEntry.IsDatabaseRedirection)
						{
							redirections.DatabaseRedirections.Redirection.Add(newRedirection);
						}
						else
						{
							redirections.DocumentRedirections.Redirection.Add(newRedirection);
						}
					}
				}
			}

			// Serializing only produces a string; the document property is changed only when
			// updateOriginalFile is true, and nothing here saves the file.
			string serializedResult = CustomXmlSerialization.SerializeToString(redirections);
			if (updateOriginalFile)
			{
				RedirectionInfo = serializedResult;
			}
		}
		/// <summary>
		/// The appended file name makes relative paths resolve from the workspace folder itself;
		/// without a workspace the project file's own folder is the base.
		/// </summary>
		private Uri GetWorkspacePath()
		{
			if (Workspace != null && Workspace != string.Empty)
			{
				return new Uri(Workspace + "\\test.txt");
			}
			else
			{
				// If a workspace wasn't discovered, then use the project file directory as the workspace.
				return new Uri(ProjectFile);
			}
		}

		/// <summary>
		/// Computes the relative folder of the new or the original file name, measured from its
		/// library path when one is known and from the workspace otherwise; an empty string means
		/// the file is outside that base.
		/// </summary>
		private string MakeRelativePathForRfcEntry(ReferenceFileCacheEntry rfcEntry, Boolean bForNewName)
		{
			string relativePath = string.Empty;
			if (bForNewName)
			{
				if (rfcEntry.NewLibraryPath != null && rfcEntry.NewLibraryPath != string.Empty)
				{
					relativePath = MakeRelativePathWithoutBackingUp(
						new Uri(rfcEntry.NewLibraryPath + "\\test.txt"),
						new Uri(rfcEntry.NewFullFileName));
				}
				else
				{
					relativePath = MakeRelativePathWithoutBackingUp(
						GetWorkspacePath(),
						new Uri(rfcEntry.NewFullFileName));
				}
			}
			else
			{
				if (rfcEntry.OriginalLibraryPath != null && rfcEntry.OriginalLibraryPath != string.Empty)
				{
					relativePath = MakeRelativePathWithoutBackingUp(
						new Uri(rfcEntry.OriginalLibraryPath + "\\test.txt"),
						new Uri(rfcEntry.OriginalFullFileName));
				}
				else
				{
					relativePath = MakeRelativePathWithoutBackingUp(
						GetWorkspacePath(),
						new Uri(rfcEntry.OriginalFullFileName));
				}
			}
			return relativePath;
		}

		/// <summary>
		/// Saves the open document over its own full file name; throws when no document is open.
		/// </summary>
		private void SaveDoc()
		{
			if (m_openDoc == null)
			{
				throw new Exception(ApprenticeResource.RenameNoDocToSave);
			}

			FileSaveAs fileSaveAs = Server.FileSaveAs;
			string fullFileName = m_openDoc.FullFileName;
			fileSaveAs.AddFileToSave(m_openDoc, fullFileName);
			fileSaveAs.ExecuteSave();
		}

		public void FlushDocProperties()
		{
			if (m_openDoc != null)
			{
				m_openDoc.PropertySets.FlushToFile();
			}
		}

		/// <summary>
		/// Setting the project from version 15 ignores a file that does not exist, activates it if
		/// it is already listed, and otherwise adds and activates it and flags it for removal on
		/// release; older versions write the file path and apply it.
		/// </summary>
		public string ProjectFile
		{
			get
			{
				FileLocations fileLocs = Server.FileLocations;
				return fileLocs.FileLocationsFile;
			}
			set
			{
				// the new API for setting project location is VERY different
				if (InventorVersion >= 15)
				{
					// only make changes when passed project has valid path
					FileInfo projectFile = new FileInfo(value);
					if (!projectFile.Exists) return;

					if (ActiveProject(value)) return;

					m_needRemoveCurrentActiveProject = true;
					// if we managed to get here, the specified project is not active - add it as new
					Server.DesignProjectManager.DesignProjects.AddExisting(value);
					// if the project has been added, set it as active
					ActiveProject(value);
				}
				else
				{
					// Apparently the project file has to be set again each time:
					FileLocations fileLocs = Server.FileLocations;
					fileLocs.FileLocationsFile = value;
					fileLocs._ApplyCurrentSettings();
				}
			}
		}

		/// <summary>
		/// Activates the first project whose path matches case-insensitively and reports whether
		/// one was found.
		/// </summary>
		private bool ActiveProject(string projectFullFileName)
		{
			foreach (DesignProject project in Server.DesignProjectManager.DesignProjects)
			{
				if (string.Compare(project.FullFileName, projectFullFileName, true) == 0)
				{
					project.Activate(false);
					return true;
				}
			}

			return false;
		}

		public string GetProjectVaultFolder()
		{
			FileLocations fileLocs = Server.FileLocations;
			string activeMode = string.Empty;
			string databaseFolder = string.Empty;
			string vaultFolder = string.Empty;
			string localCachePath = string.Empty;
			fileLocs.GetVaultData(out activeMode, out databaseFolder, out vaultFolder, out localCachePath);
			return vaultFolder;
		}
		/// <summary>
		/// Reads the current vault data so that mode, database folder and cache path are written
		/// back unchanged and only the vault folder is replaced.
		/// </summary>
		public void SetProjectVaultFolder(string vaultFolder)
		{
			FileLocations fileLocs = Server.FileLocations;
			string activeMode = string.Empty;
			string databaseFolder = string.Empty;
			string oldVaultFolder = string.Empty;
			string localCachePath = string.Empty;
			fileLocs.GetVaultData(out activeMode, out databaseFolder, out oldVaultFolder, out localCachePath);
			fileLocs.SetVaultData(activeMode, databaseFolder, vaultFolder, localCachePath);
		}
		public void Libraries(out int numLibs, ref string[] libNamesArray, ref string[] libPathsArray)
		{
			FileLocations fileLocs = Server.FileLocations;
			fileLocs.Libraries(out numLibs, ref libNamesArray, ref libPathsArray);
		}

		/// <summary>
		/// An empty path is never inside any library.
		/// </summary>
		private Boolean IsEqualOrSubFolderOf(string virtualFolderPathToCheck, string virtualParentPathToCheckAgainst)
		{
			if (virtualFolderPathToCheck.Length == 0)
			{
				return false;
			}
			// A prefix test up to a '/', so "$/Lib2" is not under "$/Lib", and an empty parent
			// path (a library with no vault folder) holds nothing. An empty path never matches.
			if (virtualFolderPathToCheck.StartsWith(virtualParentPathToCheckAgainst.TrimEnd('/') + "/", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			// An exact, case-insensitive match also counts as inside.
			if (String.Compare(virtualFolderPathToCheck, virtualParentPathToCheckAgainst, true) == 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// A vault path counts as a library when it equals or lies under the vault folder of any
		/// configured library.
		/// </summary>
		public Boolean IsLibrary(string vaultPath)
		{
			Boolean isLibrary = false;
			int numLibs = 0;
			string[] libNames = new string[] { };
			string[] libPaths = new string[] { };
			Libraries(out numLibs, ref libNames, ref libPaths);
			for (int i = 0; i < numLibs; ++i)
			{
				if (IsEqualOrSubFolderOf(vaultPath, GetLibraryVault(libNames[i])))
				{
					isLibrary = true;
					break;
				}
			}
			return isLibrary;
		}

		public string GetLibraryVault(string libName)
		{
			FileLocations fileLocs = Server.FileLocations;
			return fileLocs._GetLibraryVault(libName);
		}

		/// <summary>
		/// A label equal to the content center library name, ignoring case, updates the content
		/// center path; any other label is removed and added again with the new physical path. In
		/// both cases the vault folder is set and the settings applied.
		/// </summary>
		public void SetLibrary(string label, string physPath, string vaultPath)
		{
			string ccName = ContentCenterLibraryName;
			if (label.ToLower() == ccName.ToLower())
			{
				FileLocations fileLocs = Server.FileLocations;
				fileLocs.ContentCenterPath = physPath;
				fileLocs._SetLibraryVault(ccName, vaultPath);

				fileLocs._ApplyCurrentSettings();
			}
			else
			{
				FileLocations fileLocs = Server.FileLocations;
				fileLocs.RemoveLibrary(label);
				fileLocs.AddLibrary(label, physPath);
				fileLocs._SetLibraryVault(label, vaultPath);

				fileLocs._ApplyCurrentSettings();
			}
		}


		/// <summary>
		/// Takes the first entry of the library list as the content center library;
		/// ContentCenterLibraryPath reads the same position of the path list.
		/// </summary>
		public string ContentCenterLibraryName
		{
			get
			{
				int numLibs = 0;
				string[] libNames = new string[] { };
				string[] libPaths = new string[] { };
				FileLocations fileLocs = Server.FileLocations;

				fileLocs.Libraries(out numLibs, ref libNames, ref libPaths);
				return libNames[0];
			}
		}
		public string ContentCenterLibraryPath
		{
			get
			{
				int numLibs = 0;
				string[] libNames = new string[] { };
				string[] libPaths = new string[] { };
				FileLocations fileLocs = Server.FileLocations;

				fileLocs.Libraries(out numLibs, ref libNames, ref libPaths);
				return libPaths[0];
			}
		}

		/// <summary>
		/// From major version 11 the descriptors come from the document's file object; older
		/// versions read them from the document.
		/// </summary>
		public int GetReferencedFileCount()
		{
			if (InventorVersion > 10)
			{
				return Doc.File.ReferencedFileDescriptors.Count;
			}
			return Doc.ReferencedFileDescriptors.Count;
		}

		/// <summary>
		/// Returns a copy of the cache keyed by the lower-cased resolved path, or by the
		/// lower-cased full file name when the resolved path is null or its key is already taken;
		/// an entry with neither free key is left out, and the first entry for a key wins.
		/// </summary>
		public Dictionary<string, ReferenceFileCacheEntry> GetCacheReferencedFiles()
		{
			if (m_rfCache == null)
			{
				FillCachedRefFiles();
			}
			Dictionary<string, ReferenceFileCacheEntry> rfcEntries =
				new Dictionary<string, ReferenceFileCacheEntry>(m_rfCache.Count);

			IDictionaryEnumerator iter = m_rfCache.GetEnumerator();
			while (iter.MoveNext())
			{
				ReferenceFileCacheEntry rfcEntry = iter.Value as ReferenceFileCacheEntry;
				if (rfcEntry != null)
				{
					// Make sure I'm looking at the latest resolved path first.
					if (rfcEntry.ResolvedPath != null && !rfcEntries.ContainsKey(rfcEntry.ResolvedPath.ToLower()))
					{
						rfcEntries.Add(rfcEntry.ResolvedPath.ToLower(), rfcEntry);
					}
					else if (rfcEntry.FullFileName != null && !rfcEntries.ContainsKey(rfcEntry.FullFileName.ToLower()))
					{
						rfcEntries.Add(rfcEntry.FullFileName.ToLower(), rfcEntry);
					}
				}
			}


			return rfcEntries;
		}




		/// <summary>
		/// Builds one cache entry per referenced file descriptor, recording whether it is native or
		/// foreign, its library name and path, its redirection index and its last saved location.
		/// Requires an open document; descriptors that share a last saved location overwrite each
		/// other.
		/// </summary>
		private void FillCachedRefFiles()
		{
			m_rfCache = new Dictionary<string, ReferenceFileCacheEntry>();
			ReferenceInfo refInfo = new ReferenceInfo(Server, Doc);

			string dbId = string.Empty;
			string lastSavedLoc = string.Empty;
			object redirectionIndicesObj;
			object lastSavedLocationsObj;
			object currentLocationsObj;
			bool skipUnreferenced = true;
			Doc._GetReferenceInfo(out dbId, out lastSavedLoc, out redirectionIndicesObj, out lastSavedLocationsObj, out currentLocationsObj, skipUnreferenced);

			Boolean isDatabaseRedirection;
			string originalFileName;
			string resolvedFileName;
			string libraryName;
			string libraryPath;
			string lastLocation;

			// Version 10 and earlier read the descriptors from the document, as GetReferencedFileCount does.
			foreach (object refAssemObj in InventorVersion > 10 ? (IEnumerable)Doc.File.ReferencedFileDescriptors : Doc.ReferencedFileDescriptors)
			{
				resolvedFileName = null;
				libraryName = null;
				libraryPath = null;
				if (InventorVersion <= 10)
				{
					ReferencedFileDescriptor refFd = refAssemObj as ReferencedFileDescriptor;
					isDatabaseRedirection = refFd.DocumentType != DocumentTypeEnum.kForeignModelDocumentObject;
					originalFileName = refFd.FullFileName;
				}
				else
				{
					FileDescriptor refFd = refAssemObj as FileDescriptor;
					// Every descriptor that is not a foreign file is a database redirection.
					isDatabaseRedirection = refFd.ReferencedFileType != ReferencedFileTypeEnum.kForeignFileType;
					originalFileName = refFd.FullFileName;
					resolvedFileName = refFd.ResolvedFullFileName;
					// Library names are read only from major version 12.
					if (InventorVersion >= 12)
					{
						libraryName = refFd.LibraryName;
					}
					if (libraryName != null && libraryName != string.Empty)
					{
						// Get the library path
						int numLibs = 0;
						string[] libNames = new string[] { };
						string[] libPaths = new string[] { };
						Libraries(out numLibs, ref libNames, ref libPaths);
						for (int i = 0; i < numLibs; ++i)
						{
							string libName = libNames[i];
							string libPath = libPaths[i];
							if (String.Compare(libName, libraryName, true) == 0)
							{
								libraryPath = libPath;
								break;
							}
						}
					}
				}
				string[] currentLocations = currentLocationsObj as string[];
				string[] lastSavedLocations = lastSavedLocationsObj as string[];
				lastLocation = originalFileName;

				// The last saved location is the entry at the same position as the current
				// location matching the file name case-insensitively; without a match the original
				// file name is used.
				for (int j = 0; j < currentLocations.GetLength(0); ++j)
				{
					if (String.Compare(currentLocations[j], originalFileName, true) == 0)
					{
						lastLocation = lastSavedLocations[j];
						break;
					}
				}
				string index = refInfo.RedirectionIndexFromFullFileName(originalFileName);
				int intIndex = -1;
				// "Foreign:7" parses to 7 and "3" to 3; an empty index or one that cannot be
				// parsed leaves -1.
				try
				{
					if (!string.IsNullOrEmpty(index))
					{
						if (index.StartsWith(ForeignReferenceIdPrefix))
						{
							intIndex = Convert.ToInt32(index.Substring(ForeignReferenceIdPrefix.Length));
						}
						else
						{
							intIndex = Convert.ToInt32(index);
						}
					}
				}
				catch
				{

				}
				m_rfCache[lastLocation.ToLower()] = new
					ReferenceFileCacheEntry(originalFileName, isDatabaseRedirection, index, intIndex, libraryName,
					libraryPath, lastLocation.ToLower(), resolvedFileName);
			}
		}

		public void SetCacheReferencedFileName(ReferenceFileCacheEntry refCacheEntry, string newName)
		{
			List<ReferenceFileCacheEntry> refEntryList = new List<ReferenceFileCacheEntry>(1);
			refEntryList.Add(refCacheEntry);
			SetCacheReferencedFileName(refEntryList, newName);
		}

		/// <summary>
		/// Applies newName to the first cache entry found under any given entry's last location,
		/// building the cache first if needed; names with no cache entry are ignored.
		/// </summary>
		public void SetCacheReferencedFileName(List<ReferenceFileCacheEntry> oldRefEntries, string newName)
		{
			if (m_rfCache == null)
			{
				FillCachedRefFiles();
			}
			ReferenceFileCacheEntry entry = null;
			foreach (ReferenceFileCacheEntry oldRef in oldRefEntries)
			{
				if (m_rfCache.ContainsKey(oldRef.LastLocation))
				{
					entry = m_rfCache[oldRef.LastLocation];
					break;
				}
			}

			if (entry == null)
			{
				return;
			}

			entry.NewFullFileName = newName;
			// An entry without an index takes the index of the first given entry.
			if (entry.RedirectionIndex == -1)
			{
				entry.RedirectionIndex = oldRefEntries[0].RedirectionIndex;
			}

			// Figure out new library Ids
			int numLibs = 0; 
			string[] libNames = new string[] { };
			string[] libPaths = new string[] { };
			Libraries(out numLibs, ref libNames, ref libPaths);
			for (int i = 0; i < numLibs; ++i)
			{
				string libName = libNames[i];
				string libPath = libPaths[i];

				// The new name must continue with a separator right after the library path, so
				// "C:\Lib\x.ipt" matches library "C:\Lib" while "C:\Library\x.ipt" does not; the
				// first matching library is used.
				if (!string.IsNullOrEmpty(libPath) &&
				newName.StartsWith(libPath, StringComparison.CurrentCultureIgnoreCase) &&
					newName.Length > libPath.Length &&
					newName[libPath.Length] == System.IO.Path.DirectorySeparatorChar )
				{
					entry.NewLibraryName = libName;
					entry.NewLibraryPath = libPath;
					break;
				}
			}
		}

		public MultiUserModeEnum MultiUserMode
		{
			get
			{
				return Server.MultiUserMode;
			}
			set
			{
				Server.MultiUserMode = value;
			}
		}

		/// <summary>
		/// Without an open document the getter returns an empty string and the setter does nothing;
		/// null is stored and returned as an empty string.
		/// </summary>
		public string RedirectionInfo
		{
			get
			{
				if (m_openDoc == null)
				{
					return string.Empty;
				}
				string rd = m_openDoc.RedirectionInfo;
				if (rd == null)
				{
					rd = string.Empty;
				}
				return rd;
			}

			set
			{
				if (m_openDoc == null)
				{
					return;
				}
				string val = value;
				if (val == null)
				{
					val = string.Empty;
				}
				m_openDoc.RedirectionInfo = val;

				// Set it twice
				m_openDoc.RedirectionInfo = val;
			}
		}

		/// <summary>
		/// Major version of the running server; reading it creates the server if none exists yet.
		/// </summary>
		public Int64 InventorVersion
		{
			get
			{
				return Server.SoftwareVersion.Major;
			}
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// Releases the server, which closes any open document and restores the original project.
		/// </summary>
		public void Dispose()
		{
			ReleaseServer();
		}

		public enum UpdatePropertyResult
		{
			FAILED_UPDATE_VALUE,
			FAILED_ADD_PROP,
			FAILED_WRITE_FILE,
			SUCCESS
		}
		#endregion
	}
}
