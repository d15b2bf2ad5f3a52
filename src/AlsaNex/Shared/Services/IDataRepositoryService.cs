/*
 * Declares the database setup operations: pre-installing SQL objects, detecting a first
 * installation, running a script folder or one script file, updating a profile with an HTTP port,
 * reading a version or account code, and checking existence or access.
 */
namespace AlsaNex.Shared.Services
{
    using System.Collections;
    using System.Collections.Generic;

    public interface IDataRepositoryService
    {
        void PreInstallSqlObjects(string dbName);
        bool IsInitInstallation(string appCode);
        void ExecSqlScripts(string scriptsFolder, string appCode, Hashtable SrvData);
        bool ExecSqlScripts(string filePath);
        void UpdateZzProfile(SortedDictionary<string, string> appProfile, string httpPort);
        int GetLatestSqlVersionHistory(string targetSchema);
        string GetAccountCode();
        bool DatabaseExists(string dbName);
        bool CheckAccess(string dbName);
    }
}
