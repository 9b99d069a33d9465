using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Core.MailUtility
{
    /// <summary>
    /// Sends mail over SMTP, with host, port and sender from the app config table PCMEPAPPCONFIG
    /// (active rows SMTPHOST, SMTPPORT, MAILSENDER).
    /// </summary>
    public class MailUtility
    {
        private readonly IDatabase database;

        public MailUtility(IDatabase database)
        {
            this.database = database;
        }

        public void SendMail(string to, string subject, string body)
        {
            using (SmtpClient client = new SmtpClient(AppConfig("SMTPHOST"), int.Parse(AppConfig("SMTPPORT"))))
            {
                client.Send(AppConfig("MAILSENDER"), to, subject, body);
            }
        }

        private string AppConfig(string name)
        {
            List<WhereClause> wheres = new List<WhereClause> { WhereClause.Equal("ConfigName", name), WhereClause.Equal("Active", "1") };
            return database.GetData("PCMEPAPPCONFIG", wheres).First()["Value"].ToString();
        }
    }
}
