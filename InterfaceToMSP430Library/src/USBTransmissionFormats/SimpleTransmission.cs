/*
 * Builds and recognises the simple transmission format, ending its messages with =/. It matches
 * the extended format member for member except for that terminator and the format name Process
 * sets before handing the string to BasicProcess.
 */
using CoreLibrary.NumberFormats;

namespace InterfaceToMSP430Library.USBTransmissionFormats
{
    public class SimpleTransmission : USBTransmissionFormat
    {
        public SimpleTransmission(DeciVal_2Bit phyID, HexVal_2Byte registerAddress, HexVal_2Byte writeVal = null) : base(phyID, registerAddress, writeVal)
        {
            endOfMessageSequence = "=/";
        }
        public SimpleTransmission(DeciVal_2Bit phyID) : base(phyID)
        {
            endOfMessageSequence = "=/";
        }

        public override USBTransmissionFormat Process(string possibleUSBTransmissionFormat)
        {
            _formatName = "Simple Transmission";
            return BasicProcess(possibleUSBTransmissionFormat);
        }

        protected override void GenerateTransmissionMessage()
        {
            _transmissionMessage = _activePHYID.DeciVal + _registerAddress + _writeVal + endOfMessageSequence;
        }
    }
}
