using System;
using System.Runtime.InteropServices;
using ZalvoRa.ServiceResults;

namespace LumisoftSendMail
{
    [Guid("30D96A1B-B2B0-428F-994F-003B6E7EBBB7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISMTPResult))]
    [ComVisibleAttribute(true)]
    public class SMTPResult : ISMTPResult
    {
        /// <summary>
        /// Result object handed back to COM callers describing each stage of a send.
        /// </summary>
        public ConnectState ConnectionState { get; set; }
        public SendState SendingState { get; set; }
        public EncryptionState EncryptState { get; set; }
        public CertificateState CertificateionState { get; set; }
        public string Message { get; set; }
    }
}
