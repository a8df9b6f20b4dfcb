/*
 * Exposes a CertificateList to COM through ISmimeCertManager for counting, finding and
 * interactively choosing or inspecting certificates. The list is created in the constructor and
 * shared by every method, each of which walks it from the start. All but the details dialog ignore
 * entries whose SmimeSupported is false, and the selection dialog also drops entries that fail
 * Verify.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Jam.Security.Cryptography;
using System.Runtime.InteropServices;

namespace LumisoftSendMail
{
    //
    // 証明クラス
    //
    [Guid("A2AC2C7E-438C-48F7-A01D-9BB855139FF9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISmimeCertManager))]
    [ComVisible(true)]
    public class SmimeCertManager : ISmimeCertManager
    {
        private CertificateList m_CertList;

        public SmimeCertManager()
        {
            m_CertList = new CertificateList();
        }

        /// <summary>
        /// Counts only entries whose SmimeSupported is true, so an empty list yields 0.
        /// </summary>
        public int GetCertCunt()
        {
            int count = 0;

            foreach (X509Certificate2DataSourceAdapter cert in m_CertList) {
                if (cert.SmimeSupported) {
                    count++;
                }
            }
            return count;
        }

        //
        // [返り値]
        // 証明証オブジェクト
        //
        public IX509Certificate2DataSourceAdapter GetCertificateBySerialnumber(string pSerialNumber)
        {
            // Serial numbers are compared with ordinal string equality, so differences in case or
            // spacing prevent a match. The first S/MIME-capable match is returned, or null if
            // there is none.
            foreach (X509Certificate2DataSourceAdapter cert in m_CertList) {
                if (cert.SmimeSupported) {
                    if (cert.SerialNumber == pSerialNumber) {
                        return cert;
                    }
                }
            }
            return null;
        }

        public IX509Certificate2DataSourceAdapter ShowCertificateSelectionDialog(string pTitle, string pMessage)
        {
            X509Certificate2Collection oContainer;

            oContainer = new X509Certificate2Collection();
            foreach (X509Certificate2DataSourceAdapter cert in m_CertList) {
                if (cert.SmimeSupported) {
                    // The dialog needs X509Certificate2 objects, so the certificate is looked up
                    // by serial number, and it is added only if the entry passes Verify.
                    X509Certificate2 found = CertificateUtils.FindCertificate(X509FindType.FindBySerialNumber, cert.SerialNumber);
                    if (cert.Verify()) {
                        oContainer.Add(found);
                    }
                }
            }

            // SingleSelection lets the user pick at most one certificate. An empty result, such as
            // when nothing is chosen, leads to a null return below.
            oContainer = System.Security.Cryptography.X509Certificates.X509Certificate2UI.SelectFromCollection(oContainer, pTitle, pMessage, X509SelectionFlag.SingleSelection);
            if (oContainer.Count > 0) {
                return new X509Certificate2DataSourceAdapter(oContainer[0]);
            }
            return null;
        }

        // 証明証詳細ダイアログ表示
        public void ShowCertificateDetailsDialog(string pSerial)
        {
            foreach (X509Certificate2DataSourceAdapter cert in m_CertList) {
                if (cert.SerialNumber == pSerial) {
                    // Unlike the other methods, this does not check SmimeSupported. It also keeps
                    // looping after a match, so each entry with the same serial opens its own
                    // dialog.
                    X509Certificate2UI.DisplayCertificate(cert);
                }
            }
        }
    }
}
