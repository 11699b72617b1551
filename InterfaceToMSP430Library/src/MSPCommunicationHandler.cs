using System;
using System.Collections.Generic;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using CoreLibrary;
using CoreLibrary.NumberFormats;

namespace InterfaceToMSP430Library
{
    /// <summary>
    /// This class handles that following:
    /// - Send String with filter for answers that have similar structures as the ones that should be handled 
    ///   by this classe
    /// - Analysis the answer with the given filter
    /// - Dong a Callback to higher level functions
    /// - Timeout handling
    /// - Without callback it has no sense
    /// 
    /// This class does not the following:
    /// - Write the string onto a serialport itsel
    /// - Ask how it shoudl react to a given message, or how USBtransmission messages are build
    /// </summary>
    public class MSPCommunicationHandler
    {
        private Action<bool, string> _callBack;
        protected SerialportCommunication _messanger;
        private int _mspResponseTimeOut;
        private static object _locker = new object();
        private static bool _newMessage;
        private System.Threading.ManualResetEvent _timeoutResetEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.Tasks.Task _timerTask;

        public MSPCommunicationHandler(SerialportCommunication messenger, int mspResponseTimeOut)
        {
            _mspResponseTimeOut = mspResponseTimeOut;
            _messanger = messenger;
        }

        /// <summary>
        /// Subscribes a new handler on every call; ActivatePolling drops the earlier ones, so only
        /// this call's callback gets the polling lines.
        /// </summary>
        internal void SendPollingRequest(string phyID, int timeStepwidth, List<HexVal_1Byte> activeMMD, List<HexVal_2Byte> activeRegister, List<string> writeCommands ,Action<string> pollingCallback)
        {
            _messanger.ActivatePolling();
            _messanger.responseRecived += (success, answer) => pollingCallback(answer);

            // Each line is followed by a 200 ms pause so the board can take them one at a time.
            _messanger.WriteMessage("D");
            System.Threading.Thread.Sleep(200);
            
            int commandCount = (writeCommands == null ? 0 : writeCommands.Count);
            // Header line: number of registers, step width, PHY id and number of write commands,
            // space separated.
            _messanger.WriteMessage(activeMMD.Count.ToString() + " " + timeStepwidth.ToString() + " " + phyID + " " + commandCount.ToString());
            System.Threading.Thread.Sleep(200);

            for (int i = 0; i < commandCount; i++)
            {
                // Takes characters 2-3, 4-7 and 8-11 of each write command, so each needs at least
                // 12 characters.
                string writeCommand = writeCommands[i].Substring(2,2) + " " + writeCommands[i].Substring(4,4) + " " + writeCommands[i].Substring(8, 4);
                _messanger.WriteMessage(writeCommand);
                System.Threading.Thread.Sleep(200);
            }


            // Loops over the register list but indexes the MMD list at the same position, so the
            // MMD list must be at least as long.
            for (int i = 0; i < activeRegister.Count; i++)
            {
                _messanger.WriteMessage(activeMMD[i].HexVal + " " + activeRegister[i].HexVal);
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Called both by the serial response event and by the timeout task; the _newMessage flag
        /// under the lock makes sure only the first of them reaches the callback.
        /// </summary>
        private void MSPResponseHandler(bool success, string mspAnswer)
        {
            lock (_locker)
            {
                if (_newMessage) //Neccesary to avoid Message execution by timeout due to Race Condition
                {
                    _newMessage = false;
                    Logger.LogMessage(logLevel.Debug, "7b/5a) MSPResponseHandler received: " + mspAnswer + " with state: " + success.ToString());
                    _messanger.responseRecived -= MSPResponseHandler;
                    Logger.LogMessage(logLevel.Debug, "8b/6a) MSPResponseHandler Callback is disconnected.");

                    if (success)
                    {
                        // Only a successful response stops the timeout wait; failures leave it to
                        // expire.
                        _timeoutResetEvent.Set();
                        Logger.LogMessage(logLevel.Debug, "10b) Timeoutthread gets aborted");
                    }

                    Logger.LogMessage(logLevel.Debug, "NewMessage: " + _newMessage.ToString() + "; Success: " + success.ToString() + "; Timer status: " + _timerTask?.Status.ToString());

                    // Cleared before the call, so a late duplicate cannot invoke the same callback
                    // twice, and the callback of a message sent from within it is kept.
                    var callBack = _callBack;
                    _callBack = null;
                    if (callBack != null)
                        callBack(success, mspAnswer);
                    else
                        Logger.LogMessage(logLevel.Error, "Message " + mspAnswer + " has been received, even when no callback was assigned");

                }
            }
        }

        /// <summary>
        /// Blocks for the full response timeout and then reads whatever the port holds, always
        /// reporting success.
        /// </summary>
        public void WriteMessageWithActiveRead(string message, Action<bool, string> Callback)
        {
            _messanger.WriteMessage(message);
            System.Threading.Thread.Sleep(_mspResponseTimeOut);
            string readResponse = _messanger.GetActiveRead();
            Callback(true, readResponse);
        }

        /// <summary>
        /// Arms a single response: set state, attach handler, send, then start a timer that reports
        /// "Timeout" if no success arrives within the configured time.
        /// </summary>
        public void WriteMessage(string message, Action<bool, string> Callback)
        {
            //Reset value
            _newMessage = true;
            _timeoutResetEvent.Reset();
            _callBack = Callback;
            _messanger.responseRecived += MSPResponseHandler;
            // Cleared before sending so the timeout task treats the outcome as still open.
            _messanger._timeOutOccured[0] = null;
            Logger.LogMessage(logLevel.Debug, "2) MSPResponseHandler Callback connected. Send Message " + message);

            _messanger.WriteMessage(message);

            // Start Task into the background to enable in to timeout
            _timerTask = new System.Threading.Tasks.Task(() =>
            {
                if (!_timeoutResetEvent.WaitOne(_mspResponseTimeOut))
                {
                    lock (_messanger._timeOutOccured)
                    {
                        // A false value means a response was handled first, so the timeout is
                        // skipped.
                        if (_messanger._timeOutOccured[0] != false) //If it is not false, no response was handled while this thread waited for the lock.
                        {
                            _messanger._timeOutOccured[0] = true;
                            MSPResponseHandler(false, "Timeout");
                        }
                    }
                }
            });
            _timerTask.Start();
        }

        public void SendIdentificationMessage(string message, Action<bool, string> Callback)
        {
            // Makes the serial layer wait for the end-of-message string; EndOfIdentification
            // switches it back off.
            _messanger.WaitForEOMString = true; 
            WriteMessage(message, Callback); // Timer is started inside this method, start thread otherwise.
        }

        public void SendAllowAllManufacturerMessage(string message, Action<bool, string> Callback)
        {
            WriteMessage(message, Callback);
        }

        internal void EndOfIdentification()
        {
            _messanger.WaitForEOMString = false;
        }
    }
}
