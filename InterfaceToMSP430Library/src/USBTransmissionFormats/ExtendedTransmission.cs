using CoreLibrary.NumberFormats;

namespace InterfaceToMSP430Library.USBTransmissionFormats
{
    public class ExtendedTransmission : USBTransmissionFormat
    {
        public ExtendedTransmission(DeciVal_2Bit phyID, HexVal_2Byte registerAddress, HexVal_2Byte writeVal = null) : base(phyID, registerAddress, writeVal)
        {
            endOfMessageSequence = "*/";
        }
        public ExtendedTransmission(DeciVal_2Bit activePHY): base(activePHY)
        {
            endOfMessageSequence = "*/";
        }

        public override USBTransmissionFormat Process(string possibleUSBTransmissionFormat)
        {
            _formatName = "Extended Transmission";
            return BasicProcess(possibleUSBTransmissionFormat);
        }

        protected override void GenerateTransmissionMessage()
        {
            // PHY id, register address, optional write value and terminator are concatenated
            // without separators.
            _transmissionMessage = _activePHYID.DeciVal + _registerAddress + _writeVal + endOfMessageSequence;
        }
    }
}
