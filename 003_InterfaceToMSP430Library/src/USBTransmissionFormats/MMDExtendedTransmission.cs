using CoreLibrary.NumberFormats;
using System;

namespace InterfaceToMSP430Library.USBTransmissionFormats
{
    /// <summary>
    /// Register access that also carries an MMD byte; messages end in "^/".
    /// </summary>
    public class MMDExtendedTransmission : USBTransmissionFormat
    {
        private string _mmd;

        public MMDExtendedTransmission(DeciVal_2Bit phyID, HexVal_1Byte mmd, HexVal_2Byte registerAddress, HexVal_2Byte writeVal = null) : base(phyID, registerAddress, writeVal)
        {
            _mmd = mmd.HexVal;
            endOfMessageSequence = "^/";
        }
        public MMDExtendedTransmission(DeciVal_2Bit phyID) : base(phyID)
        {
            endOfMessageSequence = "^/";
        }

        public override USBTransmissionFormat Process(string possibleUSBTransmissionFormat)
        {
            _formatName = "MMD Extended Transmission";

            if (possibleUSBTransmissionFormat.Contains(endOfMessageSequence))
            {
                // Only the lengths 6 and 10 are accepted, the longer one carrying a write value.
                if (possibleUSBTransmissionFormat.Length != 6 && possibleUSBTransmissionFormat.Length != 10)
                    throw new ArgumentException("The " + _formatName + " Command needs to have 4 signs or 8, if a write value is included.");

                string[] extractedString;

                // Fields start at 0 and 3, leaving one character between PHY id and register
                // address; the substring from 3 with length 4 needs at least 7 characters.
                if(possibleUSBTransmissionFormat.Length == 6)
                    extractedString = new string[] { possibleUSBTransmissionFormat.Substring(0, 2), 
                                                     possibleUSBTransmissionFormat.Substring(3, 4) };
                else
                    extractedString = new string[] { possibleUSBTransmissionFormat.Substring(0, 2), 
                                                     possibleUSBTransmissionFormat.Substring(3, 4),
                                                     possibleUSBTransmissionFormat.Substring(7, 4)};

                if (extractedString.Length == 3)
                    _writeVal = new HexVal_2Byte(extractedString[2]).HexVal;
                else
                    _writeVal = "";
                   
                _registerAddress = new HexVal_2Byte(extractedString[1]).HexVal;
                _activePHYID = new DeciVal_2Bit(extractedString[0]);
                this.GenerateTransmissionMessage();
                
                return this;
            }
            else
            {
                // Hands the string on to the next format when it lacks this terminator.
                if (nextFormat != null)
                    return nextFormat.Process(possibleUSBTransmissionFormat);
                else
                    throw new ArgumentException("Chain of responsibillity for detecting the USBTransmissionformat is not closed.");
            }
        }

        protected override void GenerateTransmissionMessage()
        {
            // MMD sits between PHY id and register address in the outgoing message.
            _transmissionMessage = _activePHYID.DeciVal + _mmd + _registerAddress + _writeVal + endOfMessageSequence;
        }
    }
}
