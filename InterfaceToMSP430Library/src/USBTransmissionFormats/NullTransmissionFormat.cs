/*
 * A transmission format that accepts nothing. Process rejects every string with ArgumentException,
 * it cannot build a message, and SetNext throws, so nothing can be chained after it.
 */
using System;

namespace InterfaceToMSP430Library.USBTransmissionFormats
{
    public class NullTransmissionFormat : USBTransmissionFormat
    {
        public NullTransmissionFormat()
        {
        }

        public override USBTransmissionFormat Process(string possibleUSBTransmissionFormat)
        {
            throw new ArgumentException("String could not be identified as a USBTransmissionFormat");
        }

        protected override void GenerateTransmissionMessage()
        {
            throw new NotSupportedException();
        }

        public override void SetNext(USBTransmissionFormatChain next)
        {
            throw new NotSupportedException();
        }
    }
}
