/*
 * Writes missing-reference results to an indented XML file: a References root holding one Ref
 * element per row. Open creates the file, starts the root and writes a fixed first row of warning
 * words. WriteOneMissingReference then adds rows, and Close ends the root and the document. All
 * writing goes through the shared writer field, so row methods can run only between Open and
 * Close. Each row has fixed columns followed by one element per property when PropDefs is set.
 * Property element names come from display names, with a numeric suffix on a clash with a fixed
 * column and some characters replaced.
 */
using System.Xml;
using Autodesk.Connectivity.WebServices;
using System.Collections.Generic;
using System.Drawing;
using System;
using PurgeDataHealing.DataModels;
namespace PurgeDataHealing
{
    public class OutputWriter
    {
        /// <summary>
        /// This placeholder goes in the match path and version columns when a reference has no
        /// candidate.
        /// </summary>
        private const string NoMatch = "???";
        private string m_fileName;
        private XmlWriter writer;
        /// <summary>
        /// Property definitions are keyed by definition id and supply display names for tags. While
        /// this is null, rows get no property elements.
        /// </summary>
        public Dictionary<long, PropDef> PropDefs { private get; set; }
        /// <summary>
        /// These are the fixed column names of a row. A property display name equal to one of them,
        /// ignoring case, gets a numeric suffix so that it does not duplicate a column.
        /// </summary>
        private readonly string[] XMLTAGS = { "Parent_Missing_Ref", "Parent_Version", "Ref_In_File", "Matching_Ref_In_Vault", "Ref_Version", "Accept", "Parent_ID", "Ref_ID", "Server", "Vault", "Folder", "Source", "Ref_Unique_ID" };
        /// <summary>
        /// Property tag names have these characters replaced, in this order.
        /// </summary>
        private readonly char[] ILLEGAL_XML_CHARS = {'"', '&', '\'', '<', '>', ' '};

        public OutputWriter()
        {
            PropDefs = null;
        }

        public void Open(string filename)
        {
            m_fileName = filename;
            XmlWriterSettings set = new XmlWriterSettings();
            set.Indent = true;
            writer = XmlWriter.Create(filename, set);
            writer.WriteStartDocument();
            writer.WriteStartElement("References");
            // The sample row comes straight after the root, so it is always the first Ref. Read
            // across its columns, it says not to delete the values in that row.
            WriteSampleRow();
        }

        public void Close()
        {
            // A second Close skips the writer calls, since writer is null by then.
            if (writer != null)
            {
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                writer = null;
            }
            m_fileName = null;
        }

        /// <summary>
        /// Writes two sample rows in the other column layout (Row_Type, Parent_File and so on): a
        /// missing reference and an accepted suggestion.
        /// </summary>
        private void WriteSampleRow_2L() {
            writer.WriteStartElement("Ref");
            writer.WriteElementString("Row_Type", "Missing Ref");
            writer.WriteElementString("Parent_File", "Assembly1.iam");
            writer.WriteElementString("File_Ref_Name", "Part1.ipt");
            writer.WriteElementString("Matching_Name", String.Empty);
            writer.WriteElementString("Path", "Designs/Assembly1.iam");
            writer.WriteElementString("Version", "3");
            writer.WriteElementString("Accept", "--");
            writer.WriteElementString("Parent_ID", "1");
            writer.WriteElementString("Ref_ID", "1");
            writer.WriteElementString("Folder", "$/Designs");
            writer.WriteElementString("Additional_Data", "Additional Data");
            writer.WriteElementString("Server", "localhost");
            writer.WriteElementString("Vault", "vault");

            writer.WriteEndElement();

            writer.WriteStartElement("Ref");
            writer.WriteElementString("Row_Type", "Suggest Ref");
            writer.WriteElementString("Parent_File", "Assembly1.iam");
            writer.WriteElementString("File_Ref_Name", "Part1.ipt");
            writer.WriteElementString("Matching_Name", "Part1.ipt");
            writer.WriteElementString("Path", "Designs/Parts/Part1.ipt");
            writer.WriteElementString("Version", "5");
            writer.WriteElementString("Accept", "TRUE");
            writer.WriteElementString("Parent_ID", "1");
            writer.WriteElementString("Ref_ID", "1");
            writer.WriteElementString("Folder", "$/Designs");
            writer.WriteElementString("Additional_Data", "Additional Data");
            writer.WriteElementString("Server", String.Empty);
            writer.WriteElementString("Vault", String.Empty);

            writer.WriteEndElement();
        }

