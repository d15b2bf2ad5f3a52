/*
 * Puts file system, path, process, clock, event log and command-line parsing operations behind one
 * interface, and declares a separate interface that returns a string for a URL and a request body.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Collections.Generic;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IHostingSystem
    {
        bool DirectoryExists(string folder);
        bool FileExist(string filePath);
        DirectoryInfo GetDirectoryInformation(string folder);
        DirectoryInfo GetParentDirectoryInformation(string folder);
        IEnumerable<FileInfo> GetFiles(DirectoryInfo di);
        string[] GetFiles(string path);
        string[] GetFiles(string path, string searchPattern);
        /// <summary>
        /// Takes System.IO.SearchOption, so TopDirectoryOnly or AllDirectories decides whether
        /// subfolders are searched.
        /// </summary>
        string[] GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption);
        string GetDirectoryName(string pathname);
        string[] GetDirectories(string path);
        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);
        void CreateDirectory(string directoryName);
        void DeleteDirectory(string path, bool recursive);
        /// <summary>
        /// Because the current time comes through the interface, an implementation can supply any
        /// clock.
        /// </summary>
        DateTime GetDateTimeNow();
        void WriteToEventViewer(string eventViewerLogName, string source, Exception exception, string informationText);
        string GetFileName(string fileName);
        /// <summary>
        /// Because of params, callers can pass any number of path segments or a ready array.
        /// </summary>
        string PathCombine(params string[] paths);
        string GetTempPath();
        void StartProcessHidden(string cmd, string args, string workingDir);
        string ReadAllText(string filePath);
        string GetFilePath(string filePath);
        /// <summary>
        /// Returns a StringDictionary, which stores its keys lowercased, so lookups ignore case.
        /// </summary>
        StringDictionary GetCommandArguments(string[] args);        
        string RemoveProcessByFilePath(string destFile);       
    }

    /// <summary>
    /// Separate contract that returns a string for a URL and a request body.
    /// </summary>
    public interface IHybridDownloader
    {
        string GetUrlRequestContent(string url, string requestBody);
    }
}
