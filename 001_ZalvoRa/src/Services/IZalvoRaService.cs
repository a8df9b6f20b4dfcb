using ZalvoRa.ServiceResults;
using Independentsoft.Exchange;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZalvoRa.Services
{
    /// <summary>
    /// This is the COM Interface for the ZalvoRa service class. It contains the common interface methods
    /// between mail and contact exchange service.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("39A188C4-4386-44E1-B752-16E2603F0BBD")]
    public interface IZalvoRaService
    {
        /// <summary>
        /// Holds the current service instance.
        /// </summary>
        Service EwsService { get; }
        /// <summary>
        /// Gets or sets the exchange URL for the particular service instance.
        /// </summary>
        string ExchangeUrl { get; set; }
        /// <summary>
        /// Gets or sets additional mailboxes which have access to the original mailbox.
        /// </summary>
        Collection<string> AdMailboxes { get; set; }
        /// <summary>
        /// Gets or sets the email address for a particular service instance.
        /// </summary>
        string EmailAddress { get; set; }
        /// <summary>
        /// Gets or sets the username which is used for accessing the MsExchange server.
        /// </summary>
        string Username { get; set; }
        /// <summary>
        /// Gets or sets the user password which is used for accessing the MsExchange server.
        /// </summary>
        string Password { get; set; }
        /// <summary>
        /// Holds the current EwsService result instance.
        /// </summary>
        EwsServiceResult CurrentServiceResult { get; set; }
        /// <summary>
        /// Holds information about last operation state.
        /// </summary>
        bool IsLastOperationFinished { get; set; }

        /// <summary>
        /// Initializes the ZalvoRaService instance with a MsExchange Server URL, username, password and email address for the information object.
        /// </summary>
        /// <returns>Returns an EwsServiceResult with corresponding result</returns>
        EwsServiceResult InitializeService();
        /// <summary>
        /// Initializes the ZalvoRaService instance with a MsExchange Server URL, username, password and email address.
        /// </summary>
        /// <param name="pExchangeUrl">The URL string of the related MsExchange Server</param>
        /// <param name="pEmailAddress">Email address of the service instance</param>
        /// <param name="pUsername">Username which is used for authorized access to the MsExchange server</param>
        /// <param name="pPassword">User password which is used for authorized access to the MsExchange server</param>
        /// <returns>Returns an EwsServiceResult with corresponding result</returns>
        EwsServiceResult InitializeService(string pExchangeUrl, string pEmailAddress, string pUsername, string pPassword);
        /// <summary>
        /// Checks the user credentials.
        /// </summary>
        /// <returns>Returns an EwsServiceResult with corresponding result</returns>
        EwsServiceResult CheckUserCredentials();
        /// <summary>
        /// Disconnects a specific ZalvoRaService instance.
        /// </summary>
        /// <returns>Returns an EwsServiceResult with corresponding result</returns>
        EwsServiceResult DisconnectService();
        /// <summary>
        /// Initializes the related MsExchange Service URL by using Autodiscover.
        /// </summary>
        /// <returns>Returns an EwsServiceResult with corresponding result</returns>
        EwsServiceResult AutodiscoverExchangeUrl();
        /// <summary>
        /// Returns available EWS web service versions.
        /// </summary>
        /// <returns>
        /// Returns a list of versions.
        /// </returns>
        List<string> GetSupportedExchangeVersions();
        /// <summary>
        /// Resets ad mailboxes list.
        /// </summary>
        void ResetAdMailboxes();
        /// <summary>
        /// Resets done operation state.
        /// </summary>
        void ResetLastOperationState();

    }
}
