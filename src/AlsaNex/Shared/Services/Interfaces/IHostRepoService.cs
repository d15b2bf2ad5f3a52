/*
 * Contract for listing and downloading repository files for one application or a list of them,
 * fetching application codes, and reporting a crash count for an account.
 */
using System.Collections.Generic;
using AlsaNex.Shared.Models;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IHostRepoService
    {
        IEnumerable<string> GetAppRepoList(string appName);
        IEnumerable<string> GetAllAppRepoList(IList<string> appNames);
        bool DownloadRepoFiles(string path, string appName, IEnumerable<string> files);
        void DownloadAllRepoFiles(string path, IList<string> appNames, IEnumerable<string> files);
        List<AppCodeInfo> GetApplicationCodes();
        List<string> GetDefaultApplicationCodes();
        void ReportCrash(int crashCount, string accountCode);
    }
}
