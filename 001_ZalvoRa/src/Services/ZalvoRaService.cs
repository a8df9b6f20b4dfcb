using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Independentsoft.Exchange;
using ZalvoRa.ServiceResults;
using Jam.ActiveDirectory;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace ZalvoRa.Services
{
    /// <summary>
    /// Implements <see cref="IZalvoRaService"/>. Use this class to set up an Ews-Service which can be
    /// used to access your exchange-server via web-services.
    /// </summary>
    [Guid("16442D14-3211-4165-A629-6444CAA6F885")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IZalvoRaService))]
    public class ZalvoRaService : IZalvoRaService
    {
        /// <summary>
        /// The Ews-Service.
        /// </summary>
        private Service m_Service;

        /// <summary>
        /// The exchange URL, where the exchange-webservice is found.
        /// </summary>
        private string m_ExchangeUrl;

        /// <summary>
        /// The emailAddresses of the AD-Users.
        /// </summary>
        private Collection<string> m_AdMailboxes;

        /// <summary>
        /// The CurrentServiceResult of the Ews-Service.
        /// </summary>
        private EwsServiceResult m_CurrentServiceResult;

        /// <summary>
        /// The flag, which shows, if the Ews-Service was initialized.
        /// </summary>
        private bool m_Initialized;

        /// <summary>
        /// Gets or sets the EWS service instance (default is <value>null</value> - to intialize call method <see cref="InitializeService()" />).
        /// </summary>
        public Service EwsService
        {
            get
            {
                // Reading this property can start a full initialization, including autodiscover
                // and a credential check against the server.
                if (m_Service == null)
                {
                    InitializeService();
                }
                return m_Service;
            }
            private set { m_Service = value; }
        }

        /// <summary>
        /// Gets or sets the URL of the Exchange service (default is <value>null</value>)
        /// </summary>
        public string ExchangeUrl
        {
            get
            {
                // A null or empty URL triggers autodiscover on read, which needs EmailAddress,
                // Username and Password to be set first.
                if (string.IsNullOrEmpty(m_ExchangeUrl))
                {
                    AutodiscoverExchangeUrl();
                }
                return m_ExchangeUrl;
            }
            set { m_ExchangeUrl = value; }
        }

        /// <summary>
        /// Holds all Mailboxes, which were found in the AD of the company
        /// </summary>
        public Collection<string> AdMailboxes
        {
            get
            {
                if (m_AdMailboxes == null)
                {
                    // The directory is queried only once; later reads return the cached collection
                    // until it is replaced.
                    m_AdMailboxes = ADUtils.AllMailboxes;
                }
                return m_AdMailboxes;
            }
            set { m_AdMailboxes = value; }
        }

        /// <summary>
        /// The EmailAddress of the active User of the Ews-Service
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The Username of the active User of the Ews-Service
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The Password of the active User of the Ews-Service
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="EwsServiceResult"/> with the last performed set method (<see cref="EwsService"/> or <see cref="ExchangeUrl"/>).
        /// </summary>
        public EwsServiceResult CurrentServiceResult
        {
            // Created on first read, so callers never get null; every operation writes its state
            // into this shared object.
            get { return m_CurrentServiceResult ?? (m_CurrentServiceResult = new EwsServiceResult()); }
            set { m_CurrentServiceResult = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized
        {
            get
            {
                // Reading this flag also overwrites EwsServiceState, so a check can replace the
                // state left by the previous operation.
                CurrentServiceResult.EwsServiceState = m_Initialized
                                                         ? ServiceState.ServiceInitializedSuccesfully
                                                         : ServiceState.ServiceNotInitialized;
                return m_Initialized;
            }
            private set { m_Initialized = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance [is last operation finished].
        /// </summary>
        /// <value><c>true</c> if [is last operation finished]; otherwise, <c>false</c>.</value>
        public bool IsLastOperationFinished { get; set; }

        /// <summary>
        /// Set up a new instance of the <see cref="ZalvoRaService"/> class. Use this instance to
        /// access the webservice of your exchange-server.
        /// </summary>
        public ZalvoRaService()
        {
            IsInitialized = false;
        }

        /// <summary>
        /// Initializes the service.
        /// </summary>
        public EwsServiceResult InitializeService()
        {
            // A second call does not reconnect; it only reports ServiceAlreadyInitialized.
            if (IsInitialized)
            {
                CurrentServiceResult.EwsServiceState = ServiceState.ServiceAlreadyInitialized;
                return CurrentServiceResult;
            }
            // Reading ExchangeUrl here may run autodiscover, which sets EwsServiceState before the
            // remaining checks run.
            if (string.IsNullOrEmpty(ExchangeUrl))
            {
                CurrentServiceResult.EwsUserInformationState = UserInformationState.NoExchangeUrlEntered;
                return CurrentServiceResult;
            }
            if (string.IsNullOrEmpty(EmailAddress))
            {
                CurrentServiceResult.EwsUserInformationState = UserInformationState.NoEmailAddressEntered;
                return CurrentServiceResult ;
            }
            if (string.IsNullOrEmpty(Username))
            {
                CurrentServiceResult.EwsUserInformationState = UserInformationState.NoUsernameEntered;
                return CurrentServiceResult;
            }
            if (string.IsNullOrEmpty(Password))
            {
                CurrentServiceResult.EwsUserInformationState = UserInformationState.NoPasswordEntered;
                return CurrentServiceResult;
            }

            // The overload replaces CurrentServiceResult only when it hands back a different
            // object; otherwise the same shared instance is kept.
            CurrentServiceResult = InitializeService(ExchangeUrl, EmailAddress, Username, Password);
            return CurrentServiceResult;
        }

        public EwsServiceResult InitializeService(string pExchangeUrl, string pEmailAddress, string pUsername,
                                                  string pPassword)
        {
            try
            {
                ICredentials credential;
                // Only when both username and password are empty is the process identity used; one
                // empty value still builds a NetworkCredential.
                if (string.IsNullOrEmpty(pUsername) && string.IsNullOrEmpty(pPassword))
                {
                    credential = CredentialCache.DefaultCredentials;
                }
                else
                {
                    credential = new NetworkCredential(pUsername, pPassword);
                }

                EwsService = new Service(pExchangeUrl, credential);
                // Timeout is in milliseconds, so 5000 gives each request five seconds.
                EwsService.Timeout = 5000;
                ExchangeUrl = pExchangeUrl;
                EwsService.Url = pExchangeUrl;
                EmailAddress = pEmailAddress;
                Username = pUsername;
                Password = pPassword;

                // A successful Inbox read is the only evidence of valid credentials; any other
                // outcome disconnects.
                if (CheckUserCredentials().EwsUserInformationState == UserInformationState.CredentialsAreValid)
                {
                    IsInitialized = true;
                    CurrentServiceResult.EwsServiceState = ServiceState.ServiceInitializedSuccesfully;
                    return CurrentServiceResult;
                }

                // Dropping the Service makes the next EwsService read start initialization again.
                DisconnectService();
                IsInitialized = false;
                CurrentServiceResult.EwsServiceState = ServiceState.ServiceNotInitialized;
            }
            catch
            {
                // Any exception, including a bad URL, ends here without a disconnect, so an
                // already-built Service instance may remain set.
                CurrentServiceResult.EwsServiceState = ServiceState.ServiceInitializationFailed;
            }
            return CurrentServiceResult;
        }

        /// <summary>
        /// Used to check if the entered credentials are valid
        /// </summary>
        /// <returns>EwsServiceResult - to get the result which occured</returns>
        public EwsServiceResult CheckUserCredentials()
        {
            try
            {
                // Reading the Inbox serves as a login test; any exception, network errors
                // included, is reported as CredentialsNotValid.
                EwsService.GetFolder(StandardFolder.Inbox);
                CurrentServiceResult.EwsUserInformationState = UserInformationState.CredentialsAreValid;
            }
            catch (Exception)
            {
                CurrentServiceResult.EwsUserInformationState = UserInformationState.CredentialsNotValid;
            }
            return CurrentServiceResult;
        }

        /// <summary>
        /// Disconnects the exchange service.
        /// </summary>
        public EwsServiceResult DisconnectService()
        {
            // After this the next EwsService read runs InitializeService again.
            EwsService = null;
            IsInitialized = false;
            CurrentServiceResult.EwsServiceState = ServiceState.ServiceDisconnected;

            return CurrentServiceResult;
        }

        public EwsServiceResult AutodiscoverExchangeUrl()
        {
            try
            {
                var service = new ExchangeService();

                // Autodiscover starts from the user's address and credentials, so EmailAddress,
                // Username and Password must be set before the call.
                service.Credentials = new WebCredentials(Username, Password);

                service.Timeout = 5000;
                service.AutodiscoverUrl(EmailAddress);
                // Setting the URL through the property means a failure leaves the previous value
                // in place.
                ExchangeUrl = service.Url.ToString();

                CurrentServiceResult.EwsServiceState = ServiceState.AutodiscoverSucceeded;
            }
            catch
            {
                CurrentServiceResult.EwsServiceState = ServiceState.AutodiscoverFailed;
            }
            return CurrentServiceResult;
        }

        /// <summary>
        /// Gets the supported exchange versions.
        /// </summary>
        public List<string> GetSupportedExchangeVersions()
        {
            var exchangeVersions = new List<string>();

            try
            {
                var service = new AutodiscoverService { Credentials = new WebCredentials(Username, Password) };

                // Get Supported Versions
                GetUserSettingsResponse response = service.GetUserSettings(EmailAddress,
                                                                           UserSettingName.SupportedVersions);

                // Split to Comma-Seperated
                if (response.Settings.Count > 0)
                {
                    // Remove spaces and underscores
                    var stripWhitespace = Regex.Replace(response.Settings[UserSettingName.SupportedVersions].ToString(), "[_ ]", "");
                    // For example, "Exchange2007_SP1, Exchange2010" becomes the entries
                    // "Exchange2007SP1" and "Exchange2010".
                    exchangeVersions = stripWhitespace.Split(',').ToList();
                }
                CurrentServiceResult.EwsServiceState = ServiceState.GettingSupportedServerVersionsSucceeded;
            }
            catch
            {
                CurrentServiceResult.EwsServiceState = ServiceState.CouldNotGetSupportedServerVersions;
            }
            // An empty list means either a failure or no setting returned; EwsServiceState tells
            // the two apart.
            return exchangeVersions;
        }

        public void ResetAdMailboxes()
        {
            // The cached collection is dropped, so the next read of AdMailboxes queries the
            // directory again.
            AdMailboxes = null;
        }

        public void ResetLastOperationState()
        {
            IsLastOperationFinished = false;
        }
    }
}
