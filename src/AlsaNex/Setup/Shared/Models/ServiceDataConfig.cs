/*
 * Holds every value gathered during server configuration; ConfigurationService turns it into JSON
 * on disk and back.
 */
namespace AlsaNex.Setup.Shared.Models
{
    /// <summary>
    /// All user data that is provided during server configuration
    /// </summary>
    public class ServiceDataConfig
    {
        /// <summary>
        /// Account code 
        /// </summary>
        public string AccountCode { get; set; }

        public string SslCertificate { get; set; }

        public string CnCertificate { get; set; }

        /// <summary>
        /// ConfigurationService writes DBPassword and DomainUserPwd encrypted and decrypts them on
        /// read, so in memory they are plain text except right after a save.
        /// </summary>
        public string DBPassword { get; set; }

        public string DBServer { get; set; }

        public string DBUserName { get; set; }

        public string DomainUserName { get; set; }

        public string DomainUserPwd { get; set; }

        public int HttpPortNumber { get; set; }

        public int TcpPortNumber { get; set; }

        public int HttpsPortNumber { get; set; }

        /// <summary>
        /// When false, ConfigurationService also saves the domain user name and password as a
        /// Windows credential.
        /// </summary>
        public bool UserAccountLock { get; set; }

        public bool UseSQLAuthorization { get; set; }

        public string WebServerAdminEmail { get; set; }

        public string PvxInitPath { get; set; }
    }
}
