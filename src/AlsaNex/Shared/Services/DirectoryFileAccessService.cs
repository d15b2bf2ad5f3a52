/*
 * Adds allow rules for the Everyone group (the world SID) to files and directory trees.
 * GrantDirAccess checks a path through the hosting abstraction and passes its DirectoryInfo to
 * GrantDirInfoAccess. GrantDirInfoAccess adds an inheritable rule to that directory, then calls
 * itself for each subdirectory and GrantFileInfoAccess for each file. Errors are logged, not
 * thrown, at each level.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace AlsaNex.Shared.Services
{
    public class DirectoryFileAccessService : IDirectoryFileAccessService
    {
        private readonly IHostingSystem _hostingSystem;
        private readonly ILog _log;


        public DirectoryFileAccessService(IHostingSystem hostingSystem, ILog log)
        {
            _hostingSystem = hostingSystem;
            _log = log;
        }
      

        /// <summary>
        /// Returns silently for null, logs and returns for a missing file, and otherwise merges one
        /// allow rule into the file's existing access list.
        /// </summary>
        public void GrantFileInfoAccess(FileInfo dInfo, FileSystemRights fsr)
        {
            if (dInfo == null)
                return;
            if (!dInfo.Exists)
            {
                _log.Write("Warning " + dInfo.Name + " does not exist");
                return;
            }
            try
            {
                FileSecurity dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), fsr, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception e)
            {
                _log.Write("Error to GrantDirInfoAccess => " + dInfo.Name + " === " + e.Message);
            }
        }
        /// <summary>
        /// Grants the given rights to everyone on a directory and its children recursively
        /// </summary>
        /// <param name="dInfo"></param>
        /// <param name="fsr"></param>
        public void GrantDirInfoAccess(DirectoryInfo dInfo, FileSystemRights fsr)
        {
            if (dInfo == null)
                return;
            if (!dInfo.Exists)
            {
                _log.Write("Warning " + dInfo.Name + " does not exist");
                return;
            }
            try
            {
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // ObjectInherit and ContainerInherit with NoPropagateInherit make the rule apply
                // to this directory and be inherited only by its immediate children. Deeper levels
                // get their own explicit rule from the recursion below.
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), fsr, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
                // Each child call has its own try, so one failing subdirectory or file does not
                // stop its siblings. A failure in GetDirectories or GetFiles here ends this
                // directory's pass and is logged by this catch.
                dInfo.GetDirectories().ToList().ForEach(d => GrantDirInfoAccess(d, fsr));
                dInfo.GetFiles().ToList().ForEach(f => GrantFileInfoAccess(f, fsr));
            }
            catch (Exception e)
            {
                _log.Write("Error to GrantDirInfoAccess => " + dInfo.Name + " === " + e.Message);
            }
        }

        /// <summary>
        /// Null or empty paths are ignored, and a missing directory is only logged.
        /// </summary>
        public void GrantDirAccess(string fullPath, FileSystemRights fsr)
        {
            if (string.IsNullOrEmpty(fullPath))
                return;
            if (!_hostingSystem.DirectoryExists(fullPath))
            {
                _log.Write("Warning " + fullPath + " does not exist");
                return;
            }
            try
            {
                DirectoryInfo dInfo = _hostingSystem.GetDirectoryInformation(fullPath);
                GrantDirInfoAccess(dInfo, fsr);
            }
            catch (Exception e)
            {
                _log.Write("GrantDirAccess of " + fullPath + " ===> " + e.Message);
            }
        }
    }
}
