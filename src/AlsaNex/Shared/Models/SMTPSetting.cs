/*
 * Mail server settings, built from the current row of a SQL data reader.
 */
using AlsaNex.Shared.DBRepository;
using System.Data.SqlClient;

namespace AlsaNex.Shared.Models
{
    public class SMTPSetting : IWSDataReaderMapper<SMTPSetting>
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool EnableSsl { get; set; }
        public string SendFrom { get; set; }

        /// <summary>
        /// Returns null when either the reader or the utility is null; otherwise reads one column
        /// per property from the reader's current row.
        /// </summary>
        public SMTPSetting GetDataReaderMappedObject(IWSDataReaderHandlerUtility datautility, SqlDataReader reader)
        {
            SMTPSetting smtpSetting = null;
            if (reader != null && datautility != null)
            {
                smtpSetting = new SMTPSetting();
                smtpSetting.EnableSsl = datautility.GetDataFromReader<bool>(reader, nameof(SMTPSetting.EnableSsl));
                // These column names must match the query aliases host, port, login_name and
                // login_pwd, while EnableSsl and SendFrom are read by their property names.
                smtpSetting.Host = datautility.GetDataFromReader<string>(reader, "host");
                smtpSetting.Port = datautility.GetDataFromReader<string>(reader, "port");
                smtpSetting.UserName = datautility.GetDataFromReader<string>(reader, "login_name");
                smtpSetting.Password = datautility.GetDataFromReader<string>(reader, "login_pwd");
                smtpSetting.SendFrom = datautility.GetDataFromReader<string>(reader, nameof(SMTPSetting.SendFrom));
            }
            return smtpSetting;
        }
    }
}
