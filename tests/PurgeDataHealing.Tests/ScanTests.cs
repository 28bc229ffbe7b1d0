/*
 * Runs vault scans against vault text from TestData and checks what they produce. The end-to-end
 * test builds a Driver, starts it and runs the worker. It then calls the completion steps in order
 * and reads the review sheet rows, the log and the configuration file. The other tests call single
 * pieces directly: the reference handler that finds and matches missing references, the project
 * library check, the output writer, version filtering and handler choice by extension. Several
 * tests register vault text under a server name with Driver.UseStore in a fresh temp directory,
 * then build a WebServiceManager for administrator with an empty password.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using ExtensionHandlerInventor;
using PurgeDataHealing.DataModels;
using Xunit;
using File = Autodesk.Connectivity.WebServices.File;

namespace PurgeDataHealing.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// Reads the named child elements of a row in the order given. The explicit string cast
        /// turns an absent element into null, so a missing column compares as null and not as an
        /// empty string.
        /// </summary>
        private static string[] Cells(XElement row, params string[] names)
        {
            return names.Select(n => (string)row.Element(n)).ToArray();
        }

        [Fact]
        public void ScanWritesTheReviewSheetTheLogAndTheScannedFolders()
        {
            using (Driver d = new Driver(TestData.Sample))
            {
                d.Start();
                // A null result is what a finished scan leaves; the failed sign-in test instead
                // hands a non-null result to the completion handler.
                Assert.Null(d.Work(true).Result);
                // What the worker's completion does before its success box.
                d.Call("GenerateOutputFile");
                // The scanned folders are appended to the configuration file named here, which the
                // loop further down reads back.
                d.Call("UpdateConfigurationFile", d.ConfigFile);
                d.Call("ScanCompleted");

                XElement[] rows = d.Rows();
                // The first row is skipped in both checks below. Part1.ipt has no row because the
                // assoc line links version 11 to file 20 with reference id 1, so only Part2.ipt
                // and Bolt.ipt remain.
                Assert.Equal(3, rows.Length);
                // Gear.ipt version 1 was named Part2.ipt and was checked in on 2024-01-05, before
                // the parent's 2024-02-01. It is the only candidate, so it is accepted. Its author
                // Bob comes from the prop line on file 30, and the parent version is 2 because
                // only the newest assembly version is kept.
                Assert.Equal(new[] { "$/Designs/Assembly1.iam", "2", "Part2.ipt", "$/Designs/Old/Gear.ipt", "1", "TRUE", "Bob" },
                    Cells(rows[1], "Parent_Missing_Ref", "Parent_Version", "Ref_In_File", "Matching_Ref_In_Vault", "Ref_Version", "Accept", "Author"));
                // Bolt.ipt matches nothing, so it gets the ??? placeholders and empty Accept and
                // Author cells.
                Assert.Equal(new[] { "Bolt.ipt", "???", "???", "", "" },
                    Cells(rows[2], "Ref_In_File", "Matching_Ref_In_Vault", "Ref_Version", "Accept", "Author"));

                string log = d.Log();
                Assert.Contains("Processed $/Designs/Assembly1.iam", log);
                Assert.Contains("$/Designs/Designs.ipj does not need processing", log);
                string config = System.IO.File.ReadAllText(d.ConfigFile);
                // Each folder the scan walked is written as server, vault and folder joined by
                // bars.
                foreach (string folder in new[] { "$", "$/Designs", "$/Designs/Parts", "$/Designs/Old" })
                    Assert.Contains("localhost|vault|" + folder + "|", config);
                // The local working directory is gone once the completion steps have run.
                Assert.False(Directory.Exists(d.Get<string>("m_localDir")));
            }
        }

        [Fact]
        public void EachVersionIsReadWithoutTheTailOfALongerVersionBeforeIt()
        {
            // Version 1 of A.iam holds one reference line; version 2 holds only the shorter header
            // line.
            string vault = TestData.Header +
                "file|10|10|$/Designs|A.iam|1|A.iam|2024-01-10 10:00:00|10|2|false\n> CADDOC\n> ref|/W/Gone.ipt|1|||native\n" +
                "file|11|10|$/Designs|A.iam|2|A.iam|2024-02-01 10:00:00|11|2|false\n> CADDOC\n";
            using (Driver d = new Driver(vault))
            {
                d.Start();
                d.Work(true);
                // If version 2 were read with version 1's trailing ref line still attached, a
                // second record with VerNum 2 would appear and Single would fail.
                Assert.Equal(1, Assert.Single(d.Get<List<ReferenceRecord>>("m_ReferenceRecords")).ParentFileVersion.VerNum);

                // The project file too: a longer local copy leaves no stale library behind.
                string root = Driver.TempDir();
                string project = Path.Combine(root, "Designs", "Designs.ipj");
                Directory.CreateDirectory(Path.GetDirectoryName(project));
                // The local copy has a library line and is longer than the vault's one-line
                // project, so any unoverwritten tail would leave "Stale" in the file.
                System.IO.File.WriteAllText(project, "CADPROJECT\nlibrary|Stale|/old|$/Stale\n");
                WebServiceManager manager = new WebServiceManager(new UserPasswordCredentials("localhost", "vault", "administrator", "", true));
                string previous;
                FileUtil.DownloadAndFixupInventorProjectFile(manager.DocumentService, root, "$/Designs/Designs.ipj", out previous);
                Assert.DoesNotContain("Stale", System.IO.File.ReadAllText(project));
            }
        }

        /// <summary>
        /// Sets the vault root, project file and file path before asking for the working folder. It
        /// writes the document into that folder, then preprocesses a parent checked in on
        /// 2024-01-10, the date that MatchReferences compares candidates against.
        /// </summary>
        private static CheckReferenceExtHandler OpenHandler(string root, string document)
        {
            CheckReferenceExtHandler handler = new CheckReferenceExtHandler();
            handler.SetPhysicalVaultRoot(root);
            handler.SetProjectFile("$/Designs/Designs.ipj");
            handler.SetFilePath("$/Designs", "Assembly1.iam");
            string folder;
            Assert.True(handler.GetWorkingFolder(out folder));
            System.IO.File.WriteAllText(Path.Combine(folder, "Assembly1.iam"), document);
            handler.Preprocess(new File { Name = "Assembly1.iam", CkInDate = new DateTime(2024, 1, 10) }, null);
            return handler;
        }

        private static FileAssoc Assoc(string name, string refId)
        {
            // The child file's name and version name are the same, so only the reference id and
            // the name decide a match.
            return new FileAssoc { CldFile = new File { Name = name, VerName = name }, RefId = refId };
        }

        [Fact]
        public void MissingReferencesAreThoseNeitherIdNorUniqueNameFinds()
        {
            string root = Driver.TempDir();
            // P1 and the foreign P5 are found by reference id whatever the vault calls them, P2 and
            // P6 by their unique names in any case; P3 is not in the vault, and P4 is two
            // references to one name.
            FileAssocArray vault = new FileAssocArray
            {
                FileAssocs = new[] { Assoc("Renamed.ipt", "1"), Assoc("P2.ipt", ""), Assoc("P4.ipt", null), Assoc("Other.ipt", "Foreign:7"), Assoc("p6.IPT", "") },
            };
            CheckReferenceExtHandler handler = OpenHandler(root, "CADDOC\nref|/W/P1.ipt|1|||native\nref|/W/P2.ipt|2|||native\n" +
                "ref|/W/P3.ipt|3|||native\nref|/W/A/P4.ipt|4|||native\nref|/W/B/P4.ipt|5|||native\nref|/W/P5.ipt|7|||foreign\nref|/W/P6.ipt|6|||native\n");
            IList missing = handler.FindMissingReferences(vault, null);
            // Both P4 references are missing although P4.ipt is in the vault, because neither is
            // unique by name; ordering makes the check independent of list order.
            Assert.Equal(new[] { "/W/A/P4.ipt", "/W/B/P4.ipt", "/W/P3.ipt" },
                missing.Cast<ReferenceFileCacheEntry>().Select(e => e.FullFileName).OrderBy(n => n));

            // With a substitute line, nothing is reported missing, not even P3, which the vault
            // lacks.
            handler = OpenHandler(root, "CADDOC\nsubstitute\nref|/W/P3.ipt|3|||native\n");
            Assert.Empty(handler.FindMissingReferences(vault, null));
        }

        [Fact]
        public void MatchIsTheLatestVersionCheckedInBeforeTheParent()
        {
            string dir = Driver.TempDir();
            // Gear versions 1 to 3 carry the historical name Part2.ipt, dated 01-05, 01-09 and
            // 01-20; version 4 is Gear.ipt. Against the parent's 2024-01-10, version 2 is the
            // latest one before it. $/Other/Part2.ipt (01-07) and Upper.ipt (PART2.IPT, 01-06)
            // also match, the second despite its case, while Late.ipt (01-11) is too late.
            Driver.UseStore(dir, "localhost", TestData.Header + "folder|$/Designs/Old\nfolder|$/Other\n" +
                "file|30|30|$/Designs/Old|Gear.ipt|1|Part2.ipt|2024-01-05 10:00:00|33|4|false\n" +
                "file|31|30|$/Designs/Old|Gear.ipt|2|Part2.ipt|2024-01-09 10:00:00|33|4|false\n" +
                "file|32|30|$/Designs/Old|Gear.ipt|3|Part2.ipt|2024-01-20 10:00:00|33|4|false\n" +
                "file|33|30|$/Designs/Old|Gear.ipt|4|Gear.ipt|2024-01-08 10:00:00|33|4|false\n" +
                "file|50|50|$/Other|Part2.ipt|1|Part2.ipt|2024-01-07 10:00:00|50|1|false\n" +
                "file|60|60|$/Other|Late.ipt|1|Part2.ipt|2024-01-11 10:00:00|60|1|false\n" +
                "file|70|70|$/Other|Upper.ipt|1|PART2.IPT|2024-01-06 10:00:00|70|1|false\n");
            WebServiceManager manager = new WebServiceManager(new UserPasswordCredentials("localhost", "vault", "administrator", "", true));
            // The shared context gets its property and document services before any matching runs.
            FileUtil.UpdateContext(manager.PropertyService, manager.DocumentService);
            CheckReferenceExtHandler handler = OpenHandler(dir, "CADDOC\n");
            IList missing = new ArrayList { new ReferenceFileCacheEntry("/W/Part2.ipt", true, "2", 2, null, null, "/w/part2.ipt", null) };

            List<ReferenceMatch> matches = handler.MatchReferences(missing, manager)["/W/Part2.ipt"];
            Assert.Equal(new[] { "$/Designs/Old/Gear.ipt 2", "$/Other/Part2.ipt 1", "$/Other/Upper.ipt 1" },
                matches.Select(m => m.FilePath.Path + " " + m.FilePath.File.VerNum).OrderBy(s => s));
            // Every match carries the redirection id "2" given to the missing entry.
            Assert.All(matches, m => Assert.Equal("2", m.RedirectionId));
        }

        [Fact]
        public void ALibraryHoldsOnlyThePathsInItsVaultFolder()
        {
            string project = Path.Combine(Driver.TempDir(), "Libraries.ipj");
            // Content maps to $/Libraries/Content; Local has an empty vault folder.
            System.IO.File.WriteAllText(project, "CADPROJECT\nlibrary|Content|/cc|$/Libraries/Content\nlibrary|Local|/local|\n");
            using (Apprentice apprentice = new Apprentice())
            {
                apprentice.ProjectFile = project;
                Assert.True(apprentice.IsLibrary("$/Libraries/Content/Bolt.ipt"));
                // A folder that only shares a prefix with the library folder does not count.
                Assert.False(apprentice.IsLibrary("$/Libraries/Content2/Bolt.ipt"));
                Assert.False(apprentice.IsLibrary("$/Designs/Part1.ipt"));
            }
        }

        [Fact]
        public void ReviewSheetRowsFollowTheNumberOfCandidates()
        {
            string sheet = Path.Combine(Driver.TempDir(), "sheet.xml");
            Folder folder = new Folder { FullName = "$/Designs" };
            File parent = new File { Name = "Assembly1.iam", VerNum = 2 };
            Func<string, bool, ReferenceMatch> match = (path, isDefault) => new ReferenceMatch
            {
                FilePath = new FilePath { Path = path, File = new File { VerNum = 5 } }, Default = isDefault, Source = "INVENTOR", RedirectionId = "1",
            };
            OutputWriter writer = new OutputWriter();
            writer.Open(sheet);
            // No candidates gives one ??? row, a single candidate gives a row accepted as TRUE,
            // and the two candidates written last give two rows with only the default one marked
            // Suggested. Rows follow the order of the calls.
            writer.WriteOneMissingReference("$", 0, 1, folder, parent, "/W/None.ipt", new List<ReferenceMatch>(), "localhost", "vault", null);
            writer.WriteOneMissingReference("$", 0, 2, folder, parent, "/W/One.ipt", new List<ReferenceMatch> { match("$/A/One.ipt", false) }, "localhost", "vault", null);
            // A property whose name an element cannot hold as it is still makes a column.
            writer.PropDefs = new Dictionary<long, PropDef> { { 3, new PropDef { Id = 3, DispName = "Mass (kg)" } } };
            PropInst[] mass = { new PropInst { PropDefId = 3, Val = "3.5" } };
            ReferenceMatch heavy = match("$/A/Heavy.ipt", false);
            heavy.properties = mass;
            // Heavy's candidate has Mass 3.5; Light, with no candidate, leaves the column empty.
            writer.WriteOneMissingReference("$", 0, 4, folder, parent, "/W/Heavy.ipt", new List<ReferenceMatch> { heavy }, "localhost", "vault", mass);
            writer.WriteOneMissingReference("$", 0, 5, folder, parent, "/W/Light.ipt", new List<ReferenceMatch>(), "localhost", "vault", mass);
            writer.PropDefs = null;
            writer.WriteOneMissingReference("$", 0, 3, folder, parent, "/W/Two.ipt",
                new List<ReferenceMatch> { match("$/A/Two.ipt", false), match("$/B/Two.ipt", true) }, "localhost", "vault", null);
            writer.Close();

            // The first Ref element is skipped, as it is in the end-to-end test.
            XElement[] rows = XDocument.Load(sheet).Root.Elements("Ref").Skip(1).ToArray();
            Assert.Equal(new[] { "None.ipt ??? ", "One.ipt $/A/One.ipt TRUE", "Heavy.ipt $/A/Heavy.ipt TRUE", "Light.ipt ??? ", "Two.ipt $/A/Two.ipt ", "Two.ipt $/B/Two.ipt Suggested" },
                rows.Select(r => string.Join(" ", Cells(r, "Ref_In_File", "Matching_Ref_In_Vault", "Accept"))));
            // The space in the display name becomes an underscore, and XmlConvert encodes the
            // parentheses into a legal element name.
            Assert.Equal(new[] { "3.5", "" }, rows.Skip(2).Take(2).Select(r => (string)r.Element(XmlConvert.EncodeLocalName("Mass_(kg)"))));
        }

        [Fact]
        public void KeptVersionsAreRevisionEndsTheNewestConsumedOrEffectiveOnes()
        {
            string dir = Driver.TempDir();
            string versions = TestData.Header +
                "file|10|10|$/Designs|P.ipt|1|P.ipt|2024-01-01|10|6|false\n" +
                "file|11|10|$/Designs|P.ipt|2|P.ipt|2024-01-02|12|6|false\n" +
                "file|12|10|$/Designs|P.ipt|3|P.ipt|2024-01-03|12|6|false\n" +
                "file|13|10|$/Designs|P.ipt|4|P.ipt|2024-01-04|15|6|true\n" +
                "file|14|10|$/Designs|P.ipt|5|P.ipt|2024-01-05|15|6|false\nitem|14|2024-03-01\n" +
                "file|15|10|$/Designs|P.ipt|6|P.ipt|2024-01-06|15|6|false\n";
            Driver.UseStore(dir, "localhost", versions);
            // The same versions with an extra product line are registered as vault "items". Only
            // there does the item line on version 5 keep that version: 1,3,4,5,6 against 1,3,4,6.
            Driver.UseStore(dir, "localhost", versions + "product|Autodesk.Productstream|20.0.100\n", "items");
            // Signs in to the named vault, takes the first file of master 10 and returns the
            // version numbers that the filter keeps, or every version when all is true.
            Func<string, bool, int[]> kept = (vault, all) =>
            {
                WebServiceManager m = new WebServiceManager(new UserPasswordCredentials("localhost", vault, "administrator", "", true));
                File file = m.DocumentService.GetFilesByMasterId(10)[0];
                return FileUtil.GetFilterdFileVersions(m.DocumentService, m.ItemService, m.InformationService, file, all).Select(f => f.VerNum).ToArray();
            };
            Assert.Equal(new[] { 1, 3, 4, 6 }, kept("vault", false));
            Assert.Equal(new[] { 1, 3, 4, 5, 6 }, kept("items", false));
            // Asking for all versions returns every one, in order.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, kept("vault", true));
        }

        [Fact]
        public void HandlersFollowTheFileExtension()
        {
            ExtHandlerMgr manager = new ExtHandlerMgr();
            // The extension match ignores case, as B.IPT shows; a project file gets the default
            // handler instead.
            foreach (string name in new[] { "A.iam", "B.IPT", "C.idw", "D.dwg" })
                Assert.IsType<CheckReferenceExtHandler>(Assert.Single(manager.GetCommandHandler("checkreferences", name, string.Empty)));
            Assert.IsType<DefaultCheckReferenceExtHandler>(Assert.Single(manager.GetCommandHandler("checkreferences", "Designs.ipj", string.Empty)));
        }
    }
}
