/*
 * Sends one or more messages to the MSP in order and collects one answer per message. Each send
 * blocks on the shared event until HandleResponse stores the reply or "Timeout". The answers then
 * go to the callback chosen by the constructor.
 */
using InterfaceToMSP430Library.SerialportInteraction;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;
using System.Collections.Generic;

namespace InterfaceToMSP430Library.ServerCommandos
{
    // Send command is sending a message to msp wich needs an answer.
    // Thats why, the serverCommando is more complex
    internal class SendCommand : IServerCommand
    {
        private readonly MSPCommunicationHandler _handler;
        private readonly List<USBTransmissionFormat> _messages;
        private readonly Action<bool, List<string>> _callback;
        /// <summary>
        /// Only one of the two callbacks is set, depending on the constructor used; Execute tests
        /// this field to pick one.
        /// </summary>
        private readonly Action<bool, string> _singleStringCallback;
        /// <summary>
        /// Filled in send order, so index i holds the answer to message i.
        /// </summary>
        private List<string> _allAnswers;

        public SendCommand(SerialportCommunication messanger, MSPCommunicationHandler handler, List<USBTransmissionFormat> message, Action<bool, List<string>> Callback) : base(messanger)
        {
            _handler = handler;
            _messages = message;
            _callback = Callback;
        }

        public SendCommand(SerialportCommunication messanger, MSPCommunicationHandler handler, USBTransmissionFormat message, Action<bool, string> Callback) : base(messanger)
        {
            _handler = handler;
            _messages = new List<USBTransmissionFormat>() { message };
            _singleStringCallback = Callback;
        }

        public override void Execute()
        {
            try
            {
                // A fresh list on each run prevents answers from an earlier Execute from leaking
                // in.
                _allAnswers = new List<string>();
                foreach (USBTransmissionFormat message in _messages)
                {
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "1) Send message " + message.TransmissionMessage);
                    // Drops any leftover signal so the wait below blocks for this message's own
                    // answer.
                    synchBlock.Reset();
                    _handler.WriteMessage(message.TransmissionMessage, HandleResponse);
                    synchBlock.WaitOne();
                }
                if (_singleStringCallback != null)
                {
                    // The single-message constructor always queues exactly one message, so index 0
                    // is its answer.
                    _singleStringCallback(true, _allAnswers[0]);
                }
                else
                {
                    // For an empty list the callback receives (true, empty list).
                    _callback(true, _allAnswers);
                }
            }
            catch (Exception e)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, "While executing SendReadCommand this error occurred: " + e.Message);
                if (_singleStringCallback != null)
                {
                    _singleStringCallback(false, null);
                }
                else
                {
                    _callback(false, null);
                }
            }
        }

        /// <summary>
        /// A failed response still adds an entry, so answers stay aligned with the messages. For
        /// example, if the second of three messages fails, the list is ["a", "Timeout", "c"].
        /// </summary>
        private void HandleResponse(bool success, string mspResponse)
        {
            if (success)
            {
                _allAnswers.Add(mspResponse);
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "11b) In read command: Waiting released by response: " + mspResponse);
            }
            else
            {
                _allAnswers.Add("Timeout");
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "7a) In read command: Waiting released by response: " + mspResponse);
            }
            synchBlock.Set();
        }
    }
}
