using System;

namespace ZalvoRa.ServiceResults
{
    /// <summary>
    /// Interface class for the EwsContactServiceResult series of classes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("2A816452-D114-4AC8-B6BD-FBE3AFD55B81")]
    public interface IEwsContactServiceResult : IEwsServiceResult
    {
        /// <summary>
        /// The state value of the object.
        /// </summary>
        ContactState EwsContactState { get; set; }
    }

    /// <summary>
    /// Enum containing the different states which are used by the EwsContactServiceResult series of classes.
    /// </summary>
    [System.Runtime.InteropServices.Guid("2BB893FB-FBA3-4D93-BFAF-FFBD4FD76A34")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum ContactState
    {
        /// <summary>
        /// Contact has been created successfully
        /// </summary>
        ContactCreationSuccessful = 1,
        /// <summary>
        /// Contact could not be created
        /// </summary>
        ContactCreationFailed = 2
    }
}
