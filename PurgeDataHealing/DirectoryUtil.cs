/*
 * Decides whether a directory can be written by reading its access control list: write counts as
 * granted only when at least one rule covering all Write rights allows it and none denies it.
 * Where ACLs are unavailable, it tries to create and delete a temporary file in the directory
 * instead. Any other error yields false.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PurgeDataHealing
{
    public class DirectoryUtil
    {
        public static bool HasWritePermissionOnDir(string path)
        {
            try
            {
                var writeAllow = false;
                var writeDeny = false;
                DirectorySecurity accessControlList;

                accessControlList = Directory.GetAccessControl(path);

                if (accessControlList == null)
                    return false;

                AuthorizationRuleCollection accessRules;
                // Both explicit and inherited rules are read, and each rule is counted whichever
                // account it names.
                accessRules = accessControlList.GetAccessRules(true, true, typeof(SecurityIdentifier));

                if (accessRules == null)
                    return false;

                foreach (FileSystemAccessRule rule in accessRules)
                {
                    // A rule must contain every Write bit; a rule granting only part of Write,
                    // such as appending data, is skipped.
                    if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write)
                        continue;

                    if (rule.AccessControlType == AccessControlType.Allow)
                        writeAllow = true;
                    else if (rule.AccessControlType == AccessControlType.Deny)
                        writeDeny = true;
                }

                // Deny wins: one allow rule and one deny rule for Write together give false.
                return writeAllow && !writeDeny;
            }
            catch (PlatformNotSupportedException)
            {
                // Where the platform has no ACLs, a folder that takes a new file is writable; a
                // missing folder stays false.
                string probe = Path.Combine(path, Path.GetRandomFileName());
                try { File.Create(probe).Close(); File.Delete(probe); return true; }
                catch (Exception) { return false; }
            }
            catch (Exception ex)
            {
                return false;
            }
        }//Method HasWritePermissionOnDir     
    }//Class
}
