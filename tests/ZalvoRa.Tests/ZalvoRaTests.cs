/*
 * Tests the ZalvoRa mail, contact and base services against an ExchangeServer object from the
 * StandIn namespace. Each test seeds it with three mailboxes under a random domain, so no test
 * sees another's mail. SignIn builds a service of the requested type, initializes it with the
 * server URL, the address, the user name and the password rule, and asserts success; Inbox uses it
 * to list one user's inbox subjects. Most tests send through one signed-in service and read
 * through another signed in as the recipient, then check the CurrentServiceResult states and the
 * delivered content. The directory test alone reads from an LDAP server outside this setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Independentsoft.Exchange;
using StandIn;
using Xunit;
using ZalvoRa.ServiceResults;
using ZalvoRa.Services;

namespace ZalvoRa.Tests
{
    public class ZalvoRaTests
    {
        // Each test has its own Exchange server stand-in, URL and mail domain.
        private readonly string domain = Guid.NewGuid().ToString("N") + ".test";
        private readonly ExchangeServer server;

        public ZalvoRaTests()
        {
            // The second argument is a comma-separated list of versions;
            // GetSupportedExchangeVersions later returns it as Exchange2007SP1 and Exchange2010,
            // without the underscore.
            server = new ExchangeServer("https://mail." + domain + "/EWS/Exchange.asmx", "Exchange2007_SP1, Exchange2010");
            // Every password is the user name plus -pw, and SignIn builds passwords by that same
            // rule.
            server.AddMailbox(Address("anna"), "Anna Berg", "anna", "anna-pw");
            server.AddMailbox(Address("bernd"), "Bernd Keller", "bernd", "bernd-pw");
            server.AddMailbox(Address("clara"), "Clara Wolf", "clara", "clara-pw");
        }

        private string Url => server.Url.ToString();
        private string Address(string user) => user + "@" + domain;

        /// <summary>
        /// The new() constraint lets one helper sign in any ZalvoRaService type; it fails the test
        /// unless the state is ServiceInitializedSuccesfully.
        /// </summary>
        private T SignIn<T>(string user) where T : ZalvoRaService, new()
        {
            var service = new T();
            Assert.Equal(ServiceState.ServiceInitializedSuccesfully, service.InitializeService(Url, Address(user), user, user + "-pw").EwsServiceState);
            return service;
        }

        /// <summary>
        /// Signs in a new mail service on every call, so the list shows the inbox as the server
        /// holds it at that moment.
        /// </summary>
        private List<string> Inbox(string user) => SignIn<ZalvoRaMailService>(user).GetAllInboxItems().Select(m => m.Subject).ToList();

        [Fact]
        public void SignIn_InitializesChecksAndDisconnects()
        {
            var service = new ZalvoRaService { ExchangeUrl = Url, EmailAddress = Address("anna"), Username = "anna", Password = "anna-pw" };
            Assert.Equal(ServiceState.ServiceInitializedSuccesfully, service.InitializeService().EwsServiceState);
            Assert.Equal(UserInformationState.CredentialsAreValid, service.CheckUserCredentials().EwsUserInformationState);
            Assert.Equal(ServiceState.ServiceDisconnected, service.DisconnectService().EwsServiceState);
            // The next read of EwsService signs in again.
            Assert.NotNull(service.EwsService);
            Assert.True(service.IsInitialized);
            // A second, separate sign-in as another user must still succeed on the same server.
            SignIn<ZalvoRaService>("bernd");
        }

        [Theory]
        [InlineData(false, true, true, true, UserInformationState.CredentialsAreValid)] // autodiscover finds the URL
        [InlineData(false, true, true, false, UserInformationState.NoExchangeUrlEntered)]
        [InlineData(true, false, true, true, UserInformationState.NoEmailAddressEntered)]
        [InlineData(true, true, false, true, UserInformationState.NoUsernameEntered)]
        [InlineData(true, true, true, false, UserInformationState.NoPasswordEntered)]
        public void InitializeService_EmptyField_GivesItsState(bool url, bool email, bool user, bool password, UserInformationState expected)
        {
            // Each row clears one or more fields; an empty URL with an empty password reports
            // NoExchangeUrlEntered and not NoPasswordEntered.
            var service = new ZalvoRaService
            {
                ExchangeUrl = url ? Url : "", EmailAddress = email ? Address("anna") : "", Username = user ? "anna" : "", Password = password ? "anna-pw" : ""
            };
            Assert.Equal(expected, service.InitializeService().EwsUserInformationState);
            // Only the fully valid case may leave the service initialized.
            Assert.Equal(expected == UserInformationState.CredentialsAreValid, service.IsInitialized);
        }

        [Fact]
        public void InitializeService_WrongPassword_IsNotInitialized()
        {
            var result = new ZalvoRaService().InitializeService(Url, Address("anna"), "anna", "wrong");
            Assert.Equal(UserInformationState.CredentialsNotValid, result.EwsUserInformationState);
            Assert.Equal(ServiceState.ServiceNotInitialized, result.EwsServiceState);
        }

        [Fact]
        public void InitializeService_Twice_IsAlreadyInitialized()
        {
            Assert.Equal(ServiceState.ServiceAlreadyInitialized, SignIn<ZalvoRaService>("anna").InitializeService().EwsServiceState);
        }

        [Fact]
        public void AutodiscoverExchangeUrl_FindsTheServerOfTheMailbox()
        {
            var service = new ZalvoRaService { EmailAddress = Address("anna"), Username = "anna", Password = "anna-pw" };
            // No URL is set, so the URL must come from the mailbox address and be written into
            // ExchangeUrl; after the password is changed, the same call fails.
            Assert.Equal(ServiceState.AutodiscoverSucceeded, service.AutodiscoverExchangeUrl().EwsServiceState);
            Assert.Equal(Url, service.ExchangeUrl);
            service.Password = "wrong";
            Assert.Equal(ServiceState.AutodiscoverFailed, service.AutodiscoverExchangeUrl().EwsServiceState);
        }

        [Fact]
        public void GetSupportedExchangeVersions_SplitsTheServersVersions()
        {
            var service = new ZalvoRaService { EmailAddress = Address("anna"), Username = "anna", Password = "anna-pw" };
            // The expected names have the underscore removed from the server's Exchange2007_SP1
            // entry and are split at the comma.
            Assert.Equal(new[] { "Exchange2007SP1", "Exchange2010" }, service.GetSupportedExchangeVersions());
            Assert.Equal(ServiceState.GettingSupportedServerVersionsSucceeded, service.CurrentServiceResult.EwsServiceState);
        }

        [Fact] // needs slapd with stubs/ldap/directory.ldif (stubs/ldap/setup.sh)
        public void AdMailboxes_AreTheDirectorysMailAddresses()
        {
            var service = new ZalvoRaService();
            // The addresses are sorted before the comparison because their order is not fixed;
            // they come from the directory, not from the mailboxes seeded in the constructor.
            Assert.Equal(new[] { "anna@zalvora.test", "bernd@zalvora.test", "clara@zalvora.test" }, service.AdMailboxes.OrderBy(m => m));
            service.ResetAdMailboxes();
            // After ResetAdMailboxes, reading the property must again give all three addresses.
            Assert.Equal(3, service.AdMailboxes.Count);
        }

        [Fact]
        public void SendMail_DeliversToEachRecipient()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            // One call with two recipients; each of them must receive a copy.
            anna.SendMail("Hello", "Plain text", new[] { Address("bernd"), Address("clara") });
            Assert.Equal(SendState.MailSentSuccessfully, anna.CurrentServiceResult.EwsSendState);
            var received = SignIn<ZalvoRaMailService>("clara").GetMessageByIndex(0);
            // The sender's display name is the one given when the mailbox was added in the
            // constructor.
            Assert.Equal("Anna Berg", received.Sender.Name);
            // Trim ignores whitespace around the stored body text.
            Assert.Equal("Plain text", received.Body.Text.Trim());
            Assert.Equal(new[] { "Hello" }, Inbox("bernd"));
            // After a disconnect nothing is sent, and the earlier success is not reported again.
            anna.DisconnectService();
            anna.SendMail("Again", "Plain text", new[] { Address("bernd") });
            Assert.Equal(SendState.MailCouldNotBeSent, anna.CurrentServiceResult.EwsSendState);
        }

        [Fact]
        public void SendMail_UnknownRecipient_IsInvalidRecipientAndSendsNothing()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            // One unknown address among valid ones makes the whole send fail, so even the valid
            // recipient's inbox stays empty.
            anna.SendMail("Hello", "Plain text", new[] { Address("bernd"), Address("nobody") });
            Assert.Equal(SendState.InvalidRecipient, anna.CurrentServiceResult.EwsSendState);
            Assert.Empty(Inbox("bernd"));
        }

        [Fact]
        public void SendMailFromEml_StringAndFile_TakeRecipientsSubjectAndHeadersFromTheEml()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            // A minimal EML text: CRLF-separated headers, a blank line, then the body. Recipient
            // and subject come from here and not from method arguments, and the custom X-Origin
            // header must survive delivery.
            var eml = "To: " + Address("bernd") + "\r\nSubject: From a string\r\nX-Origin: eml\r\n\r\nEML body\r\n";
            anna.SendMailFromEml(Url, eml);
            var file = Path.GetTempFileName();
            try
            {
                // The file version changes only the subject text, so the two deliveries can be
                // told apart and their order checked.
                File.WriteAllText(file, eml.Replace("a string", "a file"));
                anna.SendMailFromEmlFile(Url, file);
            }
            finally
            {
                File.Delete(file);
            }
            var inbox = SignIn<ZalvoRaMailService>("bernd").GetAllInboxItems();
            // The inbox lists the mails in the order they were sent: the string version first,
            // then the file version.
            Assert.Equal(new[] { "From a string", "From a file" }, inbox.Select(m => m.Subject));
            Assert.All(inbox, m => Assert.Contains(m.InternetMessageHeaders, h => h.Name == "X-Origin" && h.Value == "eml"));
        }

        [Fact]
        public void SendMailFromEwsMessage_SendsTheBuiltMessage()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            // Only a subject and a body are given as text; recipients and the header are added
            // afterwards with the builder methods.
            var message = anna.CreateNewMessage("Subject: Built\r\n\r\nBuilt body\r\n");
            message.AddRecipient(Address("bernd"));
            message.AddCcRecipient(Address("clara"));
            // Bcc to the sender's own mailbox: the later checks show that this mailbox receives a
            // copy, while the received message lists only the Cc address.
            message.AddBccRecipient(Address("anna"));
            message.AddHeaderEntry("X-Built", "yes");
            anna.SendMailFromEwsMessage(Url, message);
            Assert.Equal(SendState.MailSentSuccessfully, anna.CurrentServiceResult.EwsSendState);
            var received = SignIn<ZalvoRaMailService>("bernd").GetMessageByIndex(0);
            Assert.Equal("Built", received.Subject);
            Assert.Equal(Address("clara"), received.CcRecipients.Single().EmailAddress);
            Assert.Contains(received.InternetMessageHeaders, h => h.Name == "X-Built" && h.Value == "yes");
            Assert.Equal(new[] { "Built" }, Inbox("clara"));
            Assert.Equal(new[] { "Built" }, Inbox("anna"));
        }

        [Fact]
        public void SendMailWithAttachment_DeliversTheFile()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            // The file name is the random domain plus .txt, which keeps it unique in the shared
            // temp folder and lets the test find it later in the EML filename parameter.
            var file = Path.Combine(Path.GetTempPath(), domain + ".txt");
            try
            {
                File.WriteAllText(file, "Report contents");
                anna.SendMailWithAttachment("Report", "See the file.", file, new List<string> { Address("bernd") });
            }
            finally
            {
                // The file is deleted right after the call, so the send must already have read its
                // contents by then.
                File.Delete(file);
            }
            Assert.Equal(SendState.MailSentSuccessfully, anna.CurrentServiceResult.EwsSendState);
            var bernd = SignIn<ZalvoRaMailService>("bernd");
            Assert.True(bernd.GetMessageByIndex(0).HasAttachments);
            // The EML form of the received mail must carry the original file name in a filename
            // parameter.
            Assert.Contains("filename=" + domain + ".txt", bernd.GetMessageAsEmlStringByIndex(0));
        }

        [Fact]
        public void GetAllInboxItems_PagesOverMoreThan100Items()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            // With 105 sends the inbox holds more than 100 items, more than one page.
            for (var i = 0; i < 105; i++) anna.SendMail("Mail " + i, "Body", new[] { Address("bernd") });
            var bernd = SignIn<ZalvoRaMailService>("bernd");
            Assert.Equal(105, bernd.GetAllInboxItems().Count);
            // Index 104 is the last mail sent, so items come back oldest first, even past the
            // boundary at item 100.
            Assert.Equal("Mail 104", bernd.GetMessageByIndex(104).Subject);
            Assert.Equal(105, bernd.GetItemCountInFolder(StandardFolder.Inbox));
            // The sender's Sent Items folder holds one copy for each send.
            Assert.Equal(105, anna.GetAllMessagesInFolder(StandardFolder.SentItems).Count);
        }

        [Theory]
        [InlineData("name", "anna", "Quarterly report")]
        [InlineData("name", "ANNA", "")] // only the first letter's case is tried both ways
        [InlineData("email", "anna", "Quarterly report")]
        [InlineData("subject", "REPORT", "Quarterly report")]
        [InlineData("unread", "", "Quarterly report,Lunch")]
        [InlineData("attachment", "", "Quarterly report")]
        [InlineData("date", "0", "Quarterly report,Lunch")]
        [InlineData("date", "1", "")]
        [InlineData("date", "-1", "")]
        [InlineData("span", "0", "Quarterly report,Lunch")] // from yesterday to today
        [InlineData("span", "-1", "")] // from yesterday to yesterday
        public void Search_AppliesItsFilter(string search, string argument, string expected)
        {
            // The same setup for every row: an attachment mail from the first user and a plain
            // mail from the third, both unread in the recipient's inbox and dated today.
            var file = Path.Combine(Path.GetTempPath(), domain + ".txt");
            try
            {
                File.WriteAllText(file, "Figures");
                SignIn<ZalvoRaMailService>("anna").SendMailWithAttachment("Quarterly report", "Figures", file, new List<string> { Address("bernd") });
            }
            finally
            {
                File.Delete(file);
            }
            SignIn<ZalvoRaMailService>("clara").SendMail("Lunch", "At noon", new[] { Address("bernd") });
            var bernd = SignIn<ZalvoRaMailService>("bernd");
            // For date and span the argument is a day offset from today, so -1 gives yesterday;
            // the other searches use today and never read the day.
            var day = search == "date" || search == "span" ? DateTime.Today.AddDays(int.Parse(argument)) : DateTime.Today;
            // The last branch handles span: from yesterday up to the chosen day, so an offset of 0
            // covers both mails and -1 ends before they were sent.
            var found = search == "name" ? bernd.GetMessagesBySenderName(argument)
                : search == "email" ? bernd.GetMessagesBySenderEmail(Address(argument))
                : search == "subject" ? bernd.GetMessagesBySubject(argument)
                : search == "unread" ? bernd.GetUnreadMessages()
                : search == "attachment" ? bernd.GetMessagesWithAttachment()
                : search == "date" ? bernd.GetMessagesBySingleDate(day)
                : bernd.GetMessagesInTimeSpan(DateTime.Today.AddDays(-1), day);
            // Joining subjects with commas lets an empty result compare equal to the empty string,
            // and the comparison also checks the order of the results.
            Assert.Equal(expected, string.Join(",", found.Select(m => m.Subject)));
        }

        [Fact]
        public void GetMessageAsEml_ByIndexOfTheLastResultAndByMessage()
        {
            var anna = SignIn<ZalvoRaMailService>("anna");
            anna.SendMail("Mail one", "First", new[] { Address("bernd") });
            anna.SendMail("Mail two für", "Second ±2 °C", new[] { Address("bernd") });
            var bernd = SignIn<ZalvoRaMailService>("bernd");
            // Kept from the full inbox before the subject search, so that a message object taken
            // from an earlier result can be converted to EML later.
            var first = bernd.GetAllInboxItems()[0];
            bernd.GetMessagesBySubject("two");
            // Index 0 refers to the most recent result list, the subject search for two, and not
            // to the full inbox.
            var byIndex = bernd.GetMessageAsEmlStringByIndex(0);
            // Parsing with MimeKit compares the non-ASCII subject and body after decoding, while
            // the From header is checked as raw text.
            var parsed = MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(byIndex)));
            Assert.Equal("Mail two für", parsed.Subject);
            Assert.Contains("From: Anna Berg <" + Address("anna") + ">", byIndex);
            Assert.Equal("Second ±2 °C", parsed.TextBody.TrimEnd());
            Assert.Contains("Subject: Mail one", bernd.GetMessageAsEmlStringByMessage(first));
        }

        [Fact]
        public void Contacts_FoldersCreateListAndResolve()
        {
            var contacts = SignIn<ZalvoRaContactService>("anna");
            // Folder names are sorted because the order in which the folders come back is not
            // fixed.
            Assert.Equal(new[] { "Contacts", "Drafts", "Inbox", "Sent Items" }, contacts.GetFolders().Select(f => f.DisplayName).OrderBy(n => n));
            contacts.CreateContact("Dora", "Fink", "Dora Fink", "dora@example.org");
            Assert.Equal(ContactState.ContactCreationSuccessful, contacts.CurrentServiceResult.EwsContactState);
            Assert.Equal("dora@example.org", contacts.GetUserSpecificContacts().Single().Email1Address);
            // Dora Fink resolves for "d" and for "f": she is listed once.
            var mailboxes = contacts.GetAllContactMailboxes().Select(m => m.Name + " <" + m.EmailAddress + ">").OrderBy(m => m);
            // Entries are formatted as Name <address> and sorted, so the result does not depend on
            // resolve order, and the new contact must appear only once next to the three
            // mailboxes.
            Assert.Equal(new[] { "Anna Berg <" + Address("anna") + ">", "Bernd Keller <" + Address("bernd") + ">", "Clara Wolf <" + Address("clara") + ">", "Dora Fink <dora@example.org>" }, mailboxes);
        }
    }
}
