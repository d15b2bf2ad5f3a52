/*
 * Installs downloaded packages by moving each package directory found under a temporary Packages
 * folder into the installation folder. For each package it first runs the pre-installer commands
 * listed in the package's optional setup.json. It then clears old copies of the package's
 * subfolders at the destination and moves or deletes those subfolders. Last, it moves or deletes
 * the loose top-level files, and a certificate-update script among them is run through PowerShell
 * instead of being installed. A directory move is a recursive copy followed by a polled delete,
 * and all file system and process work goes through the injected services.
 */
using AlsaNex.Setup.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;

namespace AlsaNex.Shared.Services
{
    public class HostApplicationService : IHostApplicationService
    {
        private readonly IHostingSystem _hostingSystem;
        private readonly ILog _log;
        private readonly IDirectoryFileAccessService _directoryFileAccessService;
        private readonly IFileOperation _fileOperation;
        private readonly ISerializer _serializer;
        private readonly IHostCmdExecuter _hostCmdExecuter;



        public HostApplicationService(ILog log, IHostingSystem hostingSystem, IDirectoryFileAccessService directoryFileAccess, IFileOperation fileOperation,ISerializer serializer, IHostCmdExecuter hostCmdExecuter)
        {
            this._hostingSystem = hostingSystem;
            this._log = log;
            this._directoryFileAccessService = directoryFileAccess;
            this._fileOperation = fileOperation;
            this._serializer = serializer;
            this._hostCmdExecuter = hostCmdExecuter;
        }

        /// <summary>
        /// Delete Directory
        /// </summary>
        private void DeleteDirectory(string dir)
        {
            // The polling below waits until the directory is really gone, so callers can then
            // recreate or copy into the same path.
            if (_hostingSystem.DirectoryExists(dir))
            {
                _hostingSystem.DeleteDirectory(dir, true);
            }
            // Polls up to 128 times at 256 ms, about 33 seconds in all. At least one 256 ms sleep
            // happens even when the directory never existed, and if it still exists after the last
            // poll the method returns without error.
            for (var i = 0; i < 128; i++)
            {
                Thread.Sleep(256);
                if (_hostingSystem.DirectoryExists(dir)==false)
                {
                    break;
                }
            }
        }
     
        /// <summary>
        /// Copies the whole tree and then deletes the source, so source and destination need not
        /// share a volume; if the copy throws, the source is left untouched.
        /// </summary>
        public void MoveDirectory(string src, string dest)
        {
            CopyDirectory(src, dest);
            DeleteDirectory(src);
        }

        private void CopyDirectory(string src, string dest)
        {
            // Created first so that an empty source tree still yields a destination folder.
            _hostingSystem.CreateDirectory(dest);

            // Destination paths come from textual replacement of src by dest: with src C:\tmp\A
            // and dest D:\App\A, C:\tmp\A\bin\x.dll becomes D:\App\A\bin\x.dll.
            foreach (string dirPath in _hostingSystem.GetDirectories(src, "*", SearchOption.AllDirectories))
                _hostingSystem.CreateDirectory(dirPath.Replace(src, dest));

            // Copied with overwrite enabled, so files already at the destination are replaced.
            foreach (string newPath in _hostingSystem.GetFiles(src, "*.*", SearchOption.AllDirectories))
                _fileOperation.FileCopy(newPath, newPath.Replace(src, dest), true);
        }

