/*
 * An ArgumentException subtype, visible only inside this assembly, that carries just a message.
 */
using System;

namespace InterfaceToMSP430Library.Exceptions
{
    class PortCouldNotBeOpenedException : ArgumentException
    {
        public PortCouldNotBeOpenedException(string message) : base(message)
        {
        }
    }
}
