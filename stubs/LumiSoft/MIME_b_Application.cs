// Stand-in for LumiSoft.Net's MIME_b_Application: an application/* MIME body that keeps its media type.
namespace LumiSoft.Net.MIME
{
    public class MIME_b_Application
    {
        public MIME_b_Application(string mediaType)
        {
            MediaType = mediaType;
        }

        /// <summary>
        /// The media type given to the constructor, e.g. "application/pkcs7-signature".
        /// </summary>
        public string MediaType { get; }
    }
}
