/*
 * Sends email over SMTP in two ways. The three-argument SendEmail uses settings read once in the
 * constructor and returns a bool, logging any failure. The eight-argument overload takes every
 * connection value from the caller and lets exceptions reach it. CreateEmailMessage builds an HTML
 * message whose recipients come from ParseSendTo. ParseSendTo splits on commas, semicolons and
 * line breaks and keeps only entries that MailAddress accepts.
 */
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace AlsaNex.Shared.Services
{
    public class EmailSendlerService : IEmailSenderService
    {
        private readonly SMTPSetting _setting;
        private readonly ILog _log;        

        public EmailSendlerService(ISMTPSettingService settingService, ILog log)
        {
            // Settings are fetched once per instance, so later changes are not seen by this
            // object.
            _setting = settingService.GetSMTPSetting();
            _log = log;
        }
        /// <param name="sendTo"></param>
        /// <param name="subject"></param>
        /// <param name="messageBody"></param>
        /// <returns></returns>
        public bool SendEmail(string sendTo, string subject, string messageBody)
        {
            bool result = false;
            try
            {
                SmtpClient smtpClient = null;
                if (_setting != null)
                {
                    // An empty port falls back to 25. A non-numeric port throws FormatException,
                    // which the catch below turns into a false result.
                    int mailPort = string.IsNullOrEmpty(_setting.Port) ? 25 : int.Parse(_setting.Port); //string to int valid port
                    smtpClient = new SmtpClient();
                    smtpClient.Host = _setting.Host;
                    smtpClient.Port = mailPort;
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.EnableSsl = _setting.EnableSsl;
                    smtpClient.Credentials = new NetworkCredential(_setting.UserName, _setting.Password);
                }

                // With no settings, no client is built and the method returns false without
                // logging.
                if (smtpClient != null)
                {
                    var sendFrom = String.IsNullOrEmpty(_setting.SendFrom) ? "noreplay@" + _setting.Host : _setting.SendFrom;
                    // If every recipient was rejected, the To list is empty and Send throws. That
                    // is caught below and reported as false.
                    using var message = CreateEmailMessage(sendFrom, sendTo, subject, messageBody, true);
                    _log.Write(string.Format("Sending email: Host = {0}, port:{1}, UserName: {2}, EnableSsl: {3}", smtpClient.Host, smtpClient.Port, _setting.UserName, smtpClient.EnableSsl));
                    using (smtpClient)
                    {
                        smtpClient.Send(message);
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                _log.Write("exception 1 : " + ex.Message);
            }
            return result;
        }
        public void SendEmail(string mailsender, string sendTo, string subject, string mailbody, string senderHost, int senderPort, string username, string password)
        {
            using MailMessage msg = new MailMessage(mailsender, sendTo);
            using SmtpClient client = new SmtpClient();
            client.Port = senderPort;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            // Credentials and SSL are turned on only when both username and password are
            // non-empty. Otherwise the message goes unauthenticated without SSL. The body stays
            // plain text here.
            if (!(string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)))
            {
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = new NetworkCredential(username, password);

            }
            client.Host = senderHost;
            msg.Subject = subject;
            msg.Body = mailbody;
            client.Send(msg);
        }

        private MailMessage CreateEmailMessage(string emailFrom, string sendTo, string subject, string msgBody, bool isBodyHtml)
        {
            var message = new MailMessage();
            foreach (var strSendTo in ParseSendTo(sendTo, ',', ';', '\n', '\r'))
            {
                
                message.To.Add(strSendTo);
            }

            message.From = new MailAddress(emailFrom);
            message.Subject = subject;
            message.Body = msgBody;
            message.IsBodyHtml = isBodyHtml;
            return message;

        }
        /// <summary>
        /// A lazy iterator: entries are validated after trimming but yielded untrimmed. Empty
        /// entries from adjacent separators fail validation and are logged.
        /// </summary>
        public IEnumerable<String> ParseSendTo(string sendTo, params char[] separators)
        {
            if (!String.IsNullOrWhiteSpace(sendTo))
                foreach (var strSendTo in sendTo.Trim().Split(separators))
                {
                    if (IsValidEmail(strSendTo.Trim()))
                        yield return strSendTo;
                }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                // Constructing MailAddress is the validity test. It throws for null, empty or
                // badly formed input, and all of these are caught.
                new MailAddress(email);
            }
            catch (Exception)
            {
                _log.Write("Email address:" + email + " is not valid.");
                return false;
            }
            return true;
        }

    }
}
