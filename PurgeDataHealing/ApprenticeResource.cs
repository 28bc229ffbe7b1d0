/*
 * Holds the Apprentice wrapper's four messages as constants; FileNeedsToBeMigrated and
 * RowNameNotModifiable each take one {0} argument.
 */
namespace Apprentice
{
    /// <summary>
    /// Messages of the Apprentice wrapper.
    /// </summary>
    internal static class ApprenticeResource
    {
        public const string FileNeedsToBeMigrated = "{0} must be migrated before it can be changed.";
        public const string RowNameNotModifiable = "The member name {0} cannot be changed.";
        public const string RenameNoDocToSave = "No document is open to save.";
        public const string RenameOpenTwoApprenticeDocs = "A document is already open; close it first.";
    }
}
