// Stand-in for the Independentsoft.Exchange client library: only the types and members ZalvoRa uses. Each
// request goes to the in-process Exchange server stand-in (ExchangeServer.cs) registered at the service's URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using StandIn;

namespace Independentsoft.Exchange
{
    public class Service
    {
        private readonly ICredentials credentials;

        public Service(string url, ICredentials credentials)
        {
            Url = url;
            this.credentials = credentials;
        }

        public string Url { get; set; }
        /// <summary>
        /// Timeout is stored, but no request in this stub applies it because calls never leave the
        /// process; Independentsoft's Service uses it as the time limit for its web requests.
        /// </summary>
        public int Timeout { get; set; }

        private ExchangeServer.Box Box => ExchangeServer.Login(Url, credentials);

        public Folder GetFolder(StandardFolder folder) => Box.GetFolder(folder);
        public FindFolderResponse FindFolder(StandardFolder parent) => Box.FindFolder(parent);
        public FindItemResponse FindItem(StandardFolder folder, IndexedPageView view) => Box.FindItem(folder, null, view);
        // The stand-in returns every property whatever paths are asked for.
        public FindItemResponse FindItem(StandardFolder folder, IList<PropertyPath> paths, Restriction restriction, IndexedPageView view) => Box.FindItem(folder, restriction, view);
        public ResolveNamesResponse ResolveNames(string name) => Box.ResolveNames(name);
        public ItemId CreateItem(Item item) => Box.CreateItem(item);
        public AttachmentId CreateAttachment(FileAttachment attachment, ItemId parent) => Box.CreateAttachment(attachment, parent);
        public ItemInfoResponse Send(Message message) => Box.Send(message);
        public ItemInfoResponse Send(ItemId itemId) => Box.Send(itemId);
        public Message GetMessage(ItemId itemId) => Box.GetMessage(itemId);
    }

    public enum StandardFolder { MsgFolderRoot, Inbox, SentItems, Drafts, Contacts }

    public class Folder
    {
        public string DisplayName { get; set; }
    }

    public class Item
    {
        internal List<FileAttachment> Attachments = new List<FileAttachment>();
        public ItemId ItemId { get; set; }
        public string Subject { get; set; }
        public Body Body { get; set; }
        public DateTime CreatedTime { get; set; }
        public bool HasAttachments => Attachments.Count > 0;

        internal Item Copy()
        {
            var copy = (Item)MemberwiseClone();
            copy.ItemId = new ItemId { Id = ItemId?.Id, ChangeKey = ItemId?.ChangeKey };
            copy.Attachments = Attachments.ToList();
            return copy;
        }
    }

    public class Message : Item
    {
        public Message() { }
        public Message(MimeContent mimeContent) { MimeContent = mimeContent; }

        public Mailbox Sender { get; set; }
        public Mailbox From { get; set; }
        public List<Mailbox> ToRecipients { get; set; } = new List<Mailbox>();
        public List<Mailbox> CcRecipients { get; set; } = new List<Mailbox>();
        public List<Mailbox> BccRecipients { get; set; } = new List<Mailbox>();
        public List<InternetMessageHeader> InternetMessageHeaders { get; set; } = new List<InternetMessageHeader>();
        public MimeContent MimeContent { get; set; }
        public bool IsRead { get; set; }
        public DateTime ReceivedTime { get; set; }
        internal string Eml;
    }

    public class Contact : Item
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }
        public string Email1Address { get; set; }
        public string Email1DisplayName { get; set; }
    }

    public class Mailbox
    {
        public Mailbox(string emailAddress) { EmailAddress = emailAddress; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
    }

    public class Body
    {
        public Body(string text) { Text = text; }
        public string Text { get; set; }
    }

    public class MimeContent
    {
        public MimeContent(string text) { Text = text; }
        public string Text { get; set; }
    }

    public class InternetMessageHeader
    {
        public InternetMessageHeader(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ItemId
    {
        public string Id { get; set; }
        public string ChangeKey { get; set; }
    }

    public class AttachmentId
    {
        public string RootItemChangeKey { get; set; }
    }

    public class FileAttachment
    {
        public FileAttachment(string path) : this(Path.GetFileName(path), File.ReadAllBytes(path)) { }
        internal FileAttachment(string name, byte[] content) { Name = name; Content = content; }
        public string Name { get; set; }
        public byte[] Content { get; set; }
    }

    public enum IndexBasePoint { Beginning }

    public class IndexedPageView
    {
        internal readonly int Offset, MaxEntriesReturned;

        public IndexedPageView(int offset, IndexBasePoint basePoint, int maxEntriesReturned)
        {
            Offset = offset;
            MaxEntriesReturned = maxEntriesReturned;
        }
    }

    public class PropertyPath
    {
        private readonly string property;
        internal PropertyPath(string property) { this.property = property; }
        internal object ValueOf(Item item) => item.GetType().GetProperty(property)?.GetValue(item);
    }

    public class ItemPropertyPath
    {
        public static readonly PropertyPath Subject = new PropertyPath("Subject"), HasAttachments = new PropertyPath("HasAttachments");
        public static readonly PropertyPath[] AllPropertyPaths = { Subject, HasAttachments };
    }

    public class MessagePropertyPath : ItemPropertyPath
    {
        public static readonly PropertyPath ReceivedTime = new PropertyPath("ReceivedTime"), IsRead = new PropertyPath("IsRead");
    }

    public abstract class Restriction
    {
        internal abstract bool Matches(Item item);
    }

    public enum ContainmentMode { Substring }
    public enum ContainmentComparison { Exact, IgnoreCase }

    public class Contains : Restriction
    {
        private readonly PropertyPath path;
        private readonly string value;
        private readonly StringComparison comparison;

        public Contains(PropertyPath path, string value, ContainmentMode mode, ContainmentComparison comparison)
        {
            this.path = path;
            this.value = value;
            this.comparison = comparison == ContainmentComparison.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        internal override bool Matches(Item item) => (path.ValueOf(item) as string)?.IndexOf(value, comparison) >= 0;
    }

    public class IsEqualTo : Restriction
    {
        private readonly PropertyPath path;
        private readonly object value;
        public IsEqualTo(PropertyPath path, object value) { this.path = path; this.value = value; }
        internal override bool Matches(Item item) => Equals(path.ValueOf(item), value);
    }

    public class IsGreaterThanOrEqualTo : Restriction
    {
        private readonly PropertyPath path;
        private readonly object value;
        public IsGreaterThanOrEqualTo(PropertyPath path, object value) { this.path = path; this.value = value; }
        internal override bool Matches(Item item) => path.ValueOf(item) is IComparable actual && actual.CompareTo(value) >= 0;
    }

    public class FindItemResponse
    {
        public List<Item> Items { get; set; }
        public int IndexedPagingOffset { get; set; }
        public int TotalItemsInView { get; set; }
    }

    public class FindFolderResponse
    {
        public List<Folder> Folders { get; set; }
    }

    public class ResolveNamesResponse
    {
        public List<Resolution> Resolutions { get; set; }
    }

    public class Resolution
    {
        public Mailbox Mailbox { get; set; }
    }

    public class ItemInfoResponse
    {
        public ResponseClass ResponseClass { get; set; }
    }

    public enum ResponseClass { Success, Error }

    public enum ResponseCode { ErrorInvalidRecipients, ErrorIrresolvableConflict, ErrorNameResolutionNoResults, ErrorItemNotFound, ErrorStaleObject }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(ResponseCode code) : base(code.ToString()) { ResponseCode = code.ToString(); }
        public string ResponseCode { get; }
    }
}
