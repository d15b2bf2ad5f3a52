/*
 * Validates e-mail address text and produces MD5 hashes as lowercase hex.
 */
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace AlsaNex.Shared.Utilities
{
    public static class Utilities
    {
        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
   
        public static string Md5GenerateHash(this string message)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(message));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    // Two lowercase hex digits per byte give a 32-character string for MD5's 16
                    // bytes.
                    sBuilder.Append(data[i].ToString("x2"));
                }
                return sBuilder.ToString();
            }

        }

    }

}
