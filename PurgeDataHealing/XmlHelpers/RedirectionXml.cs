/*
 * Defines the XML shape of a document's redirection data for XmlSerializer: a Redirections root
 * with last-save ids, old and new locations, and two indexed lists, database and document.
 * FindRedirectionByIndex chooses a list by the flag and returns the first entry with a matching
 * Index. It returns null when the list is missing or no entry matches. CustomXmlSerialization
 * writes any object as an XML string.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PurgeDataHealing.XmlHelpers
{
    /// <summary>
    /// The redirection data that a document stores, as SaveRedirectionInfo reads and writes it.
    /// </summary>
    [XmlRoot("Redirections")]
    public class RedirectionsOuterTag
    {
        public LastSave LastSave { get; set; }
        public Location OldLoc { get; set; }
        public Location NewLoc { get; set; }
        public Redirections DatabaseRedirections { get; set; }
        public Redirections DocumentRedirections { get; set; }

        public Redirection FindRedirectionByIndex(int index, bool isDatabaseRedirection)
        {
            Redirections redirections = isDatabaseRedirection ? DatabaseRedirections : DocumentRedirections;
            if (redirections == null || redirections.Redirection == null)
                return null;
            return redirections.Redirection.Find(r => r.Index == index);
        }
    }

    public class LastSave
    {
        public string RevisionID { get; set; }
        public string RedirectionRevID { get; set; }
    }

    public class Location
    {
        public string FullPath { get; set; }
        public string RelativePath { get; set; }
        public string LibraryName { get; set; }
    }

    public class Redirections
    {
        /// <summary>
        /// Each Redirection is written as a direct child element, with no extra wrapping list
        /// element.
        /// </summary>
        [XmlElement]
        public List<Redirection> Redirection { get; set; }
    }

    public class Redirection
    {
        public int Index { get; set; }
        public Location OldLoc { get; set; }
        public Location NewLoc { get; set; }
    }

    public static class CustomXmlSerialization
    {
        public static string SerializeToString(object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                // A null value throws here because its runtime type is read first.
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
