/*
 * A public ArgumentException subtype that carries only an error message.
 */
using System;

namespace InterfaceToMSP430Library.Exceptions
{
    public class PortIsBussyException : ArgumentException
    {
        public PortIsBussyException(string errorMessage) : base(errorMessage)
        {
        }
    }
}
