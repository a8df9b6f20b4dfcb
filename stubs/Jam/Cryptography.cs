// Stand-in for the maker's Jam.Security.Cryptography: the certificates of the current user's personal store.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Jam.Security.Cryptography
{
    /// <summary>
    /// What COM callers get back for a certificate.
    /// </summary>
    [ComVisible(true)]
    public interface IX509Certificate2DataSourceAdapter
    {
        string SerialNumber { get; }
        bool SmimeSupported { get; }
    }

    /// <summary>
    /// A certificate that tells whether it may be used for S/MIME.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class X509Certificate2DataSourceAdapter : X509Certificate2, IX509Certificate2DataSourceAdapter
    {
        private const string SecureEmailOid = "1.3.6.1.5.5.7.3.4";

        public X509Certificate2DataSourceAdapter(X509Certificate2 certificate)
            : base(certificate)
        {
        }

        /// <summary>
        /// True when the enhanced key usage extension holds secure e-mail.
        /// </summary>
        public bool SmimeSupported
        {
            get
            {
                foreach (X509Extension ext in Extensions) {
                    X509EnhancedKeyUsageExtension eku = ext as X509EnhancedKeyUsageExtension;
                    if (eku == null) {
                        continue;
                    }
                    foreach (System.Security.Cryptography.Oid oid in eku.EnhancedKeyUsages) {
                        if (oid.Value == SecureEmailOid) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// The certificates of the current user's personal store, read when the list is made.
    /// </summary>
    public class CertificateList : List<X509Certificate2DataSourceAdapter>
    {
        public CertificateList()
        {
            foreach (X509Certificate2 cert in CertificateUtils.OpenPersonalStore()) {
                Add(new X509Certificate2DataSourceAdapter(cert));
            }
        }
    }

    public static class CertificateUtils
    {
        /// <summary>
        /// The first certificate of the current user's personal store that matches, or null.
        /// </summary>
        public static X509Certificate2 FindCertificate(X509FindType findType, string findValue)
        {
            X509Certificate2Collection found = OpenPersonalStore().Find(findType, findValue, false);
            return found.Count > 0 ? found[0] : null;
        }

        internal static X509Certificate2Collection OpenPersonalStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try {
                // A copy: closing the store empties its own collection.
                return new X509Certificate2Collection(store.Certificates);
            } finally {
                store.Close();
            }
        }
    }
}
