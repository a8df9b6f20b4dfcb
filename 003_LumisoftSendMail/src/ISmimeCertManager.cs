/*
 * COM-visible contract under a fixed GUID: count certificates, look one up by serial number as an
 * IX509Certificate2DataSourceAdapter, and show selection or details dialogs.
 */
using System.Runtime.InteropServices;
using Jam.Security.Cryptography;

namespace LumisoftSendMail
{
    /// <summary>
    /// COM interface of SmimeCertManager.
    /// </summary>
    [Guid("D1E69D6F-DA2A-4C89-B87E-36C91BE7DEB0")]
    [ComVisible(true)]
    public interface ISmimeCertManager
    {
        int GetCertCunt();
        IX509Certificate2DataSourceAdapter GetCertificateBySerialnumber(string pSerialNumber);
        IX509Certificate2DataSourceAdapter ShowCertificateSelectionDialog(string pTitle, string pMessage);
        void ShowCertificateDetailsDialog(string pSerial);
    }
}
