/*
 * Declares reading, creating and updating the service data configuration stored at a file path. It
 * also builds SQL-authentication or Windows-authentication connection strings from a server,
 * database, user and password. The async update additionally takes a host account info service.
 */
namespace AlsaNex.Shared.Services.Interfaces
{
    using AlsaNex.Setup.Shared.Models;
    using System.Threading.Tasks;

    public interface IConfigurationService
    {
        ServiceDataConfig GetServiceDataConfig(string fileConfigPath);
        bool CreateServiceDataConfig(ServiceDataConfig dataConfig, string fileConfigPath);
        bool UpdateServiceDataConfig(ServiceDataConfig dataConfig, string fileConfigPath);
        string BuildSqlAuthenticationConnectionString(string dbserver, string dbName, string userName, string password);
        string BuildWindowsAuthenticationConnectionString(string dbserver, string dbName, string userName, string password);
        Task<bool> UpdateServiceDataConfigAsync(ServiceDataConfig dataConfig, string fileConfigPath, IHostAccountInfoService hostAccountInfoService);
    }
}
