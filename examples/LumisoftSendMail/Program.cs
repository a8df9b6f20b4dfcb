/*
 * Exercises SmimeCertManager against the current user's personal certificate store. It adds two
 * self-signed certificates, one for e-mail protection and one for server authentication, then
 * looks up each by serial number, together with a serial that matches neither. It also prints a
 * hand-filled ISMTPResult and removes both certificates again.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Jam.Security.Cryptography;
using LumisoftSendMail;
using Org.BouncyCastle.Asn1.X509;
using ZalvoRa.ServiceResults;

namespace LumisoftSendMailExample
{
    class Program
    {
        static void Main()
        {
            // The two certificates differ only in the key purpose passed in, so their
            // SmimeSupported values show how the manager treats a certificate without secure
            // e-mail.
            X509Certificate2 smime = SelfSignedCertificate.Make("CN=Example S/MIME", KeyPurposeID.id_kp_emailProtection);
            X509Certificate2 plain = SelfSignedCertificate.Make("CN=Example TLS server", KeyPurposeID.id_kp_serverAuth);
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // ReadWrite is needed for Add and Remove; the certificates stay in the user's store
            // only until the finally block.
            store.Open(OpenFlags.ReadWrite);
            store.Add(smime);
            store.Add(plain);
            try {
                ISmimeCertManager manager = new SmimeCertManager();
                Console.WriteLine("GetCertCunt: " + manager.GetCertCunt());
                Print("S/MIME certificate " + smime.SerialNumber, manager.GetCertificateBySerialnumber(smime.SerialNumber));
                Print("certificate without secure e-mail " + plain.SerialNumber, manager.GetCertificateBySerialnumber(plain.SerialNumber));
                // This serial belongs to neither certificate added above; Print writes "null" if
                // the lookup returns nothing.
                Print("unknown serial 0123", manager.GetCertificateBySerialnumber("0123"));

                ISMTPResult result = new SMTPResult();
                // Only SendingState and Message are set; the other three states print whatever
                // SMTPResult starts with.
                result.SendingState = SendState.MailSentSuccessfully;
                result.Message = "sent to 2 recipients";
                Console.WriteLine("ISMTPResult: ConnectionState={0} SendingState={1} EncryptState={2} CertificateionState={3} Message={4}",
                    result.ConnectionState, result.SendingState, result.EncryptState, result.CertificateionState, result.Message);
            } finally {
                store.Remove(smime);
                store.Remove(plain);
                store.Close();
            }
        }

        static void Print(string what, IX509Certificate2DataSourceAdapter cert)
        {
            // Subject is read through a cast to X509Certificate2, which throws
            // InvalidCastException if the returned object is not one.
            Console.WriteLine(what + ": " + (cert == null ? "null"
                : ((X509Certificate2)cert).Subject + ", serial " + cert.SerialNumber + ", S/MIME " + cert.SmimeSupported));
        }
    }
}