        private void WriteSampleRow()
        {
            writer.WriteStartElement("Ref");
            writer.WriteElementString("Parent_Missing_Ref", "PLEASE");
            writer.WriteElementString("Parent_Version", "DO");
            writer.WriteElementString("Ref_In_File", "NOT");
            writer.WriteElementString("Matching_Ref_In_Vault", "DELETE");
            writer.WriteElementString("Ref_Version", "THE");
            writer.WriteElementString("Accept", "VALUES");
            writer.WriteElementString("Parent_ID", "OF");
            writer.WriteElementString("Ref_ID", "ANY");
            writer.WriteElementString("Server", "CELL");
            writer.WriteElementString("Vault", "IN");
            writer.WriteElementString("Folder", "THIS");
            writer.WriteElementString("Source", "ROW");
            // The sample row has one element for each of the 13 XMLTAGS entries, in the same
            // order.
            writer.WriteElementString("Ref_Unique_ID", String.Empty);
            writer.WriteEndElement();

        }

        /// <summary>
        /// With zero matches, writes one placeholder row with empty property elements. With one
        /// match, writes one row marked accepted. With more, writes one row per match, where a
        /// match flagged Default is "Suggested" and the rest are blank. Example: three matches, one
        /// of them Default, give three rows with Accept values "Suggested", "" and "". Match rows
        /// take their property elements from each match.
        /// </summary>
        public void WriteOneMissingReference(string folder, int parentId, int refId, Folder parentFileFolder, File parentFile, string childFile, List<ReferenceMatch> matches, string server, string vault, PropInst[] properties)
        {
            // Only the file name of the reference is written. Example: "C:\Work\Part1.ipt" becomes
            // "Part1.ipt".
            string filename = System.IO.Path.GetFileName(childFile);
            if (matches.Count == 0)
            {
                WriteEmptyRow(folder, parentId, refId, parentFileFolder, parentFile, filename, server, vault, properties);
            }
            else if (matches.Count == 1)
            {
                WriteRow(folder, parentId, refId, parentFileFolder, parentFile, filename, matches[0], true, server, vault, properties);
            }
            else
            {
                foreach (ReferenceMatch match in matches)
                {
                    WriteRow(folder, parentId, refId, parentFileFolder, parentFile, filename, match, false, server, vault, properties);
                }
            }
        }

