// Stand-in for an Exchange server, which can't be had here: an in-process server registered at its EWS URL,
// reporting its versions and holding mailboxes, each with its folders and items. Messages are read from and
// written as EML with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Independentsoft.Exchange;
using MimeKit;
using MimeKit.Utils;

namespace StandIn
{
    public class ExchangeServer
    {
        private static readonly Dictionary<Uri, ExchangeServer> servers = new Dictionary<Uri, ExchangeServer>();
        private readonly List<Box> boxes = new List<Box>();

        /// <summary>
        /// Starts a server that answers at url and reports versions, e.g. "Exchange2007_SP1, Exchange2010".
        /// </summary>
        public ExchangeServer(string url, string versions)
        {
            Url = new Uri(url);
            Versions = versions;
            lock (servers) servers[Url] = this;
        }

        public Uri Url { get; }
        public string Versions { get; }

        public void AddMailbox(string address, string name, string username, string password) =>
            boxes.Add(new Box { Server = this, Address = address, Name = name, Username = username, Password = password });

        internal static Box Login(string url, ICredentials credentials)
        {
            var uri = new Uri(url);
            ExchangeServer server;
            lock (servers) servers.TryGetValue(uri, out server);
            // An unregistered URL fails at once with ConnectFailure, and wrong credentials with a
            // 401 WebException, without any network traffic, unlike a real Exchange server.
            if (server == null) throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
            return server.boxes.FirstOrDefault(b => b.Fits(credentials?.GetCredential(uri, "Basic")))
                ?? throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
        }

        internal static ExchangeServer Autodiscover(string address, NetworkCredential credential)
        {
            lock (servers)
                return servers.Values.FirstOrDefault(s => s.boxes.Any(b => string.Equals(b.Address, address, StringComparison.OrdinalIgnoreCase) && b.Fits(credential)))
                    ?? throw new WebException("The Autodiscover service couldn't be located.");
        }

        internal class Box
        {
            public ExchangeServer Server;
            public string Address, Name, Username, Password;
            public readonly Dictionary<StandardFolder, List<Item>> Folders = new[] { StandardFolder.Inbox, StandardFolder.SentItems, StandardFolder.Drafts, StandardFolder.Contacts }
                .ToDictionary(f => f, f => new List<Item>());

            public Mailbox Mailbox => new Mailbox(Address) { Name = Name };

            public bool Fits(NetworkCredential c) => c != null && string.Equals(Username, c.UserName, StringComparison.OrdinalIgnoreCase) && Password == c.Password;

            /// <summary>
            /// Display names are built from the enum name with spaces inserted, e.g. SentItems
            /// gives "Sent Items"; a real Exchange server returns the mailbox's own folder names,
            /// which may be localized.
            /// </summary>
            public Folder GetFolder(StandardFolder folder) => new Folder { DisplayName = Regex.Replace(folder.ToString(), "\\B[A-Z]", " $0") };

            public FindFolderResponse FindFolder(StandardFolder parent) => new FindFolderResponse
            {
                Folders = parent == StandardFolder.MsgFolderRoot ? Folders.Keys.Select(GetFolder).ToList() : new List<Folder>()
            };

            public FindItemResponse FindItem(StandardFolder folder, Restriction restriction, IndexedPageView view)
            {
                var all = Folders[folder].Where(i => restriction == null || restriction.Matches(i)).ToList();
                var offset = view.Offset;
                var page = all.Skip(offset).Take(view.MaxEntriesReturned).ToList();
                return new FindItemResponse { Items = page.Select(i => i.Copy()).ToList(), IndexedPagingOffset = offset + page.Count, TotalItemsInView = all.Count };
            }

            public ResolveNamesResponse ResolveNames(string name)
            {
                Func<string[], bool> starts = names => names.Any(n => n != null && n.StartsWith(name, StringComparison.OrdinalIgnoreCase));
                var found = Server.boxes.Where(b => starts(new[] { b.Name, b.Address })).Select(b => b.Mailbox)
                    .Concat(Folders[StandardFolder.Contacts].OfType<Contact>().Where(c => starts(new[] { c.DisplayName, c.GivenName, c.Surname, c.Email1Address }))
                        .Select(c => new Mailbox(c.Email1Address) { Name = c.DisplayName }))
                    .Select(m => new Resolution { Mailbox = m }).ToList();
                if (found.Count == 0) throw new ServiceRequestException(ResponseCode.ErrorNameResolutionNoResults);
                return new ResolveNamesResponse { Resolutions = found };
            }

            /// <summary>
            /// Stores a message as a draft, a contact in Contacts.
            /// </summary>
            public ItemId CreateItem(Item item) => Store(item is Contact ? StandardFolder.Contacts : StandardFolder.Drafts, item.Copy()).Copy().ItemId;

            public AttachmentId CreateAttachment(FileAttachment attachment, ItemId parent)
            {
                var item = Find(parent);
                item.Attachments.Add(attachment);
                item.ItemId.ChangeKey = Guid.NewGuid().ToString();
                return new AttachmentId { RootItemChangeKey = item.ItemId.ChangeKey };
            }

            public ItemInfoResponse Send(ItemId itemId)
            {
                var draft = (Message)Find(itemId);
                if (draft.ItemId.ChangeKey != itemId.ChangeKey) throw new ServiceRequestException(ResponseCode.ErrorStaleObject);
                var response = Send(draft);
                Folders[StandardFolder.Drafts].Remove(draft);
                return response;
            }