        /// <summary>
        /// Returns true once at least one top-level package file has been handled. MoveFile always
        /// returns true and nothing resets success, so false means no package had such files. If a
        /// folder or file move throws, packageName is set to the failing package directory before
        /// the exception is rethrown; otherwise it stays empty.
        /// </summary>
        public bool MovePackagesFromTempToApplicationFolder(string tmpDir, string installationFolder, Action progressCallback,out string packageName, bool isSetup = false)
        {
            bool success = false;
            packageName = string.Empty;

            // Each direct subdirectory of tmpDir\Packages is one package, processed in the order
            // the file system returns them.
            foreach (string packagesDir in _hostingSystem.GetDirectories(_hostingSystem.PathCombine(tmpDir, "Packages")))
            {
                // Packages move by default; only a pre-installer entry can switch the package to
                // delete-instead-of-move.
                bool isMoveFolder = true;
                var setupFilePath = _hostingSystem.PathCombine(packagesDir, "setup.json");
                // setup.json is optional; without it no commands run and the package is moved.
                if (File.Exists(setupFilePath))
                {
                    string packageConfig = _fileOperation.ReadFile(setupFilePath);
                    var setupConfiguration = _serializer.Deserialize<PackageSetupConfiguration>(packageConfig);

                    // Preinstaller and ActionCommand.Params are enumerated with Any, so the
                    // deserialized file must supply them as lists, which may be empty.
                    if (setupConfiguration.Preinstaller.Any())
                    {
                        foreach (var preinstaller in setupConfiguration.Preinstaller)
                        {
                            // With several pre-installers, the last one's IsMoveFolder decides for
                            // the whole package.
                            isMoveFolder = preinstaller.IsMoveFolder;
                            if (preinstaller.ActionCommand != null)
                            {
                                string paramString = null;
                                var sb = new System.Text.StringBuilder();
                                if (preinstaller.ActionCommand.Params.Any())
                                {
                                    paramString = string.Join(" ", preinstaller.ActionCommand.Params);
                                    sb.Append(paramString);
                                }

                                if (paramString != null)
                                {
                                    sb.Append(" ");
                                }

                                // Params are joined by spaces, then a space, then the quoted
                                // install-folder switch: Params [-q, -x] with C:\App gives -q -x
                                // "/wsi:C:\App", and with no Params the arguments are just
                                // "/wsi:C:\App".
                                sb.Append(String.Format("\"/wsi:{0}\"", installationFolder));
          
                                // The command path is resolved inside the package directory, which
                                // is also its working directory. progressCallback is passed as
                                // both the before and the after callback, so it fires twice per
                                // command.
                                _hostCmdExecuter.Execute(
                                    _hostingSystem.PathCombine(packagesDir,
                                        preinstaller.ActionCommand.Name), sb.ToString(), packagesDir, progressCallback, progressCallback);
                            }
                        }
                    }
                }

                // Packages whose path contains "ELK" still run their pre-installers above but get
                // no file moves and no progress callback.
                if (!packagesDir.Contains("ELK"))
                {
                    _log.Write(String.Format("Moving files of '{0}' to Installation folder", packagesDir));
                    var packageInstallationDir = installationFolder;
                    // The Common package goes to a fixed Common folder under Program Files instead
                    // of installationFolder. That folder is created if needed and granted
                    // read-and-execute access on every run.
                    if (packagesDir.EndsWith(_hostingSystem.PathCombine("Packages", "Common")))
                    {
                        packageInstallationDir = _hostingSystem.PathCombine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                            "Fennotra Software Applications", "Common");
                        if (!_hostingSystem.DirectoryExists(packageInstallationDir))
                        {
                            _hostingSystem.CreateDirectory(packageInstallationDir);
                        }

                        _directoryFileAccessService.GrantDirAccess(packageInstallationDir, FileSystemRights.ReadAndExecute);
                    }

                        //src folders
                    string[] srcFolders = Directory.GetDirectories(packagesDir);

                    //Early Delete of "Source" Folders in InstallPath
                    foreach (var srcFolder in srcFolders)
                    {
                        // All old destination subfolders are removed before any move, so the copy
                        // does not merge new files into a stale tree. A failed delete is only
                        // logged, and the later copy then overwrites file by file.
                        var installedFolder = _hostingSystem.PathCombine(packageInstallationDir, _hostingSystem.GetFileName(srcFolder));
                        try
                        {
                            DeleteDirectory(installedFolder);
                        }
                        catch(Exception ex)
                        {
                            _log.Write("Error to delete directory"+ installedFolder + ": " + ex.Message);
                        }
                    }

                    GC.Collect();

                    //move  'Source' folders to InstallPath
                    foreach (var srcFolder in srcFolders)
                    {
                        try
                        {
                            var destFolder = _hostingSystem.PathCombine(packageInstallationDir, _hostingSystem.GetFileName(srcFolder));
                            // When the package opted out of moving, its subfolders are deleted
                            // from the temp area instead of being installed.
                            if (isMoveFolder)
                            {
                                MoveDirectory(srcFolder, destFolder);
                            }
                            else
                            {
                                DeleteDirectory(srcFolder);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Unlike the delete pass above, a failed subfolder move aborts the
                            // whole run after logging.
                            _log.Write(String.Format("*** Error moving folder '{0}' from '{1}' to Installation folder", srcFolder, packagesDir));
                            if (ex.Message != null) _log.Write(ex.Message);
                            if (ex.InnerException != null && ex.InnerException.Message != null) _log.Write(ex.InnerException.Message);
                            packageName = packagesDir;
                            throw;
                        }
                    }

                    //move files to InstallPath
                    foreach (string sourcefile in _hostingSystem.GetFiles(packagesDir))
                    {
                        try
                        {
                            // The SSL update script triggers UpdateCertificate instead of being
                            // installed, and a failed update is only logged as a warning. The
                            // other SSL update files are skipped here because UpdateCertificate
                            // reads them from the package directory.
                            if (sourcefile.EndsWith(VariableName.SslUpdateFiles[(int)VariableName.SslUpdateFileIndex.script])) // post-update ssl fennotra service file
                            {
                                if (!UpdateCertificate(tmpDir, packagesDir))
                                {
                                    _log.Write( "Warning: There were errors during SSL certificate update");
                                }
                                continue;
                            }
                            else if (VariableName.SslUpdateFiles.Any(t => sourcefile.EndsWith(t)))
                            {
                                continue;
                            }
                         
                            var filename = _hostingSystem.GetFileName(sourcefile);
                            var destination = _hostingSystem.PathCombine(packageInstallationDir, filename);
                            // In setup mode every file is moved or deleted. In update mode, files
                            // named in PostUpdateFiles stay in the temp package and just count as
                            // success.
                            success = isSetup ? this.MoveFile(sourcefile, destination, isMoveFolder) :
                                VariableName.PostUpdateFiles.Any(t => t == filename) ? true : this.MoveFile(sourcefile, destination, isMoveFolder);

                        }
                        catch (Exception ex)
                        {
                            packageName = packagesDir;
                            _log.Write("*** Error moving file '" + sourcefile + "' from '" + packagesDir + "' to " + packageInstallationDir);
                            if (ex.Message != null) _log.Write(ex.Message);
                            if (ex.InnerException != null && ex.InnerException.Message != null) _log.Write(ex.InnerException.Message);
                            throw;
                        }
                        // Logged after each file, not once per package.
                        _log.Write("Moving files of '" + packagesDir + "' to Installation folder - done.");
                    }

                    // Fires once for each package handled in this block.
                    progressCallback();
                }

            }
            return success;
        }

