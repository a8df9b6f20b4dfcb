namespace ZalvoRa.ServiceResults
{
    /// <summary>
    /// Interface for the generic EwsServiceResult class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("29482581-FC5F-4CDB-8BFF-EF0D519ED7E1")]
    public interface IEwsServiceResult
    {
        /// <summary>
        /// The service state of an IEwsServiceResult
        /// </summary>
        ServiceState EwsServiceState { get; }
        /// <summary>
        /// The user information state of an IEwsServiceResult
        /// </summary>
        UserInformationState EwsUserInformationState { get; }
        /// <summary>
        /// The message of an IEwsServiceResult
        /// </summary>
        string Message { get; set; }
    }

    /// <summary>
    /// Enum containing the different variations of the EwsService state, encapsulated in an EwsServiceResult
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("C4C30F6F-02BD-44AE-91C4-7CAC45AC2B42")]
    public enum ServiceState
    {
        #region CommonServiceMethodStates
        /// <summary>
        /// Service has already been initialized previously.
        /// </summary>
        ServiceAlreadyInitialized,

        /// <summary>
        /// Service has been initialized successfully
        /// </summary>
        ServiceInitializedSuccesfully,
        /// <summary>
        /// Service could not be initialized
        /// </summary>
        ServiceInitializationFailed,
        /// <summary>
        /// Service has not been initialized yet
        /// </summary>
        ServiceNotInitialized,
        /// <summary>
        /// Service has been disconnected
        /// </summary>
        ServiceDisconnected,
        /// <summary>
        /// Exchange mailbox could not been authorized due to wrong user data.
        /// </summary>
        ServiceNotAuthorized,

        /// <summary>
        /// The exchange URL has been set successfully by autodiscover.
        /// </summary>
        AutodiscoverSucceeded,
        /// <summary>
        /// The EWS URL could not been set by autodiscover.
        /// </summary>
        AutodiscoverFailed,

        ///<summary>
        /// Retrieving the supported exchange server versions was successful.
        /// </summary>
        GettingSupportedServerVersionsSucceeded,
        ///<summary>
        /// Retrieving the supported exchange server vesions failed.
        /// </summary>
        CouldNotGetSupportedServerVersions,
        #endregion
    }

    /// <summary>
    /// Enum containing the different user Information states.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("0D9C16FA-715A-479B-89A4-DC14FBE6EE2E")]
    public enum UserInformationState
    {
        /// <summary>
        /// The exchange url is null or empty
        /// </summary>
        NoExchangeUrlEntered,
        /// <summary>
        /// The email address field is null or empty
        /// </summary>
        NoEmailAddressEntered,
        /// <summary>
        /// The username field is null or empty
        /// </summary>
        NoUsernameEntered,
        /// <summary>
        /// The password field is null or empty. This does not mean that a password is required, simply that this field is null or empty at that time.
        /// </summary>
        NoPasswordEntered,
        /// <summary>
        /// The credentials entered are not valid and could not be used for authorized access.
        /// </summary>
        CredentialsNotValid,
        /// <summary>
        /// The credentials entered are valid and can be used for authorized access
        /// </summary>
        CredentialsAreValid
    }
}
