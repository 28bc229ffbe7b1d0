namespace PurgeDataHealing.Tests
{
    /// <summary>
    /// Vault files for the stand-in store (format: stubs/WebServices/VaultStore.cs).
    /// </summary>
    public static class TestData
    {
        public const string Header =
            "user|administrator||Administrator\nuser|viewer|viewer|Consumer\nproduct|Vault|20.0.100\n" +
            "propdef|1|Author|Author\npropdef|2|File Name (Historical)|ClientFileName(Ver)\nfolder|$/Designs\n" +
            "file|1|1|$/Designs|Designs.ipj|1|Designs.ipj|2024-01-01 09:00:00|1|1|false\n> CADPROJECT\n";

        /// <summary>
        /// An assembly (newest version kept) missing Part2.ipt, which Gear.ipt was in its first
        /// version, and Bolt.ipt, which nothing matches; Part1.ipt is found by its reference id.
        /// </summary>
        public const string Sample = Header +
            "folder|$/Designs/Parts\nfolder|$/Designs/Old\n" +
            "file|10|10|$/Designs|Assembly1.iam|1|Assembly1.iam|2024-01-10 10:00:00|11|2|false\n> CADDOC\n" +
            "file|11|10|$/Designs|Assembly1.iam|2|Assembly1.iam|2024-02-01 10:00:00|11|2|false\n> CADDOC\n" +
            "> ref|/W/Part1.ipt|1|||native\n> ref|/W/Part2.ipt|2|||native\n> ref|/W/Bolt.ipt|3|||native\nprop|11|1|Alice\n" +
            "file|20|20|$/Designs/Parts|Part1.ipt|1|Part1.ipt|2024-01-08 10:00:00|20|1|false\n> CADDOC\n" +
            "file|30|30|$/Designs/Old|Gear.ipt|1|Part2.ipt|2024-01-05 10:00:00|31|2|true\n> CADDOC\nprop|30|1|Bob\n" +
            "file|31|30|$/Designs/Old|Gear.ipt|2|Gear.ipt|2024-03-01 10:00:00|31|2|false\n> CADDOC\n" +
            "assoc|11|20|1\n";

        /// <summary>
        /// A file line of a single kept version; content lines follow with "> ".
        /// </summary>
        public static string File(int id, string folder, string name, string date = "2024-02-01 10:00:00")
        {
            return string.Format("file|{0}|{0}|{1}|{2}|1|{2}|{3}|{0}|1|false\n", id, folder, name, date);
        }

        /// <summary>
        /// An assembly whose one reference is missing from the vault.
        /// </summary>
        public static string Assembly(int id, string folder, string name, string missing)
        {
            return File(id, folder, name) + "> CADDOC\n> ref|/W/" + missing + "|1|||native\n";
        }
    }
}
