/*
 * Declares a COM-visible exception that only passes a caller-supplied message on to the base
 * Exception.
 */
using System;
using System.Runtime.InteropServices;

namespace LumisoftSendMail
{
    [Guid("463E219F-FF5E-4925-98CB-2862B423357B")]
    [ComVisibleAttribute(true)]
    class SMTPException : Exception
    {
        public SMTPException(string pMessage)
            : base(pMessage)
        {
        }
    }
}
