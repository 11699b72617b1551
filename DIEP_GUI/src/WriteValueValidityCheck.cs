using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.USBTransmissionFormats;
using log4net.Repository.Hierarchy;
using PHYRegisterImageLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DIEP_GUI
{
    /**
     * @brief Tool to check if write-values are valid.
     * @details This class sends a Register Status Message for a Register to a connected MSP430.
     *  The state of all Bits of the Register will be checked and if Readonlybits have been
     *  changed, an UI Notification will be generated.
     * @date 07.07.2014
     */
    public class WriteValueValidityCheck
    {
        private Register _targetRegister;
        private BinVal_2Byte _plannedWriteValue;
        private InterfaceToMSP430Library.ICommunicationServer _commServer;

        public event Action<bool?, List<int>> EvaluationCompleted;

        public WriteValueValidityCheck()
        {
            _commServer = InterfaceToMSP430Library.CommunicationServer.GetServerInstance();
        }

        /**
         * @brief Used to check the Validity of a new write-value.
         * @date 07.07.2014
         */
        public void CheckWriteValueValidity(Register targetRegister, USBTransmissionFormat registerStatusRequest, HexVal_2Byte message)
        {
            // The target and planned value are stored before the request is sent, since the
            // callback reads them.
            _targetRegister = targetRegister;
            _plannedWriteValue = message.ToBin();

            _commServer.InvokeSendMessages(registerStatusRequest, MSPMessageRecieved);
        }

        /**
         * @brief This function is used to find out which read-only bits in a register will be changed by a
         *  write-value. Therefore the current register status is read out by the function and it is compared to
         *  the planned write-value. The result is reported through the EvaluationCompleted event.
         *  The internal steps are the following:
         *      a) Getting the current Register status from MSP430
         *      b) Converting the response HEX-String to a BIN-String
         *      c) Compare all readonlybits with the corresponding bits of planned write-value
         *      d) Send the List with ReadOnlyBit Positions to the subscribers
         *          (the list will be empty if no bits have been changed)
         * @date 07.07.2014
         */
        private void MSPMessageRecieved(bool success, string MSPAnswer)
        {
            // An error or a timeout gives no register value to compare
            if (!success)
            {
                // raise event to send the error notification to the subscribers
                EvaluationCompleted?.Invoke(null, null);
                return;
            }

            HexVal_2Byte hexCurrentValue = new HexVal_2Byte(MSPAnswer);
            BinVal_2Byte binCurrentValue = hexCurrentValue.ToBin();
            BinVal_2Byte binPlannedValue = this._plannedWriteValue;
            int startBit;
            int bitCount;
            string targetbits;
            List<int> readonlyBitIdx = new List<int>();
            bool result = true;

            // Compare all readonly bits from the register status with the plan write-value bits
            //  o If a comperators are unequal, the position of the readonlybit in the register
            //    will be added to the readonlyBitIdx-List.
            //  o If the lenght of the list greater than zero, the result will be bool false
            for (int bitfieldIdx = 0; bitfieldIdx < this._targetRegister.Bitfields.Count; bitfieldIdx++)
            {
                if (!this._targetRegister.Bitfields[bitfieldIdx].Writeable)   // is Bitfield readOnly?
                {
                    // Converts MSB numbering (bit 15 leftmost) into a string index, e.g. Msb 12
                    // gives index 3; with BitAmount 4 the field covers indices 3 to 6.
                    startBit = 15 - this._targetRegister.Bitfields[bitfieldIdx].Msb;
                    bitCount = this._targetRegister.Bitfields[bitfieldIdx].BitAmount;

                    // Check, if readonly bit was changed by the write-value
                    targetbits = binPlannedValue.BinVal.Substring(startBit, bitCount);
                    if (binCurrentValue.BinVal.Substring(startBit, bitCount) != targetbits)
                    {
                        readonlyBitIdx.Add(bitfieldIdx);
                        result = false;
                    }
                }
            }

            // raise event to inform the subscribers about the result of the evaluation
            EvaluationCompleted?.Invoke(result, readonlyBitIdx);
        }
    }
}
