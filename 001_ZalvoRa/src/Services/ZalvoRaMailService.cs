/*
 * Sends and reads mail through the inherited EwsService connection and is exposed to COM clients.
 * It can send mail built from a subject, body and recipients, from a MIME string or file, or with
 * one file attachment. Every send follows one pattern: reset the shared result to
 * MailCouldNotBeSent, call Send only when IsInitialized, map a protocol error or an
 * invalid-recipients error, then map the response class, and return that same result object. Each
 * public folder query stores its list in LastReceivedMessages, which the index-based lookups read,
 * and sets IsLastOperationFinished to false before paging and true after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Independentsoft.Exchange;
using Message = Independentsoft.Exchange.Message;

namespace ZalvoRa.Services
{

  /// <summary>
  /// The fixed Guid and ClassInterfaceType.None mean COM clients see only the IZalvoRaMailService
  /// members, under a stable class identity.
  /// </summary>
  [Guid("0760B7BB-8180-49C6-BB68-37CF895C720E")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComDefaultInterface(typeof(IZalvoRaMailService))]
  [ComVisible(true)]
  public class ZalvoRaMailService : ZalvoRaService, IZalvoRaMailService
  {
    /// <summary>
    /// Shared by all send methods; each send first sets MailCouldNotBeSent, so a failed or skipped
    /// send never shows the state of an earlier one.
    /// </summary>
    private ServiceResults.EwsMailServiceResult m_CurrentServiceResult;

    public ServiceResults.EwsMailServiceResult CurrentServiceResult
    {
      // Created on first use and then reused by every send on one instance until the property is
      // replaced.
      get { return m_CurrentServiceResult ?? (m_CurrentServiceResult = new ServiceResults.EwsMailServiceResult()); }
      set { m_CurrentServiceResult = value; }
    }

    /// <summary>
    /// Holds the list from the most recent query; null until the first query or assignment.
    /// </summary>
    private List<Message> m_LastReceivedMessages;

    /// <summary>
    /// Reading while the field is null runs GetAllInboxItems, which fills the field, so the first
    /// read pages the whole Inbox; assigning null makes the next read load the Inbox again.
    /// </summary>
    public List<Message> LastReceivedMessages
    {
      get { return m_LastReceivedMessages ?? GetAllInboxItems(); }
      set { m_LastReceivedMessages = value; }
    }

    public ServiceResults.EwsServiceResult SendMail(string pSubject, string pBodyText, IEnumerable<string> pRecipientList)
    {
      Message messageToSend;

      // Starts as null because it is checked after the try block; it stays null when the service
      // is not initialized or a caught exception interrupts the send.
      ItemInfoResponse sendResponse = null;
      CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;

      // When not initialized, nothing is sent and the result keeps MailCouldNotBeSent; this method
      // leaves EwsServiceState untouched.
      if (IsInitialized)
      {
        try
        {
          messageToSend = new Message
          {
            Subject = pSubject,
            Body = new Body(pBodyText)
          };

          // Each string becomes one To mailbox; an empty list still reaches Send with no
          // recipients.
          foreach (var recipient in pRecipientList)
          {
            messageToSend.ToRecipients.Add(new Mailbox(recipient));
          }

          sendResponse = EwsService.Send(messageToSend);
        }
        catch (WebException ex)
        {
          // Only an HTTP error answer, such as 401, is reported as not authorized; a timeout or an
          // unreachable server leaves the service state as it was.
          if (ex.Status == WebExceptionStatus.ProtocolError)
            CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotAuthorized;
        }
        catch (ServiceRequestException ex)
        {
          // Only the invalid-recipients code is mapped; any other service error leaves
          // MailCouldNotBeSent.
          if (ex.ResponseCode == ResponseCode.ErrorInvalidRecipients.ToString())
          {
            CurrentServiceResult.EwsSendState = ServiceResults.SendState.InvalidRecipient;
          }
        }
      }

      // A null response means an exception or a skipped send, so a state set in a catch block,
      // such as InvalidRecipient, is kept. For example, a 401 answer leaves EwsSendState at
      // MailCouldNotBeSent and EwsServiceState at ServiceNotAuthorized.
      if (sendResponse != null)
      {
        // Only Success and Error are mapped; any other response class leaves MailCouldNotBeSent.
        if (sendResponse.ResponseClass == ResponseClass.Success)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailSentSuccessfully;
        // Setting MailCouldNotBeSent again on Error has the same effect as the reset at the start
        // of the method.
        if (sendResponse.ResponseClass == ResponseClass.Error)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;
      }

      return CurrentServiceResult;
    }

    /// <summary>
    /// Wraps the raw MIME text in a new message object without sending it; pass the result to
    /// SendMailFromEwsMessage.
    /// </summary>
    public IZalvoRaMailMessage CreateNewMessage(string pEmlString)
    {
      var result = new ZalvoRaMailMessage
      {
        MimeContent = new MimeContent(pEmlString)
      };
      return result;
    }

    /// <summary>
    /// Uses the same reset, catch and response mapping as SendMail, but sends a message object that
    /// has already been built.
    /// </summary>
    public ServiceResults.EwsServiceResult SendMailFromEwsMessage(string pExchangeUrl, IZalvoRaMailMessage pMessage)
    {
      ItemInfoResponse sendResponse = null;
      CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;

      if (IsInitialized)
      {
        try
        {
          // The cast requires the passed object to actually be a Message; any other
          // IZalvoRaMailService message implementation throws InvalidCastException here.
          sendResponse = EwsService.Send((Message)pMessage);
        }
        catch (WebException ex)
        {
          if (ex.Status == WebExceptionStatus.ProtocolError)
            CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotAuthorized;
        }
        catch (ServiceRequestException ex)
        {
          if (ex.ResponseCode == ResponseCode.ErrorInvalidRecipients.ToString())
          {
            CurrentServiceResult.EwsSendState = ServiceResults.SendState.InvalidRecipient;
          }
        }
      }

      if (sendResponse != null)
      {
        if (sendResponse.ResponseClass == ResponseClass.Success)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailSentSuccessfully;
        if (sendResponse.ResponseClass == ResponseClass.Error)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;
      }

      return CurrentServiceResult;
    }

    /// <summary>
    /// Parses the MIME text into a Message before any check, so parsing happens even when the
    /// service is not initialized.
    /// </summary>
    public ServiceResults.EwsServiceResult SendMailFromEml(string pExchangeUrl, string pEmlString)
    {
      ItemInfoResponse sendResponse = null;

      // Any exception thrown while parsing comes before the try block, so it reaches the caller
      // instead of being mapped to a send state.
      var eml = new MimeContent(pEmlString);
      var message = new Message(eml);
      CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;

      if (IsInitialized)
      {
        try
        {
          sendResponse = EwsService.Send(message);
        }
        catch (WebException ex)
        {
          if (ex.Status == WebExceptionStatus.ProtocolError)
            CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotAuthorized;
        }
        catch (ServiceRequestException ex)
        {
          if (ex.ResponseCode == ResponseCode.ErrorInvalidRecipients.ToString())
          {
            CurrentServiceResult.EwsSendState = ServiceResults.SendState.InvalidRecipient;
          }
        }
      }

      if (sendResponse != null)
      {
        if (sendResponse.ResponseClass == ResponseClass.Success)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailSentSuccessfully;
        if (sendResponse.ResponseClass == ResponseClass.Error)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;
      }

      return CurrentServiceResult;
    }

    /// <summary>
    /// Reads the whole file, decodes it as UTF-8 MIME text and sends it. File errors such as a
    /// missing path are not caught by either catch block and reach the caller.
    /// </summary>
    public ServiceResults.EwsServiceResult SendMailFromEmlFile(string pExchangeUrl, string pFilePath)
    {
      var messageToSend = new Message();
      ItemInfoResponse sendResponse = null;
      CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;

      if (IsInitialized)
      {
        try
        {
          using (FileStream file = new FileStream(pFilePath, FileMode.Open, FileAccess.Read))
          {
            byte[] bytes = new byte[file.Length];
            // Read may return fewer bytes than asked, so the loop keeps going until the file
            // length is consumed. For example, a 10,000-byte file read as 4,096, 4,096 and 1,808
            // bytes ends with numBytesToRead at 0.
            int numBytesToRead = (int)file.Length;
            int numBytesRead = 0;
            while (numBytesToRead > 0)
            {
              int n = file.Read(bytes, numBytesRead, numBytesToRead);
              // A zero-byte read means the end of the stream, which stops the loop even if fewer
              // bytes arrived than Length promised.
              if (n == 0)
              {
                break;
              }

              numBytesRead += n;
              numBytesToRead -= n;
            }

            messageToSend.MimeContent = new MimeContent(System.Text.Encoding.UTF8.GetString(bytes));
          }

          sendResponse = EwsService.Send(messageToSend);
        }
        catch (WebException ex)
        {
          if (ex.Status == WebExceptionStatus.ProtocolError)
            CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotAuthorized;
        }
        catch (ServiceRequestException ex)
        {
          if (ex.ResponseCode == ResponseCode.ErrorInvalidRecipients.ToString())
          {
            CurrentServiceResult.EwsSendState = ServiceResults.SendState.InvalidRecipient;
          }
        }
      }
      else
      {
        // Only the file and attachment senders report the not-initialized service state; the other
        // senders report it through MailCouldNotBeSent alone.
        CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotInitialized;
      }

      if (sendResponse != null)
      {
        if (sendResponse.ResponseClass == ResponseClass.Success)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailSentSuccessfully;
        if (sendResponse.ResponseClass == ResponseClass.Error)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;
      }

      return CurrentServiceResult;
    }

    /// <summary>
    /// Sending with an attachment takes three server calls in a fixed order: create the item,
    /// attach the file to it, then send it by its id.
    /// </summary>
    public ServiceResults.EwsServiceResult SendMailWithAttachment(string pSubject, string pBodyText, string pAttachmentPath, List<string> pRecipientList)
    {
      Message message;
      ItemId itemId;
      FileAttachment attachmentFile;
      AttachmentId newAttachment;
      ItemInfoResponse sendResponse = null;
      CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;

      if (IsInitialized)
      {
        try
        {
          message = new Message
          {
            Subject = pSubject,
            Body = new Body(pBodyText)
          };

          foreach (var recipient in pRecipientList)
          {
            message.ToRecipients.Add(new Mailbox(recipient));
          }

          // The item must exist on the server before an attachment can be added, so CreateItem
          // returns the id that CreateAttachment needs.
          itemId = EwsService.CreateItem(message);
          attachmentFile = new FileAttachment(pAttachmentPath);
          newAttachment = EwsService.CreateAttachment(attachmentFile, itemId);
          // Adding the attachment changes the parent item's change key, so the id takes the new
          // key from the attachment response before it is sent.
          itemId.ChangeKey = newAttachment.RootItemChangeKey;

          sendResponse = EwsService.Send(itemId);
        }
        catch (WebException ex)
        {
          if (ex.Status == WebExceptionStatus.ProtocolError)
            CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotAuthorized;
        }
        catch (ServiceRequestException ex)
        {
          if (ex.ResponseCode == ResponseCode.ErrorInvalidRecipients.ToString())
          {
            CurrentServiceResult.EwsSendState = ServiceResults.SendState.InvalidRecipient;
          }
        }
      }
      else
      {
        // Unlike SendMail, this sender also records the not-initialized service state.
        CurrentServiceResult.EwsServiceState = ServiceResults.ServiceState.ServiceNotInitialized;
      }

      if (sendResponse != null)
      {
        if (sendResponse.ResponseClass == ResponseClass.Success)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailSentSuccessfully;
        if (sendResponse.ResponseClass == ResponseClass.Error)
          CurrentServiceResult.EwsSendState = ServiceResults.SendState.MailCouldNotBeSent;
      }

      return CurrentServiceResult;
    }

    /// <summary>
    /// Pages through every Inbox item and replaces the cached list; if paging throws,
    /// IsLastOperationFinished stays false.
    /// </summary>
    public List<Message> GetAllInboxItems()
    {
      IsLastOperationFinished = false;
      LastReceivedMessages = Helper.PagingHelper<Message>(EwsService, StandardFolder.Inbox);
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// The index refers to the list from the last query, or to the whole Inbox if none has run yet;
    /// an index outside that list throws ArgumentOutOfRangeException.
    /// </summary>
    public Message GetMessageByIndex(int pIndex)
    {
      return LastReceivedMessages[pIndex];
    }

    /// <summary>
    /// Runs a full folder query, which also replaces LastReceivedMessages, and returns the number
    /// of messages in that list.
    /// </summary>
    public int GetItemCountInFolder(StandardFolder pFolder)
    {
      GetAllMessagesInFolder(pFolder);
      // The flag stays true once the count is taken, as after the other queries.
      IsLastOperationFinished = true;

      return LastReceivedMessages.Count;
    }

    public List<Message> GetAllMessagesInFolder(StandardFolder pFolder)
    {
      IsLastOperationFinished = false;
      LastReceivedMessages = Helper.PagingHelper<Message>(EwsService, pFolder);
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// Filters the whole Inbox on the client with case-sensitive Contains. It also tries the name
    /// with its first letter upper-cased and lower-cased, so "contact" matches senders containing
    /// "Contact" as well. An empty name throws at pContactName[0].
    /// </summary>
    public List<Message> GetMessagesBySenderName(string pContactName)
    {
      IsLastOperationFinished = false;
      LastReceivedMessages = (Helper.PagingHelper<Message>(EwsService, StandardFolder.Inbox).Where(
        t =>
          t.Sender.Name.Contains(pContactName) || t.Sender.Name.Contains(char.ToUpper(pContactName[0]) + pContactName.Substring(1)) ||
          t.Sender.Name.Contains(char.ToLower(pContactName[0]) + pContactName.Substring(1)))).ToList();
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// Keeps only senders whose address equals the argument exactly, with case counted, filtered on
    /// the client after the Inbox is paged.
    /// </summary>
    public List<Message> GetMessagesBySenderEmail(string pEmailAddress)
    {
      IsLastOperationFinished = false;
      LastReceivedMessages =
        (Helper.PagingHelper<Message>(EwsService, StandardFolder.Inbox).Where(t => t.Sender.EmailAddress.Equals(pEmailAddress))).ToList();
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// The subject test runs on the server as a case-insensitive substring match, so only matching
    /// items are paged in.
    /// </summary>
    public List<Message> GetMessagesBySubject(string pSubject)
    {
      IsLastOperationFinished = false;
      var restriction = new Contains(ItemPropertyPath.Subject, pSubject, ContainmentMode.Substring,
        ContainmentComparison.IgnoreCase);
      LastReceivedMessages = Helper.PagingHelperWithRestriction<Message>(EwsService, StandardFolder.Inbox, restriction);
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// Filters on the server by received time at or after pDate; callers narrow the list further
    /// and manage IsLastOperationFinished themselves.
    /// </summary>
    private List<Message> GetMessagesAfterSpecifiedDate(DateTime pDate)
    {
      var restriction = new IsGreaterThanOrEqualTo(MessagePropertyPath.ReceivedTime, pDate);
      LastReceivedMessages = Helper.PagingHelperWithRestriction<Message>(EwsService, StandardFolder.Inbox, restriction);

      return LastReceivedMessages;
    }

    /// <summary>
    /// Combines the server-side lower bound with a client-side upper bound on CreatedTime, one day
    /// after pDate. With pDate at 00:00, it keeps messages received from 00:00 on and created
    /// before 00:00 of the next day.
    /// </summary>
    public List<Message> GetMessagesBySingleDate(DateTime pDate)
    {
      IsLastOperationFinished = false;
      var specifiedDateMessages = GetMessagesAfterSpecifiedDate(pDate);

      var dateFilteredResult = new List<Message>();

      if (specifiedDateMessages.Count > 0)
      {
        dateFilteredResult.AddRange(specifiedDateMessages.Where(m => m.CreatedTime < pDate.AddDays(1)));
      }

      LastReceivedMessages = dateFilteredResult;
      IsLastOperationFinished = true;
      return LastReceivedMessages;
    }

    /// <summary>
    /// The upper bound is pEndTime plus one day, so an end of 00:00 lets in the whole end day; an
    /// end of 12:00 lets in messages created up to 12:00 of the following day.
    /// </summary>
    public List<Message> GetMessagesInTimeSpan(DateTime pStartTime, DateTime pEndTime)
    {
      IsLastOperationFinished = false;
      var specifiedDateMessages = GetMessagesAfterSpecifiedDate(pStartTime);

      var dateFilteredResult = new List<Message>();

      if (specifiedDateMessages.Count > 0)
      {
        dateFilteredResult.AddRange(specifiedDateMessages.Where(m => m.CreatedTime < pEndTime.AddDays(1)));
      }

      LastReceivedMessages = dateFilteredResult;
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// Asks the server only for items whose IsRead is false.
    /// </summary>
    public List<Message> GetUnreadMessages()
    {
      IsLastOperationFinished = false;
      var restriction = new IsEqualTo(MessagePropertyPath.IsRead, false);
      LastReceivedMessages = Helper.PagingHelperWithRestriction<Message>(EwsService, StandardFolder.Inbox, restriction);
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// Asks the server only for items that have HasAttachments set.
    /// </summary>
    public List<Message> GetMessagesWithAttachment()
    {
      IsLastOperationFinished = false;
      var restriction = new IsEqualTo(ItemPropertyPath.HasAttachments, true);
      LastReceivedMessages = Helper.PagingHelperWithRestriction<Message>(EwsService, StandardFolder.Inbox, restriction);
      IsLastOperationFinished = true;

      return LastReceivedMessages;
    }

    /// <summary>
    /// Fetches the message again by ItemId from the server and returns its MIME text.
    /// </summary>
    public string GetMessageAsEmlStringByIndex(int pIndex)
    {
      var message = EwsService.GetMessage(GetMessageByIndex(pIndex).ItemId);

      return message.MimeContent.Text;
    }

    /// <summary>
    /// Does the same as the index form, but for a message the caller already holds; it does not
    /// read or change LastReceivedMessages.
    /// </summary>
    public string GetMessageAsEmlStringByMessage(Message pMessage)
    {
      return EwsService.GetMessage(pMessage.ItemId).MimeContent.Text;
    }
  }
}
