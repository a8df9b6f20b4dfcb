/*
 * Declares the mail service's COM dual interface, extending the shared service interface with
 * sending and mailbox-reading members. It redeclares CurrentServiceResult with the more specific
 * EwsMailServiceResult type, which hides the base declaration of the same name. Each send method
 * returns the base EwsServiceResult type. Each query method returns Independentsoft.Exchange
 * Message objects, or an EML string for the two GetMessageAsEml methods.
 */
using ZalvoRa.ServiceResults;
using System.Collections.Generic;
using Independentsoft.Exchange;
using System;

namespace ZalvoRa.Services
{
    /// <summary>
    /// This interface class is the COM equivalent of the ZalvoRaMailService class representation.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("03DD89BE-CA02-42FD-BDA0-3FFD988496CF")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IZalvoRaMailService : IZalvoRaService
    {
        /// <summary>
        /// Holds the current ZalvoRaMailService. 
        /// </summary>
        ZalvoRa.ServiceResults.EwsMailServiceResult CurrentServiceResult { get; set; }
        /// <summary>
        /// SendMail accepts any IEnumerable of recipient strings, while SendMailWithAttachment
        /// requires a List.
        /// </summary>
        ZalvoRa.ServiceResults.EwsServiceResult SendMail(string pSubject, string pBodyText, IEnumerable<string> pRecipientList);
        /// <summary>
        /// The EML-based send methods take an Exchange URL on each call, alongside the inherited
        /// ExchangeUrl property.
        /// </summary>
        ZalvoRa.ServiceResults.EwsServiceResult SendMailFromEml(string pExchangeUrl, string pEmlString);
        ZalvoRa.ServiceResults.EwsServiceResult SendMailFromEmlFile(string pExchangeUrl, string pFilePath);
        ZalvoRa.ServiceResults.EwsServiceResult SendMailWithAttachment(string pSubject, string pBodyText, string pAttachmentPath, List<string> pRecipientList);
        List<Independentsoft.Exchange.Message> GetAllInboxItems();
        /// <summary>
        /// Requests a single Mail by its index.
        /// </summary>
        /// <param name="pIndex">Index of the mail item in the collection</param>
        /// <returns>An Ews Message</returns>
        Independentsoft.Exchange.Message GetMessageByIndex(int pIndex);
        /// <summary>
        /// Folder queries take a StandardFolder enum value rather than a Folder object.
        /// </summary>
        int GetItemCountInFolder(Independentsoft.Exchange.StandardFolder pFolder);
        List<Message> GetAllMessagesInFolder(StandardFolder pFolder);
        List<Message> GetMessagesBySenderName(string pContactName);
        List<Message> GetMessagesBySenderEmail(string pEmailAddress);
        List<Message> GetMessagesBySubject(string pSubject);
        List<Message> GetMessagesBySingleDate(DateTime pDate);
        List<Message> GetMessagesInTimeSpan(DateTime pStartTime, DateTime pEndTime);
        List<Message> GetUnreadMessages();
        List<Message> GetMessagesWithAttachment();
        string GetMessageAsEmlStringByIndex(int pIndex);
        string GetMessageAsEmlStringByMessage(Message pMessage);
        /// <summary>
        /// The returned IZalvoRaMailMessage can be amended through its Add methods before being
        /// passed to SendMailFromEwsMessage.
        /// </summary>
        IZalvoRaMailMessage CreateNewMessage(string pEmlString);
        ZalvoRa.ServiceResults.EwsServiceResult SendMailFromEwsMessage(string pExchangeUrl, IZalvoRaMailMessage pMessage);

    }
}