        private void WriteRow(string folder, int parentId, int refId, Folder parentFileFolder, File parentFile, string childFile, ReferenceMatch match, bool accept, string server, string vault, PropInst[] properties)
        {
            writer.WriteStartElement("Ref");
			// Example: folder "$/Designs/" and file "Assembly1.iam" give
			// "$/Designs/Assembly1.iam". The root "$/" trims to "$", giving "$/Assembly1.iam".
			string Parent_Missing_Ref = String.Format("{0}/{1}", parentFileFolder.FullName.TrimEnd('/'), parentFile.Name);
			writer.WriteElementString("Parent_Missing_Ref", Parent_Missing_Ref);
            writer.WriteElementString("Parent_Version", parentFile.VerNum.ToString());
            writer.WriteElementString("Ref_In_File", childFile);
            writer.WriteElementString("Matching_Ref_In_Vault", match.FilePath.Path);
            writer.WriteElementString("Ref_Version", match.FilePath.File.VerNum.ToString());
            // A single match is always written as TRUE, even if it is also flagged Default.
            if (accept)
            {
                writer.WriteElementString("Accept", "TRUE");
            }
            else if (match.Default)
            {
                writer.WriteElementString("Accept", "Suggested");
            }
            else {
                writer.WriteElementString("Accept", String.Empty);
            }
            writer.WriteElementString("Parent_ID", parentId.ToString());
            writer.WriteElementString("Ref_ID", refId.ToString());
            writer.WriteElementString("Server", server);
            writer.WriteElementString("Vault", vault);
            writer.WriteElementString("Folder", folder);
            writer.WriteElementString("Source", match.Source);
            // The match's redirection id fills the Ref_Unique_ID column.
            writer.WriteElementString("Ref_Unique_ID", match.RedirectionId);
            WriteProperties(match.properties);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the same columns as a match row, with NoMatch in the match path and version and
        /// with empty Source, Ref_Unique_ID and Accept. Property elements get the names a match row
        /// would give them but empty values.
        /// </summary>
        private void WriteEmptyRow(string folder, int parentId, int refId, Folder parentFileFolder, File parentFile, string childFile, string server, string vault, PropInst[] properties)
        {
            writer.WriteStartElement("Ref");
            string Parent_Missing_Ref = String.Format("{0}/{1}",parentFileFolder.FullName.TrimEnd('/'), parentFile.Name);
            writer.WriteElementString("Parent_Missing_Ref", Parent_Missing_Ref);
            writer.WriteElementString("Parent_Version", parentFile.VerNum.ToString());
            writer.WriteElementString("Ref_In_File", childFile);
            writer.WriteElementString("Matching_Ref_In_Vault", NoMatch);
            writer.WriteElementString("Ref_Version", NoMatch);
            writer.WriteElementString("Accept", String.Empty);
            writer.WriteElementString("Parent_ID", parentId.ToString());
            writer.WriteElementString("Ref_ID", refId.ToString());
            writer.WriteElementString("Server", server);
            writer.WriteElementString("Vault", vault);
            writer.WriteElementString("Folder", folder);
            writer.WriteElementString("Source", String.Empty);
            writer.WriteElementString("Ref_Unique_ID", String.Empty);
            WriteEmptyProperties(properties);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a missing-reference row in the Row_Type layout with Accept "--", like the first
        /// row of WriteSampleRow_2L.
        /// </summary>
        private void WriteRow(string folder, int parentId, int refId, Folder parentFileFolder, File parentFile, string childFile, string server, string vault)
        {
            writer.WriteStartElement("Ref");
            writer.WriteElementString("Row_Type", "Missing Ref");
            writer.WriteElementString("Parent_File", parentFile.Name);
            writer.WriteElementString("File_Ref_Name", childFile);
            writer.WriteElementString("Matching_Name", String.Empty);
            string Path = String.Format("{0}/{1}", parentFileFolder.FullName.TrimEnd('/'), parentFile.Name);
            writer.WriteElementString("Path", Path);
            writer.WriteElementString("Version", parentFile.VerNum.ToString());
            writer.WriteElementString("Accept", "--");
            writer.WriteElementString("Parent_ID", parentId.ToString());
            writer.WriteElementString("Ref_ID", refId.ToString());
            writer.WriteElementString("Folder", folder);
            writer.WriteElementString("Additional_Data", String.Empty);
            writer.WriteElementString("Server", server);
            writer.WriteElementString("Vault", vault);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a suggestion row in the Row_Type layout. Both name columns hold the matched
        /// file's name, and there are no Server or Vault elements.
        /// </summary>
        private void WriteRow(string folder, int parentId, int refId, File parentFile, ReferenceMatch match)
        {
            writer.WriteStartElement("Ref");
            writer.WriteElementString("Row_Type", "Suggest Ref");
            writer.WriteElementString("Parent_File", parentFile.Name);
            File f = match.FilePath.File;
			string suggText = match.FilePath.Path;
            writer.WriteElementString("File_Ref_Name", f.Name);
            writer.WriteElementString("Matching_Name", f.Name);
            writer.WriteElementString("Path", suggText);
            writer.WriteElementString("Version", f.VerNum.ToString());
            writer.WriteElementString("Accept", String.Empty);
            writer.WriteElementString("Parent_ID", parentId.ToString());
            writer.WriteElementString("Ref_ID", refId.ToString());
            writer.WriteElementString("Folder", folder);
            writer.WriteElementString("Additional_Data", String.Empty);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a placeholder suggestion row in the Row_Type layout, with NoMatch in the name,
        /// path and version columns.
        /// </summary>
        private void WriteEmptyRow(string folder, int parentId, int refId, File parentFile, string childFile)
        {
            writer.WriteStartElement("Ref");
            writer.WriteElementString("Row_Type", "Suggest Ref");
            writer.WriteElementString("Parent_File", parentFile.Name);
            writer.WriteElementString("File_Ref_Name", childFile);
            writer.WriteElementString("Matching_Name", NoMatch);
            writer.WriteElementString("Path", NoMatch);
            writer.WriteElementString("Version", NoMatch);
            writer.WriteElementString("Accept", String.Empty);
            writer.WriteElementString("Parent_ID", parentId.ToString());
            writer.WriteElementString("Ref_ID", refId.ToString());
            writer.WriteElementString("Folder", folder);
            writer.WriteElementString("Additional_Data", String.Empty);
            writer.WriteEndElement();
        }


        /// <summary>
        /// Properties of image type and properties whose value is null are skipped. The suffix
        /// counter is shared by all properties of one row. Example: display names "Vault" and then
        /// "source" become "Vault1" and "source2".
        /// </summary>
        private void WriteProperties(PropInst[] properties)
        {
            if (PropDefs != null)
            {
                int i = 1;
                foreach (PropInst p in properties)
                {
                    PropDef def = new PropDef();
                    PropDefs.TryGetValue(p.PropDefId, out def);
                    if (p.ValTyp != DataType.Image)
                    {
                        // The display name is the base of the element name.
                        string xmlTag = def.DispName.ToString();
                        
                        foreach(string tag in XMLTAGS){
                            if (String.Compare(xmlTag, tag, true) == 0){
                                xmlTag += i.ToString();
                                i++;
                            }
                        }

                        // Character replacement runs after the suffix, in the order of
                        // ILLEGAL_XML_CHARS. Example: "Size <mm>" becomes "Size_ltmmgt". Any other
                        // character that a name cannot hold is then encoded, "(" as "_x0028_".
                        if (p.Val != null)
                        {
                            foreach (char c in ILLEGAL_XML_CHARS)
                            {
                                switch (c)
                                {
                                    case '!':
                                        break;
                                    case '=':
                                        break;
                                    case '>':
                                        xmlTag = xmlTag.Replace(">", "gt"); 
                                        break;
                                    case '<':
                                        xmlTag = xmlTag.Replace("<", "lt"); 
                                        break;
                                    case '\'':
                                        xmlTag = xmlTag.Replace("'", "apos"); 
                                        break;
                                    case '\"':
                                        xmlTag = xmlTag.Replace("\"", "quote"); 
                                        break;
                                    case '&':
                                        xmlTag = xmlTag.Replace("&", "amp"); 
                                        break;
                                    case ' ':
                                        xmlTag = xmlTag.Replace(" ", "_"); 
                                        break;
                                }
                            }

                            // The value is written as its ToString text.
                            writer.WriteElementString(XmlConvert.EncodeLocalName(xmlTag), p.Val.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same tag naming as WriteProperties, so that placeholder rows get matching
        /// property element names with empty values.
        /// </summary>
        private void WriteEmptyProperties(PropInst[] properties)
        {
            if (PropDefs != null)
            {
                int i = 1;
                foreach (PropInst p in properties)
                {
                    PropDef def = new PropDef();
                    PropDefs.TryGetValue(p.PropDefId, out def);
                    if (p.ValTyp != DataType.Image)
                    {
                        string xmlTag = def.DispName.ToString();

                        foreach (string tag in XMLTAGS)
                        {
                            if (String.Compare(xmlTag, tag, true) == 0)
                            {
                                xmlTag += i.ToString();
                                i++;
                            }
                        }

                        // The element is written only when the property has a value, even though
                        // the value itself is left out, so the elements present depend on which
                        // properties are set.
                        if (p.Val != null)
                        {
                            foreach (char c in ILLEGAL_XML_CHARS)
                            {
                                switch (c)
                                {
                                    case '!':
                                        break;
                                    case '=':
                                        break;
                                    case '>':
                                        xmlTag = xmlTag.Replace(">", "gt");
                                        break;
                                    case '<':
                                        xmlTag = xmlTag.Replace("<", "lt");
                                        break;
                                    case '\'':
                                        xmlTag = xmlTag.Replace("'", "apos");
                                        break;
                                    case '\"':
                                        xmlTag = xmlTag.Replace("\"", "quote");
                                        break;
                                    case '&':
                                        xmlTag = xmlTag.Replace("&", "amp");
                                        break;
                                    case ' ':
                                        xmlTag = xmlTag.Replace(" ", "_");
                                        break;
                                }
                            }
                            // The encoding is the same as in WriteProperties, so the names match
                            // the columns of match rows.
                            writer.WriteElementString(XmlConvert.EncodeLocalName(xmlTag), String.Empty);
                        }
                    }
                }
            }

        }
    }
}
