/*
 * Adds a send state to the shared service result. COM clients see it only through
 * IEwsMailServiceResult, as no class interface is generated.
 */
using System.Runtime.InteropServices;
using ZalvoRa.Services;

namespace ZalvoRa.ServiceResults
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IEwsMailServiceResult))]
    [Guid("AFE47CAA-797E-4798-9706-4C6656E1A90F")]
    [ComVisible(true)]
    public class EwsMailServiceResult : EwsServiceResult, IEwsMailServiceResult
    {
        public SendState EwsSendState { get; set; }
    }
}
