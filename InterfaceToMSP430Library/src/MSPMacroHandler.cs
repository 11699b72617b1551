/*
 * Turns register macros into delegates that a communication server can run, reading or rewriting
 * bitfields of MSP430 registers through queued sends. The read delegate requests each register of
 * the macro, and HandleReadResponse cuts each answer to its bitfield, joins the bits and maps them
 * through StatusEnumeration. The write delegate first reads the current values;
 * WriteMacroCurrentValueCallback then swaps in the wanted bitfield values, merges executions on
 * the same register and MMD, and queues the writes. The selected macros and callbacks sit in
 * fields, so a handler serves the most recent read macro and the most recent write macro.
 */
using System;
using System.Collections.Generic;
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.USBTransmissionFormats;
using InterfaceToMSP430Library.MSPAPIs;
using PHYRegisterImageLibrary.Macros;

namespace InterfaceToMSP430Library
{
    public class MSPMacroHandler
    {
        /// <summary>
        /// Called with the PHY id, MMD, register address and a write value or null to get each
        /// transmission.
        /// </summary>
        private IMSPAPI _api;
        private DeciVal_2Bit _phyID;
        private List<WriteMacroExecutable> _selectedMacroWriteCommandos;
        private Action<bool, List<string>> _writeMacroCallBack;
        private ICommunicationServer _commServer;
        private Action<bool, string> _readCallBack;
        private ReadMacro _selectedReadMacro;

        public MSPMacroHandler(IMSPAPI givenAPI, DeciVal_2Bit phyID)
        {
            _api = givenAPI;
            _phyID = phyID;
        }

        public Action<ICommunicationServer, Action<bool, string>> GetReadMacroDelegate(ReadMacro macro)
        {
            // Set before the check below, so even a macro that is then rejected replaces the one
            // HandleReadResponse uses.
            _selectedReadMacro = macro;

            if (macro.MacroExecutions == null || macro.MacroExecutions.Count == 0)
                throw new ArgumentException("The Macro " + macro.MacroName + " does not contain any commandos to execute");

            // The returned delegate has the signature SetRoutine expects. Each call stores the
            // callback and builds a fresh list of read transmissions, one per execution in macro
            // order, queued as one send.
            return (comServer, callback) =>
            {
                _readCallBack = callback;
                List<USBTransmissionFormat> readCommands = new List<USBTransmissionFormat>();

                macro.MacroExecutions.ForEach((command) =>
                {
                    USBTransmissionFormat transmission = _api.GiveSupportedUSBTransmissionFormat(_phyID, command.MMD, command.RegisterAddress, null);
                    readCommands.Add(transmission);
                });

                comServer.InvokeSendMessages(readCommands, this.HandleReadResponse);
            };
        }

        private void HandleReadResponse(bool success, List<string> answers)
        {
            string returnString = "";

            //If the recived strings are as expected
            if (success && _selectedReadMacro.MacroExecutions.Count == answers.Count)
            {
                //Cut the value to the correct size
                for (int i = 0; i < _selectedReadMacro.MacroExecutions.Count; i++)
                {
                    BinVal_2Byte resultBin = new HexVal_2Byte(answers[i]).ToBin();
                    int msb = _selectedReadMacro.MacroExecutions[i].TargetBitfield.Msb;
                    int bitCount = _selectedReadMacro.MacroExecutions[i].TargetBitfield.BitAmount;
                    // With bit 15 at index 0 of the binary string, bit msb sits at index 15 - msb.
                    // For example, Msb 7 and BitAmount 3 give Substring(8, 3), which is bits 7 to
                    // 5.
                    string tmpRegisterReturnValue = resultBin.BinVal.Substring(15 - msb, bitCount);
                    // Fields are joined in execution order, so fields 10 and 1 form the lookup key
                    // 101.
                    returnString += tmpRegisterReturnValue;
                }

                // Check if enumeration exists for it and use it
                if (_selectedReadMacro.StatusEnumeration.ContainsKey(returnString))
                {
                    string readableValue = _selectedReadMacro.StatusEnumeration[returnString];

                    // While deleting the bit information from the file, some times a " " gets put into the macroname, this needs to be fixed.
                    if (readableValue[0] == ' ')
                        readableValue = readableValue.Remove(0,1);

                    _readCallBack(true, readableValue);
                }
                else //No enumeration found
                {
                    // For an unknown bit pattern, the raw bits are passed with false.
                    _readCallBack(false, returnString);
                }
            }
            else
            {
                _readCallBack(false, returnString);
            }
        }

