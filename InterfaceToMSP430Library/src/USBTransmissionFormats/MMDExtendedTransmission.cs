/*
 * Recognizes and builds register-access messages that carry an MMD byte. Process accepts a string
 * only if it contains the "^/" terminator, splits it by length into MMD, register address and an
 * optional write value, normalizes each part through the hex number types, and rebuilds the
 * outgoing message. Strings without the terminator are handed to the next format in the chain.
 */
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

        /// <summary>
        /// The MMD is kept as its hex string and the other fields go to the base constructor, so
        /// the message pieces are fixed at construction.
        /// </summary>
        public MMDExtendedTransmission(DeciVal_2Bit phyID, HexVal_1Byte mmd, HexVal_2Byte registerAddress, HexVal_2Byte writeVal = null) : base(phyID, registerAddress, writeVal)
        {
            _mmd = mmd.HexVal;
            endOfMessageSequence = "^/";
        }
        /// <summary>
        /// Leaves the MMD unset; the fields are filled only when Process parses a matching string.
        /// </summary>
        public MMDExtendedTransmission(DeciVal_2Bit phyID) : base(phyID)
        {
            endOfMessageSequence = "^/";
        }

        public override USBTransmissionFormat Process(string possibleUSBTransmissionFormat)
        {
            _formatName = "MMD Extended Transmission";

            if (possibleUSBTransmissionFormat.Contains(endOfMessageSequence))
            {
                // "MMRRRR^/" or, with a write value, "MMRRRRVVVV^/"; the PHY id is the active one.
                if (possibleUSBTransmissionFormat.Length != 8 && possibleUSBTransmissionFormat.Length != 12)
                    throw new ArgumentException("The " + _formatName + " Command needs to have 6 signs or 10, if a write value is included.");

                string[] extractedString;

                // The lengths include the two terminator characters, so "0A1234^/" gives MMD "0A"
                // and register "1234", while "0A1234ABCD^/" also yields write value "ABCD".
                if(possibleUSBTransmissionFormat.Length == 8)
                    extractedString = new string[] { possibleUSBTransmissionFormat.Substring(0, 2), 
                                                     possibleUSBTransmissionFormat.Substring(2, 4) };
                else
                    extractedString = new string[] { possibleUSBTransmissionFormat.Substring(0, 2), 
                                                     possibleUSBTransmissionFormat.Substring(2, 4),
                                                     possibleUSBTransmissionFormat.Substring(6, 4)};

                // An empty string stands for no write value, so GenerateTransmissionMessage
                // appends nothing between register and terminator.
                if (extractedString.Length == 3)
                    _writeVal = new HexVal_2Byte(extractedString[2]).HexVal;
                else
                    _writeVal = "";
                   
                _registerAddress = new HexVal_2Byte(extractedString[1]).HexVal;
                _mmd = new HexVal_1Byte(extractedString[0]).HexVal;
                // Builds the message from the parsed fields and the base class's active PHY id,
                // then returns this same instance.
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
