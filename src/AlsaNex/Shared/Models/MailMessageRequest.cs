/*
 * Names a client, the list of recipients and a subject for one mail.
 */
using System.Collections.Generic;

namespace AlsaNex.Shared.Models
{
    public class MailMessageRequest
    {
        public string ClientId { get; set; }
        public IEnumerable<string> SendToList { get; set; }
        public string Subject { get; set; }
    }
}
