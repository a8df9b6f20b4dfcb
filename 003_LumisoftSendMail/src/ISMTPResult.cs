using System.Runtime.InteropServices;
using ZalvoRa.ServiceResults;

namespace LumisoftSendMail
{
    /// <summary>
    /// COM interface of SMTPResult.
    /// </summary>
    [Guid("5C3D1846-8BA7-47C6-B98D-7F74EDD9AB40")]
    [ComVisible(true)]
    public interface ISMTPResult
    {
        ConnectState ConnectionState { get; set; }
        SendState SendingState { get; set; }
        EncryptionState EncryptState { get; set; }
        CertificateState CertificateionState { get; set; }
        string Message { get; set; }
    }

    /// <summary>
    /// State of the connection to the SMTP server.
    /// </summary>
    [Guid("FA0408AF-5F8F-4277-A202-DBE1C2C6DA99")]
    [ComVisible(true)]
    public enum ConnectState
    {
    }

    /// <summary>
    /// State of the encryption of a mail.
    /// </summary>
    [Guid("01FDD503-AAB1-439E-A841-7F4246198236")]
    [ComVisible(true)]
    public enum EncryptionState
    {
    }

    /// <summary>
    /// State of the certificate used for a mail.
    /// </summary>
    [Guid("41D72EA0-5967-4C8B-AD60-B11D9DEEF632")]
    [ComVisible(true)]
    public enum CertificateState
    {
    }
}
