using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace AlsaNex.Shared.Services
{
    public class UserAccountService : IUserAccountService
    {
        private readonly ILog _log;

        /// <summary>
        /// Win32 values for LogonUser: type 3 is a network logon, and provider 0 is the system
        /// default.
        /// </summary>
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", EntryPoint = "LogonUser")]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        public static extern bool CloseHandle(IntPtr handle);
        public UserAccountService(ILog log)
        {
            _log = log;
        }
        private bool IsAdministratorNoCache(string userName, string password)
        {
            var identity = GetUserIdentity(userName, password);
            if (GetDomain(identity.Name) != GetDomain(userName))
            {
                return false;
            }

            var principal = new WindowsPrincipal(identity);
            bool res = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!res)
            {
                _log.Write("User: " + userName + "  is not in admin group in local machine");
            }
            return res;
        }

        /// <summary>
        /// Finds the account in the current user's principal context by SAM account name, then by
        /// user principal name. The identity is built from the UPN when one is set, else from the
        /// SAM name, and the result is null when neither lookup finds the account. No password is
        /// checked here.
        /// </summary>
        private WindowsIdentity GetWindowsIdentity(string userName)
        {
            using (UserPrincipal currentDomainUser = UserPrincipal.FindByIdentity(UserPrincipal.Current.Context, IdentityType.SamAccountName, userName) ?? UserPrincipal.FindByIdentity(UserPrincipal.Current.Context, IdentityType.UserPrincipalName, userName))
            {
                if (currentDomainUser != null)
                {
                    userName = string.IsNullOrEmpty(currentDomainUser.UserPrincipalName) ? currentDomainUser.SamAccountName : currentDomainUser.UserPrincipalName;
                    _log.Write("User Name: " + userName + "  is using to create Windows Identity");
                    return new WindowsIdentity(userName);
                }

                return null;
            }
        }

        /// <summary>
        /// Returns whether the identity for these credentials is in the local Administrators role.
        /// Any exception is logged, with the inner message when there is one, and gives false.
        /// userName is passed by reference but is not reassigned.
        /// </summary>
        public bool IsUserAuthenticatedByDomain(ref string userName, string password)
        {
            try
            {
                return isUserAdmin(userName, password);
            }
            catch (Exception ex)
            {
                string err = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                _log.Write($"Error validate {userName} in admin group domain context type: {err}");
                return false;
            }
        }

        private bool isUserAdmin(string userName, string password)
        {
            // A null identity makes the WindowsPrincipal constructor throw, which
            // IsUserAuthenticatedByDomain turns into false.
            var principal = new WindowsPrincipal(GetUserIdentity(userName, password));
            bool res = principal.IsInRole(WindowsBuiltInRole.Administrator);
            if (!res)
            {
                _log.Write("User: " + userName + "  is not in admin group in local machine");
            }
            return res;
        }

        /// <summary>
        /// Uses the domain when the computer is joined to one and the domain answers. When the
        /// computer is not joined (ActiveDirectoryObjectNotFoundException) or the server cannot be
        /// reached (PrincipalServerDownException), it falls back to local machine accounts.
        /// </summary>
        public bool IsValidUser(string userName, string password)
        {
            PrincipalContext pc;
            try
            {
                Domain.GetComputerDomain();
                try
                {
                    pc = new PrincipalContext(ContextType.Domain);
                }
                catch (PrincipalServerDownException)
                {
                    _log.Write("Get Local Principal Context usr: " + userName);
                    pc = new PrincipalContext(ContextType.Machine);
                }
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                _log.Write("Get Local not Domain  Principal Context usr: " + userName);
                pc = new PrincipalContext(ContextType.Machine);
            }

            return pc.ValidateCredentials(userName, password);
        }

        public string GetUsername(string userName)
        {
            if (userName.Contains("@"))
            {
                return userName.Substring(0, userName.IndexOf("@"));
            }
            else
            {
                if (userName.Contains("\\"))
                {
                    string[] names = userName.Split(new string[] { "\\" }, StringSplitOptions.None);
                    return names[1];
                }
                else
                {
                    return userName;
                }
            }
        }

        public string GetDomain(string userName)
        {
            if (userName.Contains("@"))
            {
                string[] names = userName.Split(new string[] { "@" }, StringSplitOptions.None);
                return names[1];
            }
            else
            {
                if (userName.Contains("\\"))
                {
                    return userName.Substring(0, userName.IndexOf("\\"));
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Builds the identity from the logon token while briefly impersonating it; disposing the
        /// context reverts the thread before the method returns. If LogonUser fails, the handle
        /// stays zero, the WindowsIdentity constructor throws, and the catch logs the error and
        /// returns null.
        /// </summary>
        public WindowsIdentity GetWindowsImpersonate(string userName, string domain, string password)
        {
            IntPtr tokenHandle = IntPtr.Zero;
            try
            {
                LogonUser(userName, domain, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out tokenHandle);
                using (WindowsIdentity.Impersonate(tokenHandle))
                {
                    return new WindowsIdentity(tokenHandle);
                }
            }
            catch (Exception ex)
            {
                string err = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                _log.Write($"Error in Impersonate user: {userName} LogonUser is not valid: {err}");
                return null;
            }
        }

        public WindowsIdentity GetUserIdentity(string userName, string domain, string password)
        {
            try
            {
                // LogonUser gets the bare account name, with the domain passed separately. If
                // stripping leaves nothing, as with @dom, the full input is used.
                string currentUser = GetUsername(userName);
                if (string.IsNullOrWhiteSpace(currentUser))
                    currentUser = userName;


                _log.Write($"Impersonating user :" + currentUser);
                return GetWindowsImpersonate(currentUser, domain, password);
            }
            catch (Exception ex)
            {

                string err = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                _log.Write($"Error to get user identity - Values: IsinDomain = {IsInDomain()} / Username: {userName} / Domain= {domain} / {err}");
                return null;
            }
        }


        /// <summary>
        /// True only for the domain-joined status. The name buffer is freed whenever one was
        /// returned, and a non-zero result throws with a Win32Exception from the last Win32 error
        /// as the inner exception.
        /// </summary>
        private static bool IsInDomain()
        {
            var status = Win32.NetJoinStatus.NetSetupUnknownStatus;
            IntPtr pDomain = IntPtr.Zero;
            var result = Win32.NetGetJoinInformation(null, out pDomain, out status);
            if (pDomain != IntPtr.Zero)
            {
                Win32.NetApiBufferFree(pDomain);
            }
            if (result == Win32.ErrorSuccess)
            {
                return (status == Win32.NetJoinStatus.NetSetupDomainName);
            }
            else
            {
                throw new Exception("Domain Info Get Failed", new Win32Exception());
            }
        }

        /// <summary>
        /// True when some access rule on the folder, explicit or inherited and read with NTAccount
        /// names, carries WriteData and names a role of the user's identity; the first match ends
        /// the search. An unresolved identity gives false, and errors from reading the ACL reach
        /// the caller.
        /// </summary>
        public bool AccessDirectory(string folderPath, string UserName, string password)
        {
            bool HasWriteAccess = false;
            DirectoryInfo dInfo = new DirectoryInfo(folderPath);
            //get access rules collection
            AuthorizationRuleCollection collection = dInfo.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));

            //get WindowsIdentity 
            WindowsIdentity identity = GetUserIdentity(UserName, password);
            if (identity == null)
            {
                return HasWriteAccess;
            }
            _log.Write(" Got WindowsIdentity");

            WindowsPrincipal principal = new WindowsPrincipal(identity);
            //loop thru all Access Rules in existing Rules collection
            foreach (AuthorizationRule rule in collection)
            {
                FileSystemAccessRule fsAccessRule = rule as FileSystemAccessRule;

                //looking for a match on write data access by a bit wise comparison on the rights
                if (fsAccessRule != null && (FileSystemRights.WriteData & fsAccessRule.FileSystemRights) > 0)
                {
                    NTAccount ntAccount = rule.IdentityReference as NTAccount;
                    if (ntAccount == null)
                    { continue; }
                    if (principal.IsInRole(ntAccount.Value))
                    {
                        HasWriteAccess = true;
                        break;
                    }

                }
            }
            return HasWriteAccess;
        }

        /// <summary>
        /// A name with a domain goes through LogonUser, and a plain name with valid credentials
        /// goes through directory lookup. If that leaves null, the lookup is retried once the
        /// credentials validate. So a plain name is validated twice, and a domain name whose logon
        /// failed still gets the directory path.
        /// </summary>
        private WindowsIdentity GetUserIdentity(string userName, string password)
        {
            WindowsIdentity res = null;
            var domain = GetDomain(userName);
            if (!string.IsNullOrWhiteSpace(domain))
            {
                _log.Write("Impersonating Domain :" + domain);
                res = GetUserIdentity(userName, domain, password);
            }
            else if (IsValidUser(userName, password))
            {
                _log.Write("Checking User AccessDirectory for :" + userName);
                res = GetWindowsIdentity(userName);
            }

            // An identity built from the name alone stands only for a user whose password is valid.
            if (res == null && IsValidUser(userName, password))
            {
                _log.Write("checking domainImpersonate step  user: " + userName + " ");
                res = GetWindowsIdentity(userName);
            }
            return res;
        }

        /// <summary>
        /// Protects the UTF-16 bytes in machine scope and returns them as Base64, so any process on
        /// this machine can unprotect the result but another machine cannot. Null and empty text
        /// come back unchanged.
        /// </summary>
        public string EncryptPassword(string text)
        {
            if (String.IsNullOrEmpty(text))
                return text;

            byte[] encData_byte = ProtectedData.Protect(System.Text.Encoding.Unicode.GetBytes(text), null, DataProtectionScope.LocalMachine);
            string encoded = Convert.ToBase64String(encData_byte);
            return encoded;
        }

        /// <summary>
        /// Reverses EncryptPassword: Base64 decode, machine-scope unprotect, then UTF-16 decode.
        /// Null and empty text pass through, and on failure the message is logged first.
        /// </summary>
        public string DecryptPassword(string text)
        {
            if (String.IsNullOrEmpty(text))
                return text;

            try
            {
                byte[] decode = Convert.FromBase64String(text);
                byte[] decodedPassword = ProtectedData.Unprotect(decode, null, DataProtectionScope.LocalMachine);
                return System.Text.Encoding.Unicode.GetString(decodedPassword);
            }
            catch (Exception ex)
            {
                _log.Write(ex.Message);
                return text; // if the text is not encrypted, it will throw an exception, then return the text itself.
            }
        }


        /// <summary>
        /// Declarations for the domain-join query. The enum runs from 0 to 3 in the
        /// NETSETUP_JOIN_STATUS order, and ErrorSuccess is the Win32 success code.
        /// </summary>
        internal class Win32
        {
            public enum NetJoinStatus
            {
                NetSetupUnknownStatus = 0,
                NetSetupUnjoined,
                NetSetupWorkgroupName,
                NetSetupDomainName
            }

            [DllImport("Netapi32.dll",
                CharSet = CharSet.Unicode, SetLastError = true)]
            public extern static int NetGetJoinInformation(
                string server,
                out IntPtr domain,
                out NetJoinStatus status);

            [DllImport("Netapi32.dll")]
            public extern static int NetApiBufferFree(
                IntPtr Buffer);

            public const int ErrorSuccess = 0;
        }
    }
}
