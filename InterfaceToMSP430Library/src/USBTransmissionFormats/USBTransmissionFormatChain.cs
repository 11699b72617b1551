/*
 * Declares a link with a settable next link and a Process method that turns a string into a
 * USBTransmissionFormat.
 */
namespace InterfaceToMSP430Library.USBTransmissionFormats
{
    public interface USBTransmissionFormatChain
    {
        void SetNext(USBTransmissionFormatChain next);
        USBTransmissionFormat Process(string possibleUSBTransmissionFormat);
    }
}
