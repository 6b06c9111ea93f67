using System;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace Scanner.Data
{
    /// <summary>
    /// Sends mail through the SendGrid web service. The token is handed to the service exactly as
    /// stored in the configuration (EmailToken); nothing here decodes it.
    /// </summary>
    public class SendGridSender : ISendEmail
    {
        /// <summary>Sender shown on every message.</summary>
        private const string FromAddress = "noreply@scanner.invalid";

        private readonly string m_encryptedToken;

        public SendGridSender(string encryptedToken)
        {
            m_encryptedToken = encryptedToken;
        }

        /// <summary>
        /// True when the service accepted the message; a missing token or a refused request gives
        /// false, a failed connection throws.
        /// </summary>
        public bool Send(string address, string subject, string plainContent, string htmlContent)
        {
            if (string.IsNullOrWhiteSpace(m_encryptedToken))
                return false;

            var client = new SendGridClient(m_encryptedToken);
            var message = MailHelper.CreateSingleEmail(new EmailAddress(FromAddress), new EmailAddress(address),
                subject, plainContent, htmlContent);
            var response = client.SendEmailAsync(message).GetAwaiter().GetResult();
            return response.IsSuccessStatusCode;
        }
    }
}