            /// <summary>
            /// Delivers a copy to the Inbox of each To, Cc and Bcc recipient and keeps one in Sent Items.
            /// </summary>
            public ItemInfoResponse Send(Message message)
            {
                var mime = Compose(message);
                var recipients = mime.To.Mailboxes.Concat(mime.Cc.Mailboxes).Concat(mime.Bcc.Mailboxes)
                    .Select(r => Server.boxes.FirstOrDefault(b => string.Equals(b.Address, r.Address, StringComparison.OrdinalIgnoreCase))).ToList();
                // Any recipient without a mailbox on this server fails the whole send with
                // ErrorInvalidRecipients, whereas Exchange accepts outside addresses and reports
                // undeliverable mail afterwards.
                if (recipients.Count == 0 || recipients.Contains(null)) throw new ServiceRequestException(ResponseCode.ErrorInvalidRecipients);
                var sent = Read(mime);
                sent.IsRead = true;
                Store(StandardFolder.SentItems, sent);
                mime.Bcc.Clear();
                foreach (var box in recipients.Distinct()) box.Store(StandardFolder.Inbox, Read(mime));
                return new ItemInfoResponse { ResponseClass = ResponseClass.Success };
            }

            /// <summary>
            /// The stored message with its MimeContent as EML.
            /// </summary>
            public Message GetMessage(ItemId itemId)
            {
                var message = (Message)Find(itemId).Copy();
                message.MimeContent = new Independentsoft.Exchange.MimeContent(message.Eml ?? ToEml(Compose(message)));
                return message;
            }

            /// <summary>
            /// The message as sent by this mailbox: its EML, if any, then its own properties on top.
            /// </summary>
            private MimeMessage Compose(Message message)
            {
                var mime = message.MimeContent == null ? new MimeMessage() : MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message.MimeContent.Text)));
                if (message.Subject != null) mime.Subject = message.Subject;
                if (message.From != null || mime.From.Count == 0)
                {
                    mime.From.Clear();
                    mime.From.Add(ToAddress(message.From ?? Mailbox));
                }
                mime.Sender = ToAddress(Mailbox);
                mime.Date = DateTimeOffset.Now;
                if (mime.MessageId == null) mime.MessageId = MimeUtils.GenerateMessageId();
                mime.To.AddRange(message.ToRecipients.Select(ToAddress));
                mime.Cc.AddRange(message.CcRecipients.Select(ToAddress));
                mime.Bcc.AddRange(message.BccRecipients.Select(ToAddress));
                foreach (var header in message.InternetMessageHeaders) mime.Headers.Add(header.Name, header.Value);
                if (message.Body != null || message.Attachments.Count > 0)
                {
                    var body = new BodyBuilder { TextBody = message.Body?.Text ?? mime.TextBody };
                    foreach (var attachment in message.Attachments) body.Attachments.Add(attachment.Name, attachment.Content);
                    mime.Body = body.ToMessageBody();
                }
                return mime;
            }

            private static Message Read(MimeMessage mime) => new Message
            {
                Subject = mime.Subject,
                Body = new Body(mime.TextBody ?? mime.HtmlBody),
                Sender = ToMailbox(mime.Sender),
                From = mime.From.Mailboxes.Select(ToMailbox).FirstOrDefault(),
                ToRecipients = mime.To.Mailboxes.Select(ToMailbox).ToList(),
                CcRecipients = mime.Cc.Mailboxes.Select(ToMailbox).ToList(),
                BccRecipients = mime.Bcc.Mailboxes.Select(ToMailbox).ToList(),
                InternetMessageHeaders = mime.Headers.Select(h => new InternetMessageHeader(h.Field, h.Value)).ToList(),
                Attachments = mime.Attachments.OfType<MimePart>().Select(ToAttachment).ToList(),
                Eml = ToEml(mime)
            };

            /// <summary>
            /// The message as EML text, decoded as UTF-8 like every reader of it.
            /// </summary>
            private static string ToEml(MimeMessage mime)
            {
                var eml = new MemoryStream();
                mime.WriteTo(eml);
                return Encoding.UTF8.GetString(eml.ToArray());
            }

            private Item Store(StandardFolder folder, Item item)
            {
                item.ItemId = new ItemId { Id = Guid.NewGuid().ToString(), ChangeKey = Guid.NewGuid().ToString() };
                item.CreatedTime = DateTime.Now;
                if (item is Message message) message.ReceivedTime = item.CreatedTime;
                Folders[folder].Add(item);
                return item;
            }

            private Item Find(ItemId itemId) => Folders.Values.SelectMany(f => f).FirstOrDefault(i => i.ItemId.Id == itemId.Id)
                ?? throw new ServiceRequestException(ResponseCode.ErrorItemNotFound);

            private static Mailbox ToMailbox(MailboxAddress address) => new Mailbox(address.Address) { Name = address.Name };
            private static MailboxAddress ToAddress(Mailbox mailbox) => new MailboxAddress(mailbox.Name ?? "", mailbox.EmailAddress);

            private static FileAttachment ToAttachment(MimePart part)
            {
                var content = new MemoryStream();
                part.Content.DecodeTo(content);
                return new FileAttachment(part.FileName, content.ToArray());
            }
        }
    }
}
