/*
 * Contract for reading an account profile as sorted key-value pairs in synchronous and
 * asynchronous forms, notifying administrators, and saving a Windows credential.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IHostAccountInfoService
    {
        Task<SortedDictionary<string, string>> GetProfileByAccountCodeAsync();
        SortedDictionary<string, string> GetProfileByAccountCode();
        Task NotifyAdminAsync(string subject, string[] sentTos);
        Task<bool> SaveWindowsCredentialAsync(string userName, string password);
    }
}
