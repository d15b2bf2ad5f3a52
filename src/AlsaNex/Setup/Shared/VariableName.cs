/*
 * Holds the installer's fixed names, ports, relative paths, file lists and placeholder tokens as
 * constants and static arrays shared across the setup code.
 */
using AlsaNex.Setup.Shared.Models;

namespace AlsaNex.Setup.Shared
{
    public static class VariableName
    {
        public const int DEFAULT_HTTPS_PORT = 8484;
        public const int DEFAULT_TPC_PORT = 8351;
        public const string APPLICATION = "ALSANEX";
        public const string DISPLAY_NAME = "Fennotra Communication Services";
        public const string FILEBEATSERVICE = "fennotra.filebeat";
        public const string WEBSERVER_VERKEY = "ALSANEX Version:";
        public const string ENV_VARIABLE = "FennotraRepo";
        public const string API_ENV_VARIABLE = "FennotraWebApi";
        /// <summary>
        /// Static readonly arrays here fix only the reference; their elements, like the
        /// DataBaseConnection objects below, can still be changed at run time.
        /// </summary>
        public readonly static string[] AppRepos = { "ALSANEX", "ALSANEXSet" };
        /// <summary>
        /// Both configuration paths are relative, with no drive or root, so they only resolve once
        /// combined with a base folder.
        /// </summary>
        public const string DATACFGPATH = @"Fennotra Software\ALSANEX\ALSANEXServiceData.json";
        public const string APPLICATIONCFGPATH = @"Fennotra Software\Applications.cfg";
        public const string FENNOTRA_EXE = "sbbwin.exe";        
        public const string DISPLAY_NAME_KEY = "DisplayName";
        public const string UNINSTALL_KEY = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string REPOSITORY_LIST = @"_repository.list";
        public const string VERKEY = "Version:";
        public const string EVENT_VIEWER_SOURCE = @"AlsaNexService/Installer";
        public const string EVENT_VIEWER_LOG_NAME = "Application";
        public const string EmailBodyContentTemplate = "EmailBodyContent.txt";
        public const string GETREPO_TOKEN = "<GETREPO_TOKEN>";  
        public const string ACCOUNTINFO_TOKEN = "<ACCOUNTINFO_TOKEN>";
        public const string UTILS_SEARCH_FILTER = "Utils.jz";
        public const string COMMON_SEARCH_FILTER = "Common.jz";
        public const string UPDATE_LOGFILE_KEY = "update.log";
        public const string DEC_NAME_S = "7zDec.exe";
        public const string TMPREPOLIST = "_repository_tmp.list";
        public const string TMP_FOLDER = @"~ALSANEX~Tmp";
        public const string PACKAGE_FOLDER = @"Packages";
        public const string APP_FILE_EXE = @"Fennotra.CommunicationService.Service.exe";
        public const string SSL_CERTIFICATE = @"cert.portal.example";

        /// <summary>
        /// Message texts for the three outcomes of a Windows account check.
        /// </summary>
        public static class WinAccountMessage
        {
            public const string UserValid = "Successfully validated";
            public const string FailedToValidate = "Could not validate the account";
            public const string NotValidateAccount = "account name or password isn't correct";          
        }

        //upload the files everytime that has update.
        public static readonly string[] PostUpdateFiles = {"Update.exe", "FileCoder.dll", "autoupdate.bat" };
        public static readonly string[] SslUpdateFiles = { ".pfx", "key.txt", "UpdateCert.ps1" };
        /// <summary>
        /// SslUpdateFileIndex values line up with the positions in SslUpdateFiles: pfx 0 is ".pfx",
        /// key 1 is "key.txt" and script 2 is "UpdateCert.ps1", so inserting an array entry shifts
        /// every match.
        /// </summary>
        public enum SslUpdateFileIndex
        {
            pfx =0,
            key =1,
            script = 2
        }

        public static readonly DataBaseConnection[] DataBaseNames = {
            new DataBaseConnection { DataBaseName=string.Empty,ConnectionName="FennotraDatabase"},
            new DataBaseConnection { DataBaseName="FennotraBoard",ConnectionName="FennotraBoardDatabase" },
            new DataBaseConnection { DataBaseName="FennotraConstructionDM",ConnectionName="FennotraConstructionDMDatabase" }
        };
    }
}
