/*
 * Checks that SmimeCertManager counts and finds by serial number only the certificates in the
 * current user's personal store that allow secure e-mail. xUnit builds a new instance for each
 * test, so the constructor adds a fresh pair of self-signed certificates with the same subject and
 * Dispose removes them. One certificate has the e-mail protection purpose and the other only
 * server authentication, so any difference in the results can come only from the key purpose.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using LumisoftSendMail;
using LumisoftSendMailExample;
using Org.BouncyCastle.Asn1.X509;
using Xunit;

namespace LumisoftSendMail.Tests
{
    // Each test puts one S/MIME and one TLS-server certificate into the current user's store and removes them again.
    public class SmimeCertManagerTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this count is taken before the
        /// test's certificates are added.
        /// </summary>
        private readonly int m_CountBefore = new SmimeCertManager().GetCertCunt();
        private readonly X509Certificate2 m_Smime = SelfSignedCertificate.Make("CN=LumisoftSendMail.Tests", KeyPurposeID.id_kp_emailProtection);
        private readonly X509Certificate2 m_Plain = SelfSignedCertificate.Make("CN=LumisoftSendMail.Tests", KeyPurposeID.id_kp_serverAuth);

        public SmimeCertManagerTests()
        {
            ChangeStore(store => { store.Add(m_Smime); store.Add(m_Plain); });
        }

        public void Dispose()
        {
            ChangeStore(store => { store.Remove(m_Smime); store.Remove(m_Plain); });
        }

        [Fact]
        public void GetCertCunt_CountsOnlySecureEmailCertificates()
        {
            // Exactly one more: the server-authentication certificate is in the store too but must
            // not be counted.
            Assert.Equal(m_CountBefore + 1, new SmimeCertManager().GetCertCunt());
        }

        [Fact]
        public void GetCertificateBySerialnumber_FindsSecureEmailCertificate()
        {
            var found = new SmimeCertManager().GetCertificateBySerialnumber(m_Smime.SerialNumber);
            Assert.Equal(m_Smime.Thumbprint, ((X509Certificate2)found).Thumbprint);
        }

        [Theory]
        [InlineData("without secure e-mail")]
        [InlineData("unknown")]
        [InlineData("lower case")]
        public void GetCertificateBySerialnumber_GivesNull(string which)
        {
            // The serial of the server-authentication certificate must give null even though it is
            // in the store. Prefixing "FF" gives a longer serial that matches no certificate. The
            // lower-case copy must give null too, so the lookup does not ignore case against the
            // upper-case hex of SerialNumber.
            string serial = which == "without secure e-mail" ? m_Plain.SerialNumber
                : which == "unknown" ? "FF" + m_Smime.SerialNumber
                : m_Smime.SerialNumber.ToLowerInvariant();
            Assert.Null(new SmimeCertManager().GetCertificateBySerialnumber(serial));
        }

        private static void ChangeStore(Action<X509Store> change)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            change(store);
            store.Close();
        }
    }
}