        public Action<ICommunicationServer, Action<bool, List<string>>> GetWriteMacroDelegate(WriteMacro macro)
        {
            if (macro.MacroExecutions == null || macro.MacroExecutions.Count == 0)
                throw new ArgumentException("The Macro " + macro.MacroName + " does not contain any commandos to execute");

            // Stored for WriteMacroCurrentValueCallback, which pairs each current value with the
            // execution at the same index.
            _selectedMacroWriteCommandos = macro.MacroExecutions;

            // Unlike the read delegate, these requests are built once here and reused on every run
            // of the returned delegate.
            List<USBTransmissionFormat> currentValueRequestCommands = new List<USBTransmissionFormat>();
            _selectedMacroWriteCommandos.ForEach( (writeMacroExecutable) => 
            {
                USBTransmissionFormat transmission = _api.GiveSupportedUSBTransmissionFormat(_phyID, 
                    writeMacroExecutable.MMD, 
                    writeMacroExecutable.RegisterAddress, 
                    null);

                currentValueRequestCommands.Add(transmission);
            });

            //Return the excution function that has a communication server given later
            return (comServer, callBack) =>
            {
                _writeMacroCallBack = callBack;
                // The server is kept so the callback can queue the writes on the same server.
                _commServer = comServer;
                _commServer.InvokeSendMessages(currentValueRequestCommands, WriteMacroCurrentValueCallback);
            };
        }

        private void WriteMacroCurrentValueCallback(bool success, List<string> returnValue)
        {
            if (success && returnValue.Count == _selectedMacroWriteCommandos.Count)
            {
                // Keyed by register address and MMD. A key already present, by Tuple's equality
                // over both values, starts from the value built so far instead of the register
                // value just read. For example, an execution setting bits 3..2 and a later one
                // setting bit 0 of the same register end as one write carrying both changes.
                Dictionary<Tuple<HexVal_2Byte, HexVal_1Byte>, HexVal_2Byte> filteredWriteCommands = new Dictionary<Tuple<HexVal_2Byte, HexVal_1Byte>, HexVal_2Byte>();
                List<USBTransmissionFormat> translatedWriteCommands = new List<USBTransmissionFormat>();

                //Exchange the bit values for the desired ones
                for (int i = 0; i < returnValue.Count; i++)
                {
                    string currentValueResponse = returnValue[i];
                    WriteMacroExecutable macroExecutionSingle = _selectedMacroWriteCommandos[i];

                    BinVal_2Byte currentRegisterState = new HexVal_2Byte(currentValueResponse).ToBin();

                    BinVal_2Byte exchangedValue;
                    Tuple<HexVal_2Byte, HexVal_1Byte> tuple = new Tuple<HexVal_2Byte, HexVal_1Byte>(macroExecutionSingle.RegisterAddress, macroExecutionSingle.MMD);

                    //Filtering the write commands so that the similar bitfields are exchanged correctly
                    if(filteredWriteCommands.ContainsKey(tuple))
                    {
                        exchangedValue = filteredWriteCommands[tuple].ToBin().ExchangeBitfieldValues(macroExecutionSingle.TargetBitfield.Msb, macroExecutionSingle.TargetBitfield.Lsb, macroExecutionSingle.WriteValue);
                    }
                    else
                    {
                        exchangedValue = currentRegisterState.ExchangeBitfieldValues(macroExecutionSingle.TargetBitfield.Msb, macroExecutionSingle.TargetBitfield.Lsb, macroExecutionSingle.WriteValue);
                    }

                    // Overwriting the entry leaves the value merged from every execution on that
                    // key so far.
                    filteredWriteCommands[tuple] = exchangedValue.ToHex();
                }

                //Translate the write commandos into USBTransmissionFormat
                foreach (Tuple<HexVal_2Byte, HexVal_1Byte> key in filteredWriteCommands.Keys)
                {
                    // Item2 is the MMD and Item1 is the register address, matching the argument
                    // order the API takes.
                    USBTransmissionFormat translatedCommand = _api.GiveSupportedUSBTransmissionFormat(_phyID, key.Item2, key.Item1, filteredWriteCommands[key]);
                    translatedWriteCommands.Add(translatedCommand);
                }

                _commServer.InvokeSendMessages(translatedWriteCommands, _writeMacroCallBack);
            }
            else
            {
                // A failed or timed out read of the current values is handed to the caller's
                // callback, without writing.
                _writeMacroCallBack(false, returnValue);
            }
        }
    }
}
