namespace ZalvoRa.ServiceResults
{
    /// <summary>
    /// Interface class for the EwsMailServiceResult series of classes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("7182012E-A4E4-4FC4-B758-72721B50F4FF")]
    public interface IEwsMailServiceResult : IEwsServiceResult
    {
        /// <summary>
        /// The state value of the object.
        /// </summary>
        SendState EwsSendState { get; set; }
    }

    /// <summary>
    /// Enum containing the different results from an sending operation
    /// </summary>
    [System.Runtime.InteropServices.Guid("B9992E7C-074B-4F68-BB9F-E0ABA5A44B25")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum SendState
    {
        /// <summary>
        /// At least one recipient of the different recipient fields is not valid
        /// </summary>
        InvalidRecipient,

        /// <summary>
        /// Mail has been sent successfully
        /// </summary>
        MailSentSuccessfully,
        /// <summary>
        /// Mail could not be sent due to exceptions
        /// </summary>
        MailCouldNotBeSent
    }
}
