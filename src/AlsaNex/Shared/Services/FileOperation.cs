/*
 * Wraps System.IO.File calls for creating, reading, copying, moving, writing and deleting files.
 * One static lock, shared by every instance in the process, serialises create, append, copy, move,
 * byte writes and line writes. Reads, existence checks and delete run without it. FileMove removes
 * an existing destination first so File.Move does not fail on it, with both steps under the lock.
 */
using System.Collections.Generic;
using System.IO;
using AlsaNex.Shared.Services.Interfaces;

namespace AlsaNex.Shared.Services
{
    public class FileOperation : IFileOperation
    {
        /// <summary>
        /// Static, so separate instances still exclude each other. It only orders calls within this
        /// process.
        /// </summary>
        static readonly object _file_operation_lock = new object();

        public void CreateFile(string filePath)
        {
            lock (_file_operation_lock)
            {
                // File.Create truncates an existing file to zero length. Disposing at once
                // releases the handle so later calls can open the file.
                File.Create(filePath).Dispose();
            }
        }

        /// <summary>
        /// Append text to file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        public void AppendToFile(string path, string content)
        {
            lock (_file_operation_lock)
            {
                File.AppendAllText(path, content);
            }
        }

        /// <summary>
        /// Read file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string ReadFile(string filename)
        {
            // Not locked, so it can run while a locked write is in progress.
            System.IO.StreamReader objReader = System.IO.File.OpenText(filename);
            string strFileData = objReader.ReadToEnd();
            objReader.Close();
            return strFileData;
        }

        /// <summary>
        /// Copy file
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destFileName"></param>
        /// <param name="overwrite"></param>
        public void FileCopy(string sourceFileName, string destFileName, bool overwrite)
        {
            lock(_file_operation_lock)
            {
                File.Copy(sourceFileName, destFileName, overwrite);
            }
        }

        /// <summary>
        /// IF File Exists
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="filePath"></param>
        public void FileDelete(string filePath)
        {
            // File.Delete does nothing when the file is absent, so callers need no existence
            // check.
            File.Delete(filePath);
        }

        public void FileMove(string sourceFileName, string destFileName)
        {
            lock (_file_operation_lock)
            {
                // Delete and move happen under the same lock, so another locked call here cannot
                // slip between them.
                if (FileExists(destFileName))
                {
                    FileDelete(destFileName);
                }
                File.Move(sourceFileName, destFileName);
            }
        }

        public void WriteAllBytes(string filePath, byte[] dataBytes)
        {
            lock (_file_operation_lock)
            {
                File.WriteAllBytes(filePath, dataBytes);
            }
        }

        public void WriteToFile(string fileName, List<string> content)
        {
            lock (_file_operation_lock)
            {
                // Overwrites the file and writes each string followed by a line break.
                System.IO.File.WriteAllLines(fileName, content);
            }
        }

        public string[] ReadAllLines(string fileName)
        {
            return File.ReadAllLines(fileName);
        }
    }
}
