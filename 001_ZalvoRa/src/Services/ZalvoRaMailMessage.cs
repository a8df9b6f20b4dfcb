using Independentsoft.Exchange;
using ZalvoRa.Services;

namespace ZalvoRa.Services
{
    /// <summary>
    /// Wraps the Independentsoft message so COM callers can fill recipients and headers with plain
    /// strings, one call per address.
    /// </summary>
    public class ZalvoRaMailMessage : Message, IZalvoRaMailMessage
    {
        #region IZalvoRaMailMessage Members

        /// <summary>
        /// Adds a sender to the message.
        /// </summary>
        public void AddSender(string pEmail)
        {
            // Sender and From each hold a single mailbox, so a second call replaces the first
            // address instead of adding to it.
            Sender = new Mailbox(pEmail);
        }

        /// <summary>
        /// Sets the From-address of the message.
        /// </summary>
        public void AddFrom(string pEmail)
        {
            From = new Mailbox(pEmail);
        }

        /// <summary>
        /// Adds a CC-Recipient to the message.
        /// </summary>
        public void AddCcRecipient(string pRecipient)
        {
            // Recipient lists are appended without a duplicate check; the same address added twice
            // appears twice.
            CcRecipients.Add(new Mailbox(pRecipient));
        }

        /// <summary>
        /// Adds a BCC-Recipient to the message.
        /// </summary>
        public void AddBccRecipient(string pRecipient)
        {
            BccRecipients.Add(new Mailbox(pRecipient));
        }

        /// <summary>
        /// Adds a To-Recipient to the message.
        /// </summary>
        public void AddRecipient(string pRecipient)
        {
            ToRecipients.Add(new Mailbox(pRecipient));
        }

        /// <summary>
        /// Adds an entry to the <see cref="InternetMessageHeader"/>-collection (message header)
        /// </summary>
        /// <param name="pName">Name of the Entry</param>
        /// <param name="pValue">Value of the Entry</param>
        public void AddHeaderEntry(string pName, string pValue)
        {
            // Headers are appended, so adding a name that already exists gives two entries rather
            // than replacing one.
            InternetMessageHeaders.Add(new InternetMessageHeader(pName, pValue));
        }

        #endregion
    }
}
