// Self-signed certificates for this example and for LumisoftSendMail.Tests, made with BouncyCastle
// because Mono's CertificateRequest throws PlatformNotSupportedException.
using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace LumisoftSendMailExample
{
    internal static class SelfSignedCertificate
    {
        // The enhanced key usage holds the one given purpose; the serial holds hex letters (0x7A...), so that case matters.
        internal static X509Certificate2 Make(string subject, KeyPurposeID purpose)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            byte[] serial = Guid.NewGuid().ToByteArray();
            serial[0] = 0x7A;
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(1, serial));
            gen.SetIssuerDN(new X509Name(subject));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(30));
            gen.SetPublicKey(pair.Public);
            gen.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(purpose));
            return new X509Certificate2(gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private)).GetEncoded());
        }
    }
}