        /// <summary>
        /// Needs the key file and a top-level file ending in the pfx suffix in the package
        /// directory; if either is missing it logs and returns false without running the script.
        /// Otherwise it runs the script text through PowerShell and returns its result. The
        /// parameters are the service name, the certificate path, the key file's text as the
        /// password, and the package directory.
        /// </summary>
        private bool UpdateCertificate(string tmpDir, string package)
        {
            var packageDir = _hostingSystem.PathCombine(tmpDir, "Packages", package);
            var pfxFile = Directory.EnumerateFiles(packageDir, "*.*", SearchOption.TopDirectoryOnly).FirstOrDefault(s => s.EndsWith(VariableName.SslUpdateFiles[(int)VariableName.SslUpdateFileIndex.pfx]));
            if (!_hostingSystem.FileExist(_hostingSystem.PathCombine(packageDir, VariableName.SslUpdateFiles[(int)VariableName.SslUpdateFileIndex.key])))
            {
                _log.Write("ERROR Updating certificate, key file not found");
                return false;
            }

            if (pfxFile == null || !_hostingSystem.FileExist(_hostingSystem.PathCombine(packageDir, pfxFile)))
            {
                _log.Write("ERROR Updating certificate, pfx file not found");
                return false;
            }

            var certKey = _hostingSystem.ReadAllText(_hostingSystem.PathCombine(packageDir, VariableName.SslUpdateFiles[(int)VariableName.SslUpdateFileIndex.key]));
            var powershell = _hostingSystem.ReadAllText(_hostingSystem.PathCombine(packageDir, VariableName.SslUpdateFiles[(int)VariableName.SslUpdateFileIndex.script]));

            var parameters = new Dictionary<string, string> { { "serviceName", "Fennotra Communication Services" }, { "certificateFile", _hostingSystem.PathCombine(packageDir, pfxFile) }, { "password", certKey }, { "packageDir", packageDir } };
            return _hostCmdExecuter.ExecutePowerShell(powershell, parameters);
        }

        /// <summary>
        /// Always returns true, and failures surface as exceptions from the file operation. With
        /// isMoveFolder false the source file is deleted rather than installed.
        /// </summary>
        private bool MoveFile(string sourcefile,string destFile, bool isMoveFolder)
        {
            if (isMoveFolder)
            {
                _fileOperation.FileMove(sourcefile, destFile);
            }
            else
            {
                _fileOperation.FileDelete(sourcefile);
            }

            return true;
        }
    }
}
