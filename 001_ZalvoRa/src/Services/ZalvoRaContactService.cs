using ZalvoRa.ServiceResults;
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvoRa.Services
{
    /// <summary>
    /// This is the EWS contact manager class. It derives from ZalvoRaService.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("1A816CC4-0F3F-4193-9D05-9612FA743799")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IZalvoRaContactService))]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ZalvoRaContactService : ZalvoRaService, IZalvoRaContactService
    {
        #region Fields

        /// <summary>
        /// Specific contact service result instance to specify more specific the operation results
        /// </summary>
        private ZalvoRa.ServiceResults.EwsContactServiceResult m_CurrentServiceResult;

        #endregion

        #region Properties

        /// <summary>
        /// Specific contact service result instance to specify more specific the operation results
        /// </summary>
        public ZalvoRa.ServiceResults.EwsContactServiceResult CurrentServiceResult
        {
            // Creates the result on first read, so callers never get null. A value assigned
            // through the setter, null included, is kept as is until the next read.
            get
            {
                if (m_CurrentServiceResult == null)
                {
                    m_CurrentServiceResult = new ZalvoRa.ServiceResults.EwsContactServiceResult();
                }
                return m_CurrentServiceResult;
            }
            set { m_CurrentServiceResult = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets all top level folders using find folder method
        /// </summary>
        /// <returns>List containing all available top level folders</returns>
        public List<Independentsoft.Exchange.Folder> GetFolders()
        {
            // Only the direct children of the mailbox root are listed; subfolders below them are
            // not searched.
            FindFolderResponse folderResponse = EwsService.FindFolder(Independentsoft.Exchange.StandardFolder.MsgFolderRoot);

            return folderResponse.Folders.ToList();
        }

        /// <summary>
        /// Gets the users own contacts from the contacts folder
        /// </summary>
        /// <returns>List of contacts</returns>
        public List<Contact> GetUserSpecificContacts()
        {
            List<Contact> returnList = null;

            // The flag stays false if PagingHelper throws, because no finally block resets it.
            IsLastOperationFinished = false;

            // Reading is delegated to Helper.PagingHelper for the Contacts folder, which keeps the
            // size of each request inside this helper.
            returnList = Helper.PagingHelper<Contact>(EwsService, Independentsoft.Exchange.StandardFolder.Contacts);

            IsLastOperationFinished = true;

            return returnList;
        }

        /// <summary>
        /// Uses resolve names method to get all available contacts. The method calls "ResolveNames" for every letter from a to z
        /// and ignores requests which fail.
        /// </summary>
        /// <returns>The List of Contacts</returns>
        [System.Obsolete]
        public List<Mailbox> GetAllContactMailboxes()
        {
            //We need this for finding the specific contacts by the ResolveNames method, so we go through all available letters. 
            char tempChar = 'a';
            List<Independentsoft.Exchange.Mailbox> tempContactMailboxList = new List<Mailbox>();

            //Go through all letters from a to z
            while (tempChar <= 'z')
            {
                try
                {
                    // A one-letter query matches every entry whose name starts with that letter,
                    // so 26 calls, 'a' through 'z', cover the names that begin with a letter.
                    Independentsoft.Exchange.ResolveNamesResponse res = EwsService.ResolveNames(tempChar.ToString());
                    foreach (Independentsoft.Exchange.Resolution resolution in res.Resolutions)
                    {
                        // Resolutions without a mailbox are skipped so that EmailAddress can be
                        // grouped on below.
                        if (resolution != null && resolution.Mailbox != null)
                        {
                            tempContactMailboxList.Add(resolution.Mailbox);
                        }
                    }
                }
                catch (Independentsoft.Exchange.ServiceRequestException) { }
                // A ServiceRequestException for one letter is swallowed, so the loop always runs
                // all 26 letters and returns whatever was found.
                tempChar++;
            }
            //To avoid duplicate entries we select a corresponding Mailbox from each email address string.
            return (tempContactMailboxList.GroupBy(m => m.EmailAddress).Select(m => m.First())).ToList();
        }

        /// <summary>
        /// Creates a new contact entry with name and email
        /// </summary>
        /// <param name="pGivenName">The contacts given name</param>
        /// <param name="pSurname">The contacts surname</param>
        /// <param name="pDisplayName">The display name of the contact. This is necessary</param>
        /// <param name="pEmailAddress">The contacts email address</param>
        /// <returns>Returns a successful service result if contact has been created successfully, if not a generic ews service result with error contact creation failed.</returns>
        public ZalvoRa.ServiceResults.EwsServiceResult CreateContact(string pGivenName, string pSurname, string pDisplayName, string pEmailAddress)
        {
            Contact tempContact = null;
            try
            {
                // The contact is built and sent inside the try block, so that only a
                // ServiceRequestException during creation is handled here.
                tempContact = new Contact();
                tempContact.GivenName = pGivenName;
                tempContact.Surname = pSurname;
                tempContact.DisplayName = pDisplayName;
                tempContact.Email1Address = pEmailAddress;
                // The email address also serves as the display name of the first email entry, so
                // the address is shown rather than a name.
                tempContact.Email1DisplayName = pEmailAddress;

                EwsService.CreateItem(tempContact);
            }
            catch (Independentsoft.Exchange.ServiceRequestException)
            {
                // Every ServiceRequestException, ErrorIrresolvableConflict among them, is reported
                // as ContactCreationFailed.
                CurrentServiceResult.EwsContactState = ZalvoRa.ServiceResults.ContactState.ContactCreationFailed;
                return CurrentServiceResult;
            }
            // The same CurrentServiceResult instance is reused across calls, and only its contact
            // state is overwritten here.
            CurrentServiceResult.EwsContactState = ZalvoRa.ServiceResults.ContactState.ContactCreationSuccessful;

            return CurrentServiceResult;
        }

        #endregion
    }
}
