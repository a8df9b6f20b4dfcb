using System;
using System.Security.Cryptography.X509Certificates;
using LumisoftSendMail;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace LumisoftSendMail.Tests
{
    // Each test puts one S/MIME and one TLS-server certificate into the current user's store and removes them again.
    public class SmimeCertManagerTests : IDisposable
    {
        private readonly int m_CountBefore = new SmimeCertManager().GetCertCunt();
        private readonly X509Certificate2 m_Smime = MakeCertificate(KeyPurposeID.id_kp_emailProtection);
        private readonly X509Certificate2 m_Plain = MakeCertificate(KeyPurposeID.id_kp_serverAuth);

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

        // Self-signed, with a serial that holds hex letters (0x7A...), so that case matters.
        private static X509Certificate2 MakeCertificate(KeyPurposeID purpose)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            byte[] serial = Guid.NewGuid().ToByteArray();
            serial[0] = 0x7A;
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(1, serial));
            gen.SetIssuerDN(new X509Name("CN=LumisoftSendMail.Tests"));
            gen.SetSubjectDN(new X509Name("CN=LumisoftSendMail.Tests"));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            gen.SetPublicKey(pair.Public);
            gen.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(purpose));
            return new X509Certificate2(gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private)).GetEncoded());
        }
    }
}
