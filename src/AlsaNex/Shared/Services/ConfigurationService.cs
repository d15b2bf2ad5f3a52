/*
 * Stores ServiceDataConfig in a JSON file, encrypting the two passwords through
 * IUserAccountService on write and decrypting them on read, and builds SQL Server connection
 * strings. Updating deletes the file and then recreates it through the create path; the async
 * update first stores the domain credential through IHostAccountInfoService. Saving changes the
 * caller's object, because encryption overwrites its password properties.
 */
using AlsaNex.Setup.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlsaNex.Shared.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private IHostingSystem _hostingSystem;
        private IFileOperation _fileOperation;
        private readonly ISerializer _jsonSerializer;
        private readonly IUserAccountService _userAccountService;

        public ConfigurationService(IHostingSystem hostingSystem, IFileOperation fileOperation, ISerializer jsonSerializer, IUserAccountService userAccountService)
        {
            _hostingSystem = hostingSystem;
            _fileOperation = fileOperation;
            _jsonSerializer = jsonSerializer;
            _userAccountService = userAccountService;
        }

        /// <summary>
        /// Save user info json file to directory
        /// </summary>
        /// <param name="dataConfig"></param>
        public bool CreateServiceDataConfig(ServiceDataConfig dataConfig, string fileConfigPath)
        {
            //if path does not exsit, return   
            if (!_hostingSystem.DirectoryExists(_hostingSystem.GetFilePath(fileConfigPath)))
            {
                // Returns before any password is encrypted, so a missing directory leaves
                // dataConfig unchanged.
                return false;
            }

            //Encryt password before saving to file 
            dataConfig.DomainUserPwd = _userAccountService.EncryptPassword(dataConfig.DomainUserPwd);
            dataConfig.DBPassword = _userAccountService.EncryptPassword(dataConfig.DBPassword);

            // From here the caller's dataConfig holds encrypted passwords; saving the same object
            // again would encrypt them a second time.
            string serializeBody = _jsonSerializer.Serialize(dataConfig);
            var serializerBodyList = new List<string>();
            serializerBodyList.Add(serializeBody);
            _fileOperation.WriteToFile(fileConfigPath, serializerBodyList);
            return true;
        }

        /// <summary>
        /// Read user info from json file in directory
        /// </summary>
        /// <returns></returns>
        public ServiceDataConfig GetServiceDataConfig(string fileConfigPath)
        {
            string fileText = _fileOperation.ReadFile(fileConfigPath);
            var serverUserInfo = _jsonSerializer.Deserialize<ServiceDataConfig>(fileText);

            // A null result, as for the JSON text null, skips decryption and is returned to the
            // caller.
            if (serverUserInfo != null)
            {
                serverUserInfo.DomainUserPwd = _userAccountService.DecryptPassword(serverUserInfo.DomainUserPwd);
                serverUserInfo.DBPassword = _userAccountService.DecryptPassword(serverUserInfo.DBPassword);
            }

            return serverUserInfo;
        }

        public bool UpdateServiceDataConfig(ServiceDataConfig dataConfig, string fileConfigPath)
        {
            _fileOperation.FileDelete(fileConfigPath);
            return CreateServiceDataConfig(dataConfig, fileConfigPath);
        }

        public string BuildSqlAuthenticationConnectionString(string dbserver, string dbName, string userName, string password)
        {
            // Example: server srv, database FennotraBoard, user sa and password pw give Data
            // Source=srv;Initial Catalog=FennotraBoard;persist security info=True;user
            // id=sa;password=pw;MultipleActiveResultSets=True;.
            return $"Data Source={dbserver};Initial Catalog={dbName};persist security info=True;user id={userName};password={password};MultipleActiveResultSets=True;";
        }

        public string BuildWindowsAuthenticationConnectionString(string dbserver, string dbName, string userName, string password)
        {
            // Only when both user name and password are empty does the string use pooling with at
            // most 300 connections; a user name with an empty password still takes the second form
            // with User ID and Password.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
            {
                return $"Data Source={dbserver};Initial Catalog={dbName};Integrated Security=SSPI;Pooling=True;Max Pool Size=300";
            }

             return $"Data Source={dbserver};Initial Catalog={dbName};Integrated Security=SSPI;User ID={userName};Password={password};";
        }

        public async Task<bool> UpdateServiceDataConfigAsync(ServiceDataConfig dataConfig, string fileConfigPath, IHostAccountInfoService hostAccountInfoService)
        {
            //Only when UserAccountLock is disabled, the User Name/Password can be stored in Windows Credential - Generic Credentials.
            if (!dataConfig.UserAccountLock)
            {
                // This runs before the update because the update encrypts DomainUserPwd in place;
                // the credential therefore receives the plain-text password.
                await hostAccountInfoService.SaveWindowsCredentialAsync(dataConfig.DomainUserName, dataConfig.DomainUserPwd);
            }

            return UpdateServiceDataConfig(dataConfig, fileConfigPath);
        }
    }
}
