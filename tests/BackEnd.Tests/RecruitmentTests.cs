/*
 * Covers recruitment lookups over seeded vacancy, qualification, application and activity rows,
 * the retro-date update made by CekPosVacant, and mail to an applicant. The mail test runs a
 * minimal SMTP responder on a background task. It listens on a loopback port written into the
 * active SMTP config rows. Once SendMail has returned, the test inspects the captured
 * conversation.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class RecruitmentTests : DatabaseTest
    {
        [Fact]
        public void VacanciesApplicationsAndActivitiesAreListed()
        {
            // P2 is unpublished (RecPublish 0), so only P1 and P3 are listed without a filter. The
            // Q-class PHROM0001 row supplies the requirement text expected for J1.
            Run(@"INSERT INTO PHROM0006 (ObjectClass, ObjectID, StartDate, EndDate, Job, VacancyStatus, RecPublish) VALUES
                    ('P', 'P1', '20000101', '99991231', 'J1', 'V', '1'), ('P', 'P2', '20000101', '99991231', 'J1', 'V', '0'), ('P', 'P3', '20000101', '99991231', 'J2', 'V', '1');
                  INSERT INTO PHROM0008 (ObjectClass, ObjectID, StartDate, EndDate, Sequence, QualType) VALUES ('J', 'J1', '20000101', '99991231', '1', '0001');
                  INSERT INTO PHROM0001 (ObjectClass, ObjectID, StartDate, EndDate, ObjectDescription) VALUES
                    ('Q', 'J1', '20000101', '99991231', 'Degree'), ('P', 'P1', '20000101', '99991231', 'Analyst'), ('J', 'J1', '20000101', '99991231', 'Analysis');
                  INSERT INTO PHRRC0002 (EmployeeID, StartDate, EndDate, Position, Job, ApplicantStatus) VALUES ('A1', '20260305', '20260430', 'P1', 'J1', '02');
                  INSERT INTO PHRRCAPPSTAT (ApplicantStatus, StartDate, EndDate, ApplicantStatusDescription) VALUES ('02', '20000101', '99991231', 'Interview');
                  INSERT INTO PHRRC0027 (EmployeeID, StartDate, ActivityType, ActivityStatus) VALUES ('A1', '20260310', 'INT', 'D'), ('A2', '20260311', 'INT', 'D');
                  INSERT INTO PHRRCACTIVTYP (ActivityType, ActivityTypeDesc) VALUES ('INT', 'Interview');
                  INSERT INTO PHRRCACTIVSTAT (ActivityStatus, ActivityStatusDescription) VALUES ('D', 'Done')");

            Assert.Equal(new[] { "Degree" }, Column(LoadDataSet.Instance.GetAllJobReq("J1"), "ObjectDescription"));
            Assert.Equal(new[] { "P1", "P3" }, Column(LoadDataSet.Instance.GetAllJobTitle(""), "PositionID"));
            Assert.Equal(new[] { "P3" }, Column(LoadDataSet.Instance.GetAllJobTitle("JobID[=]J2"), "PositionID"));
            // StartDate is expected back as dd/MM/yyyy rather than the stored yyyyMMdd, and
            // ApplicantStatus as its description.
            var application = LoadDataSet.Instance.PDSRC002("EmployeeID[=]A1");
            Assert.Equal(new[] { "05/03/2026" }, Column(application, "StartDate"));
            Assert.Equal(new[] { "Interview" }, Column(application, "ApplicantStatus"));
            // Only A1's activity is returned, with status code D replaced by its description.
            Assert.Equal(new[] { "Done" }, Column(LoadDataSet.Instance.PDSRC009("EmployeeID[=]A1"), "ActivityStatusDescription"));
        }

        [Fact]
        public void PayrollRelevantChangeMarksTheEmployeeForRetroCalculation()
        {
            // PHRPA0002 is flagged as payroll-relevant and employee 00000004 has a retro date.
            // After CekPosVacant is called with an empty argument, the test expects an earlier
            // RetroDate and CorrectStatus 1.
            Run(@"INSERT INTO PCMEPMDCON (TableName, Payroll) VALUES ('PHRPA0002', '1');
                  INSERT INTO PHRPA0015 (EmployeeID, PaymentUpTo, RetroDate) VALUES ('00000004', '201712', '20171201')");

            LoadDataSet.Instance.CekPosVacant("");

            Assert.Equal(new object[] { "20170901", "1" }, Query("SELECT RetroDate, CorrectStatus FROM PHRPA0015")[0].Values);
        }

        [Fact]
        public async Task ApplicantIsMailedThroughTheConfiguredSmtpServer()
        {
            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint and stored as SMTPPORT.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The inactive SMTPHOST row names a .invalid host, which never resolves, so mail only
            // arrives if inactive config rows are skipped.
            Run(@"INSERT INTO PCMEPAPPCONFIG (ConfigName, Value, Active) VALUES ('SMTPHOST', '127.0.0.1', '1'), ('SMTPPORT', '" + ((IPEndPoint)listener.LocalEndpoint).Port + @"', '1'),
                    ('MAILSENDER', 'hr@example.com', '1'), ('SMTPHOST', 'retired.invalid', '0');
                  INSERT INTO PHRERECUSER (EmployeeID, Email) VALUES ('A1', 'applicant@example.com');
                  INSERT INTO SMESSAGE (MessageCode, Language, MessageText) VALUES ('ERECUSTT', 'EN', 'Your application status has changed.')");
            // The responder is started before SendMail because the client waits for the 220
            // greeting, and AcceptTcpClient blocks until the client connects.
            Task<string> received = Task.Run(() => ReceiveOneMail(listener));

            // The argument names the applicant table and applicant ID. The recipient comes from
            // PHRERECUSER and the text from message ERECUSTT.
            var answer = LoadDataSet.Instance.SendMail("phrrc0002,A1");

            string mail = await received;
            // The listener is stopped only after the whole conversation has been read.
            listener.Stop();
            Assert.Equal("A1", answer[0]["EmployeeID"]);
            Assert.Contains("RCPT TO:<applicant@example.com>", mail);
            Assert.Contains("Your application status has changed.", mail);
        }

        /// <summary>
        /// Answers one SMTP client as a server would and returns what it said.
        /// </summary>
        private static string ReceiveOneMail(TcpListener listener)
        {
            // Reader and writer share one network stream. AutoFlush sends each reply at once, and
            // the NewLine setting gives the CRLF endings SMTP uses.
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                StringBuilder said = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                // Each command is recorded and answered 250 ok. DATA gets 354, and then body lines
                // are recorded up to the lone dot, which is not recorded but still gets the 250
                // ok. QUIT gets 221 and ends the loop, as does a closed connection.
                while ((line = reader.ReadLine()) != null)
                {
                    said.AppendLine(line);
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go ahead");
                        while ((line = reader.ReadLine()) != "." && line != null)
                            said.AppendLine(line);
                    }
                    writer.WriteLine(line != null && line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    if (line == null || line.StartsWith("QUIT"))
                        break;
                }
                // The captured text holds the commands and message body, which the test searches
                // for the RCPT TO line and the message text.
                return said.ToString();
            }
        }
    }
}
