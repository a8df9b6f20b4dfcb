/*
 * Extends the shared service result with a contact state. COM clients reach it only through its
 * interface, because ClassInterfaceType.None generates no class interface.
 */
using System.Runtime.InteropServices;
using ZalvoRa.Services;

namespace ZalvoRa.ServiceResults
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof (IEwsContactServiceResult))]
    [Guid("FF9D5B2D-EB13-4A4B-8720-6EFCD0593125")]
    public class EwsContactServiceResult : EwsServiceResult, IEwsContactServiceResult
    {
        public ContactState EwsContactState { get; set; }
    }
}
