/*
 * Base result handed to COM clients. It holds a service state, a user-information state and a
 * free-text message, and subclasses add contact or send states.
 */
using System.Runtime.InteropServices;
using ZalvoRa.Services;

namespace ZalvoRa.ServiceResults
{
    [ComDefaultInterface(typeof(IEwsServiceResult))]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("09224017-C4A3-4F21-8DB2-F4E238854C67")]
    public class EwsServiceResult : IEwsServiceResult
    {
        public ServiceState EwsServiceState { get; set; }
        public UserInformationState EwsUserInformationState { get; set; }

        public string Message { get; set; }
    }
}
