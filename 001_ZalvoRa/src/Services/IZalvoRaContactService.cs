using ZalvoRa.ServiceResults;
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;

namespace ZalvoRa.Services
{
    /// <summary>
    /// Interface class for the ZalvoRaContactService class. The methods have the same name as the original methods, 
    /// so they are described in detail in the implementing class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("44359715-1DD4-4611-9E70-14428F20ABB3")]
    public interface IZalvoRaContactService : IZalvoRaService
    {
        /// <summary>
        /// The COM-facing type is the concrete EwsContactServiceResult, not the base type that
        /// IZalvoRaService declares under the same name.
        /// </summary>
        ZalvoRa.ServiceResults.EwsContactServiceResult CurrentServiceResult { get; set; }

        List<Independentsoft.Exchange.Folder> GetFolders();
        /// <summary>
        /// The lists return Independentsoft.Exchange types directly, so COM clients depend on those
        /// library types as well.
        /// </summary>
        List<Independentsoft.Exchange.Contact> GetUserSpecificContacts();
        /// <summary>
        /// Each call makes 26 ResolveNames requests, and entries are de-duplicated by email
        /// address.
        /// </summary>
        List<Independentsoft.Exchange.Mailbox> GetAllContactMailboxes();
        ZalvoRa.ServiceResults.EwsServiceResult CreateContact(string pGivenName, string pSurname, string pDisplayName, string pEmailAddress);
    }
}
