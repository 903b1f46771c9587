/*
 * Rewrites file access rules so each identity already on a descriptor gets the chosen rights, then
 * cuts inheritance from the parent. GetFileSecurity builds the rewritten FileSecurity;
 * SetSingleFilePermission may also add an allow rule for the current Windows user.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    public static class FilePermissionsUpdater
    {
        public static void UpdateFilesInFolder(string folderPath, FileSystemRights fileAccess = FileSystemRights.Read | FileSystemRights.Write)
        {
            if (Directory.Exists(folderPath))
            {
                // The descriptor is read once from the folder itself, and that same object is
                // written to each top-level file, so the files receive the folder's identities
                // rather than their own.
                var fileSecurity = GetFileSecurity(new FileInfo(folderPath), fileAccess);
                foreach (string file in Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly))
                {
                    RemovePermissions(file, fileSecurity);
                }
            }
            else
            {
                // A missing folder throws, whereas UpdateFile silently does nothing for a missing
                // file.
                throw new InvalidOperationException();
            }
        }

        public static void UpdateFile(string filePath, FileSystemRights fileAccess = FileSystemRights.Read | FileSystemRights.Write)
        {
            if (File.Exists(filePath))
            {
                SetSingleFilePermission(filePath, fileAccess);
            }
        }

        private static void RemovePermissions(string file, FileSecurity fileSecurity)
        {
            var fileInfo = new FileInfo(file);
            // true blocks inheritance from the parent; false drops inherited rules rather than
            // copying them as explicit ones.
            fileSecurity.SetAccessRuleProtection(true, false);
            fileInfo.SetAccessControl(fileSecurity);
        }

        private static void SetSingleFilePermission(string filePath, FileSystemRights fileAccess = FileSystemRights.Read | FileSystemRights.Write)
        {
            var fileInfo = new FileInfo(filePath);
            var fileSecurity = GetFileSecurity(fileInfo, fileAccess);
            // The current user is granted access only when DirectoryAccessor.IsNetworkShare
            // reports a non-share path.
            if (!DirectoryAccessor.IsNetworkShare(filePath))
            {
                using (var currentIdentity = WindowsIdentity.GetCurrent())
                {
                    var userIdentity = currentIdentity.User ?? throw new InvalidOperationException();
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(userIdentity, fileAccess, AccessControlType.Allow));
                }
            }
            fileSecurity.SetAccessRuleProtection(true, false);
            fileInfo.SetAccessControl(fileSecurity);
        }

        private static FileSecurity GetFileSecurity(FileInfo fileInfo, FileSystemRights? fileAccess = null)
        {
            var fileSecurity = fileInfo.GetAccessControl();
            if (fileAccess.HasValue)
            {
                // Explicit and inherited rules are listed by account name. Each is replaced by a
                // rule with the same identity and allow/deny type but rights set to fileAccess.
                // For example, Users Allow ReadAndExecute becomes Users Allow Read|Write.
                // Inheritance flags are not carried over.
                foreach (FileSystemAccessRule rule in fileSecurity.GetAccessRules(true, true,
                    typeof(NTAccount)))
                {
                    var permission = new FileSystemAccessRule(rule.IdentityReference, fileAccess.Value,
                        rule.AccessControlType);
                    fileSecurity.RemoveAccessRule(rule);
                    fileSecurity.AddAccessRule(permission);
                }
            }
            return fileSecurity;
        }
    }
}
