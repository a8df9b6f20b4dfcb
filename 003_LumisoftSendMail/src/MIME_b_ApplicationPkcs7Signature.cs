/*
 * Defines a MIME body whose content type is fixed to application/pkcs7-signature.
 */
using LumiSoft.Net.MIME;

namespace LumisoftSendMail
{
    class MIME_b_ApplicationPkcs7Signature : MIME_b_Application
    {
        public MIME_b_ApplicationPkcs7Signature()
            : base("application/pkcs7-signature")
        {
        }
    }
}
