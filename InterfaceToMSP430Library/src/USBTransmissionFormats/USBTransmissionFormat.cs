using CoreLibrary.NumberFormats;
using System;

namespace InterfaceToMSP430Library.USBTransmissionFormats
{
    /// <summary>
    /// Base of the chain that turns an input string into a USB command; each link either claims the
    /// input or passes it to nextFormat.
    /// </summary>
    public abstract class USBTransmissionFormat : USBTransmissionFormatChain
    {
        protected string _transmissionMessage = String.Empty;
        protected USBTransmissionFormatChain nextFormat;

        protected string endOfMessageSequence;
        protected string _registerAddress;
        protected string _writeVal;
        protected DeciVal_2Bit _activePHYID;
        protected string _formatName;

        protected abstract void GenerateTransmissionMessage();

        public abstract USBTransmissionFormat Process(string possibleUSBTransmissionFormat);

        /// <summary>
        /// Creates a format for a PHY with a register address and an optional write value.
        /// </summary>
        /// <param name="phyID">PHY ID of the addressed PHY</param>
        /// <param name="registerAddress">Register address</param>
        /// <param name="writeVal">Optional write value, empty if not given</param>
        public USBTransmissionFormat(DeciVal_2Bit phyID, HexVal_2Byte registerAddress, HexVal_2Byte writeVal = null) : this()
        {
            _activePHYID = phyID;
            _registerAddress = registerAddress.HexVal;
            _writeVal = (writeVal != null) ? writeVal.HexVal : "";
        }

        /// <summary>
        /// Use with care, this method is added artificially to the standard chain of responsebillity.
        /// </summary>
        /// <param name="activePHY">PHY ID of the addressed PHY</param>
        protected USBTransmissionFormat(DeciVal_2Bit activePHY)
        {
            _activePHYID = activePHY;
        }

        protected USBTransmissionFormat()
        {
        }

        /// <summary>
        /// Process a possible value and trigger generation of message or
        /// forward entity if it doesn't compile to a message.
        /// </summary>
        /// <param name="possibleUSBTransmissionFormat">Input String</param>
        /// <returns>The format that detected the input, otherwise an exception is thrown.</returns>
        protected USBTransmissionFormat BasicProcess(string possibleUSBTransmissionFormat)
        {
            // The end-of-message sequence decides which format owns the input, so every format in
            // the chain needs a distinct sequence or an earlier link claims it.
            if (possibleUSBTransmissionFormat.Contains(endOfMessageSequence))
            {
                //Get read or write command

                if (possibleUSBTransmissionFormat.Length != 6 && possibleUSBTransmissionFormat.Length != 10)
                    throw new ArgumentException("The " + _formatName + " Command needs to have 4 signs or 8, if a write value is included.");


                // For a 10-sign input the first four signs are the address and the next four the
                // write value; the trailing two signs are dropped. A 6-sign input holds the address
                // only.
                string[] possibleReadWriteFragments = (possibleUSBTransmissionFormat.Length == 6) ? new string[] { possibleUSBTransmissionFormat.Substring(0, 4) } : new string[] { possibleUSBTransmissionFormat.Substring(0, 4), possibleUSBTransmissionFormat.Substring(4, 4) };

                //If only read value, the write value stays empty
                _writeVal = (possibleReadWriteFragments.Length == 2) ? new HexVal_2Byte(possibleReadWriteFragments[1]).HexVal : "";

                _registerAddress = new HexVal_2Byte(possibleReadWriteFragments[0]).HexVal;

                // The message is rebuilt from the fields just parsed, so the address and write
                // value must be set before this call.
                GenerateTransmissionMessage();


                return this;
            }
            else
                return (nextFormat != null) ? nextFormat.Process(possibleUSBTransmissionFormat) : throw new ArgumentException("Chain of responsibillity for detecting the USBTransmissionformat is not closed.");
        }

        public string TransmissionMessage
        {
            get
            {
                // An empty message is treated as not yet generated, so a format whose generation
                // yields an empty string regenerates on every read.
                if (_transmissionMessage == String.Empty)
                    GenerateTransmissionMessage();
                return _transmissionMessage;
            }
        }

        /// <summary>
        /// The default format for callers is the MMD-extended one, which also carries the MMD byte.
        /// </summary>
        public static USBTransmissionFormat GetGeneralDefaultTransmissionFormat(DeciVal_2Bit phyID, HexVal_1Byte mmd, HexVal_2Byte registerAddress, HexVal_2Byte writevalue = null)
        {
            return new MMDExtendedTransmission(phyID, mmd, registerAddress, writevalue);
        }

        public virtual void SetNext(USBTransmissionFormatChain next)
        {
            nextFormat = next;
        }
    }
}
