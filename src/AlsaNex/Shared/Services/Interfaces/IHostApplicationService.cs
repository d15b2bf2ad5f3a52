/*
 * Contract for moving package folders into an application folder and for moving directories.
 */
using System;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IHostApplicationService
    {
        /// <summary>
        /// The implementation must assign packageName before returning normally, and isSetup is
        /// false when omitted.
        /// </summary>
        bool MovePackagesFromTempToApplicationFolder(string tmpDir, string installationFolder, Action progressCallback, out string packageName, bool isSetup = false);
        void MoveDirectory(string src, string dest);
    }
}
