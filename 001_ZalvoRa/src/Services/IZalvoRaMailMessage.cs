using Independentsoft.Exchange;
using System;
using System.Linq;

namespace ZalvoRa.Services
{
    /// <summary>
    /// Interface for the ZalvoRaMailMessage.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("6A191E92-3285-42B4-A1B2-1CF2D63824A9")]
    public interface IZalvoRaMailMessage
    {
        /// <summary>
        /// Adds a sender to the message
        /// </summary>
        /// <param name="pRecipient">The email address of the sender</param>
        void AddSender(string pRecipient);

        /// <summary>
        /// Adds a From field to the message
        /// </summary>
        /// <param name="pRecipient">The email address of the from field</param>
        void AddFrom(string pRecipient);

        /// <summary>
        /// Adds a cc receipient to the message
        /// </summary>
        /// <param name="pRecipient">The email address of the cc recipient</param>
        void AddCcRecipient(string pRecipient);

        /// <summary>
        /// Adds a bcc receipient to the message
        /// </summary>
        /// <param name="pRecipient">The email address of the bcc recipient</param>
        void AddBccRecipient(string pRecipient);

        /// <summary>
        /// Adds a main receipient to the message
        /// </summary>
        /// <param name="pRecipient">The email address of the main recipient</param>
        void AddRecipient(string pRecipient);

        /// <summary>
        /// Adds a new header entry to the message.
        /// </summary>
        /// <param name="pName">The name of the new header field entry</param>
        /// <param name="pValue">The value of the new header field entry.</param>
        void AddHeaderEntry(string pName, string pValue);
    }
}
