/*
 * Walks through the ZalvoRa services against an in-process ExchangeServer with three mailboxes.
 * Anna's mail service tries wrong and right credentials, autodiscovery, a directory lookup and
 * several ways of sending. Bernd's service then searches and reads what arrived in his Inbox.
 * Clara's contact service lists folders, creates a contact and lists contacts and mailboxes. Each
 * service call goes through Independentsoft.Exchange to the server registered at Url, and the
 * states of each result are printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Independentsoft.Exchange;
using StandIn;
using ZalvoRa.ServiceResults;
using ZalvoRa.Services;

namespace ZalvoRaExample
{
    class Program
    {
        /// <summary>
        /// The EWS address the ExchangeServer registers under; every URL passed below must equal
        /// it, because the server is found by exact Uri.
        /// </summary>
        const string Url = "https://mail.zalvora.test/EWS/Exchange.asmx";
        const string Anna = "anna@zalvora.test", Bernd = "bernd@zalvora.test", Clara = "clara@zalvora.test";

        static void Main()
        {
            // The host's part: an Exchange server stand-in with three mailboxes.
            var server = new ExchangeServer(Url, "Exchange2007_SP1, Exchange2010");
            server.AddMailbox(Anna, "Anna Berg", "anna", "anna-pw");
            server.AddMailbox(Bernd, "Bernd Keller", "bernd", "bernd-pw");
            server.AddMailbox(Clara, "Clara Wolf", "clara", "clara-pw");

            // From here on as a COM client would.
            var anna = new ZalvoRaMailService { EmailAddress = Anna, Username = "anna", Password = "wrong" };
            // The server accepts a login only when both username and password match a mailbox, so
            // both wrong-password calls should fail.
            Print("InitializeService() with a wrong password", anna.InitializeService());
            Print("InitializeService(url, ...) with a wrong password", anna.InitializeService(Url, Anna, "anna", "wrong"));
            // ExchangeUrl is cleared so that AutodiscoverExchangeUrl has to find it; the right
            // password is set first because autodiscovery also requires the mailbox credentials to
            // match.
            anna.ExchangeUrl = null;
            anna.Password = "anna-pw";
            Print("AutodiscoverExchangeUrl", anna.AutodiscoverExchangeUrl());
            Console.WriteLine("  ExchangeUrl: " + anna.ExchangeUrl);
            Print("InitializeService()", anna.InitializeService());
            // A second call on a service that is already initialized, to print how it reports that
            // case.
            Print("InitializeService() again", anna.InitializeService());
            Print("CheckUserCredentials", anna.CheckUserCredentials());
            Console.WriteLine("GetSupportedExchangeVersions: " + string.Join(" | ", anna.GetSupportedExchangeVersions()));
            // AdMailboxes needs a directory server; a failure is caught and printed so the rest of
            // the example still runs.
            try
            {
                Console.WriteLine("AdMailboxes: " + string.Join(", ", anna.AdMailboxes));
                anna.ResetAdMailboxes();
                Console.WriteLine("AdMailboxes after ResetAdMailboxes: " + anna.AdMailboxes.Count);
            }
            catch (Exception ex)
            {
                Console.WriteLine("AdMailboxes failed (is slapd running? stubs/ldap/setup.sh): " + ex.Message);
            }

            // On the server, each recipient gets a copy in the Inbox and Anna keeps one in Sent
            // Items.
            Print("SendMail to Bernd and Clara", anna.SendMail("Plain mail", "Hello both.", new[] { Bernd, Clara }));
            // The server rejects the whole send when any recipient has no mailbox there, so
            // nothing is stored for this mail.
            Print("SendMail to an unknown recipient", anna.SendMail("Lost mail", "Nobody reads this.", new[] { "nobody@zalvora.test" }));
            var eml = "From: Anna Berg <" + Anna + ">\r\nTo: " + Bernd + "\r\nSubject: EML from a string\r\nX-Example: string\r\n\r\nSent from an EML string.\r\n";
            Print("SendMailFromEml", anna.SendMailFromEml(Url, eml));
            var emlFile = Path.GetTempFileName();
            var attachment = Path.Combine(Path.GetTempPath(), "zalvora-report.txt");
            try
            {
                // Renaming the subject to "EML from a file" makes the later search for "file"
                // match only this message and not the string one.
                File.WriteAllText(emlFile, eml.Replace("from a string", "from a file").Replace("X-Example: string", "X-Example: file"));
                Print("SendMailFromEmlFile", anna.SendMailFromEmlFile(Url, emlFile));
                // Anna as Bcc gets her own Inbox copy; the server clears Bcc before delivering, so
                // the copies for Bernd and Clara don't list her.
                var message = anna.CreateNewMessage("Subject: Built message\r\n\r\nBuilt with the Add calls.\r\n");
                message.AddRecipient(Bernd);
                message.AddCcRecipient(Clara);
                message.AddBccRecipient(Anna);
                message.AddHeaderEntry("X-Priority-Note", "built");
                Print("SendMailFromEwsMessage", anna.SendMailFromEwsMessage(Url, message));
                File.WriteAllText(attachment, "Report contents");
                Print("SendMailWithAttachment", anna.SendMailWithAttachment("Report", "See the attachment.", attachment, new List<string> { Bernd }));
            }
            finally
            {
                // The finally block removes both temporary files even if a send throws.
                File.Delete(emlFile);
                File.Delete(attachment);
            }
            Console.WriteLine("GetItemCountInFolder(SentItems) for Anna: " + anna.GetItemCountInFolder(StandardFolder.SentItems));

            var bernd = new ZalvoRaMailService();
            // If every send above succeeded, Bernd's Inbox holds five messages: the plain mail,
            // both EML mails, the built message and the report.
            Print("Bernd: InitializeService(url, ...)", bernd.InitializeService(Url, Bernd, "bernd", "bernd-pw"));
            List("GetAllInboxItems", bernd.GetAllInboxItems());
            Console.WriteLine("GetItemCountInFolder(Inbox): " + bernd.GetItemCountInFolder(StandardFolder.Inbox));
            List("GetAllMessagesInFolder(Inbox)", bernd.GetAllMessagesInFolder(StandardFolder.Inbox));
            Console.WriteLine("GetMessageByIndex(0): " + bernd.GetMessageByIndex(0).Subject);
            List("GetMessagesBySenderName(\"anna\")", bernd.GetMessagesBySenderName("anna"));
            List("GetMessagesBySenderEmail", bernd.GetMessagesBySenderEmail(Anna));
            List("GetMessagesBySubject(\"eml\")", bernd.GetMessagesBySubject("eml"));
            // The server stamps each stored message with the current time, so the search for today
            // should find them all and the span covering only yesterday none, unless the run
            // crosses midnight.
            List("GetMessagesBySingleDate(today)", bernd.GetMessagesBySingleDate(DateTime.Today));
            List("GetMessagesInTimeSpan(yesterday, yesterday)", bernd.GetMessagesInTimeSpan(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1)));
            // Inbox copies start unread; only the copies in Sent Items are marked as read.
            List("GetUnreadMessages", bernd.GetUnreadMessages());
            var withAttachment = bernd.GetMessagesWithAttachment();
            List("GetMessagesWithAttachment", withAttachment);
            // Index 0 throws if no message with an attachment arrived; the report sent above is
            // expected to be that message.
            Console.WriteLine("GetMessageAsEmlStringByMessage:\n" + bernd.GetMessageAsEmlStringByMessage(withAttachment[0]));
            // The result is discarded; the label on the next line ties index 0 to this search.
            bernd.GetMessagesBySubject("file");
            Console.WriteLine("GetMessageAsEmlStringByIndex(0) after the search for \"file\":\n" + bernd.GetMessageAsEmlStringByIndex(0));
            Print("DisconnectService", bernd.DisconnectService());

            var contacts = new ZalvoRaContactService();
            Print("Contacts: InitializeService(url, ...)", contacts.InitializeService(Url, Clara, "clara", "clara-pw"));
            Console.WriteLine("GetFolders: " + string.Join(", ", contacts.GetFolders().Select(f => f.DisplayName)));
            contacts.CreateContact("Dora", "Fink", "Dora Fink", "dora@example.org");
            // The outcome of CreateContact is read afterwards from CurrentServiceResult.
            Console.WriteLine("CreateContact: " + contacts.CurrentServiceResult.EwsContactState);
            Console.WriteLine("GetUserSpecificContacts: " + string.Join(", ", contacts.GetUserSpecificContacts().Select(c => c.DisplayName + " <" + c.Email1Address + ">")));
            Console.WriteLine("GetAllContactMailboxes: " + string.Join(", ", contacts.GetAllContactMailboxes().Select(m => m.Name + " <" + m.EmailAddress + ">")));
        }

        static void Print(string call, EwsServiceResult result)
        {
            // Only mail results carry EwsSendState, which the type pattern picks out.
            Console.WriteLine(call + ": " + result.EwsServiceState + ", " + result.EwsUserInformationState
                              + (result is EwsMailServiceResult mail ? ", " + mail.EwsSendState : ""));
        }

        static void List(string call, List<Message> messages)
        {
            Console.WriteLine(call + ": " + messages.Count);
            foreach (var m in messages)
                Console.WriteLine("  " + m.ReceivedTime.ToString("yyyy-MM-dd HH:mm") + "  " + m.Sender.Name + " <" + m.Sender.EmailAddress + ">  " + m.Subject
                                  + (m.HasAttachments ? "  [attachment]" : "") + (m.IsRead ? "" : "  [unread]"));
        }
    }
}
