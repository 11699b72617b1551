/*
 * Wraps one SerialPort in a process-wide singleton. Callers get it through GetInstance, which also
 * applies the given USBSettings, then open a ComPort, send text with WriteMessage and receive
 * replies through the responseRecived event. In normal mode DataReceived feeds
 * PublishSerialportResponse, which adds up the chunks and raises the event once per request,
 * optionally only after the identification end marker has arrived. WriteMessage resets the buffer
 * and the pending flag before each send. ActivatePolling and EndPolling swap handlers so that in
 * polling mode each chunk is passed on at once; the static locker serialises both handlers.
 */
using InterfaceToMSP430Library.PhysicalDevices;
using System;
using System.IO.Ports;
using System.Threading;

namespace InterfaceToMSP430Library.SerialportInteraction
{
    public class SerialportCommunication
    {
        #region Singleton
        /// <summary>
        /// The single shared instance; every GetInstance call reconfigures it with the settings
        /// passed in.
        /// </summary>
        private static SerialportCommunication INSTANCE = new SerialportCommunication();
        private static readonly object locker = new object();

        #endregion
        #region Attributes

        private SerialPort _serialPort;
        private string _currentComPort;
        /// <summary>
        /// When true, a reply is only published once its accumulated text contains eomString; it is
        /// cleared on delivery, so the next request doesn't wait for it unless it is set again.
        /// </summary>
        private bool _waitForEOMString;
        private const string eomString = "End of identification";

        public bool WaitForEOMString
        {
            get { return _waitForEOMString; }
            set { _waitForEOMString = value; }
        }

        /// <summary>
        /// Reply text of the current request: emptied by WriteMessage, added to chunk by chunk in
        /// normal mode, overwritten by each chunk in polling mode, and returned by GetActiveRead.
        /// </summary>
        private string _mspResponse;



        #endregion

        #region Events

        /// <summary>
        /// Raised with true and the reply text; ActivatePolling and EndPolling set it to null,
        /// which drops every subscriber.
        /// </summary>
        public event Action<bool, string> responseRecived;

        #endregion

        #region Constructor

        private SerialportCommunication()
        {
            CoreLibrary.Logger.SetLogManager("SerialportCommunication");
            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "SerialCommunication initialized");

            _serialPort = new SerialPort();
        }

        #endregion

        #region Destructor
        ~SerialportCommunication ()
        {
            _serialPort.Close();
        }
        #endregion


        /// <summary>
        /// Shared one-element flag that also serves as a Monitor lock object: null means a request
        /// is pending and false means its reply was delivered; the normal handler only reads and
        /// publishes while it has no value.
        /// </summary>
        public System.Nullable<bool>[] _timeOutOccured = new System.Nullable<bool>[1];

        #region Serialport Methods
        /// <summary>
        /// Copies each setting onto the port; ChangeUSBSettingsCommand closes an open port before
        /// calling this and reopens it afterwards.
        /// </summary>
        public void SetUSBSettings(USBSettings settings)
        {
            //Should be set when connected with port

            _serialPort.BaudRate = settings.BoudRate;
            _serialPort.DataBits = settings.DataBits;
            _serialPort.Parity = settings.Parity;
            _serialPort.Handshake = settings.Handshake;
            _serialPort.StopBits = settings.StopBits;
            _serialPort.DiscardNull = settings.DiscardNull;
        }

        private void PublishSerialportResponse(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                // Holding locker as well as the flag array keeps this handler from interleaving
                // with another handler run or with a change of the flag.
                lock (locker)
                {
                    Monitor.Enter(_timeOutOccured);

                    if (!_timeOutOccured[0].HasValue)
                    {
                        SerialPort sp = (SerialPort)sender;

                        // Data arrives in chunks, so they are concatenated: "Board: X\n" followed
                        // by "...End of identification" is checked as one text.
                        _mspResponse += sp.ReadExisting();
                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "4b) SerialPort received: " + _mspResponse);

                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("5b) SerialPort Bytes left to read: {0}", sp.BytesToRead));

                        if (_waitForEOMString)
                        {
                            // The search runs over the whole accumulated text, so a marker split
                            // across two chunks is still found.
                            if (_mspResponse.Contains(eomString))
                            {
                                _waitForEOMString = false;

                                if (responseRecived != null)
                                {
                                    // The flag is set before the event is invoked, so chunks that
                                    // arrive during or after delivery are skipped until the next
                                    // WriteMessage.
                                    _timeOutOccured[0] = false;
                                    responseRecived.Invoke(true, _mspResponse);
                                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "6b) Serialport: callback event exectued");
                                }
                            }
                            else
                            {
                                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Answer didn't contain the EOM content: " + _mspResponse);
                            }
                        }
                        else
                        {
                            // Without the marker requirement the first chunk ends the request; the
                            // rest of the same reply is skipped because the flag is now false.
                            if (responseRecived != null)
                            {
                                _timeOutOccured[0] = false;
                                responseRecived.Invoke(true, _mspResponse);
                                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "6b) Serialport: callback event exectued");
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, ex.Message);
            }
            finally
            {
                Monitor.Exit(_timeOutOccured);
            }
        }

        /// <summary>
        /// Polling handler: there is no accumulation and no flag check, so each chunk replaces the
        /// buffer and goes straight to the subscribers.
        /// </summary>
        private void PublishPollingResponse(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                lock (locker)
                {
                    SerialPort sp = (SerialPort)sender;

                    _mspResponse = sp.ReadExisting();


                    if (responseRecived != null)
                    {
                        responseRecived.Invoke(true, _mspResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, ex.Message);
            }
        }
        internal string GetActiveRead()
        {
            return _mspResponse;
        }

        /// <summary>
        /// The settings are applied on every call, so each caller reconfigures the one shared port.
        /// </summary>
        public static SerialportCommunication GetInstance(USBSettings settings)
        {
            INSTANCE.SetUSBSettings(settings);
            return INSTANCE;
        }


        /// <summary>
        /// Returns IsOpen after Open when the port was closed; when it is already open it returns
        /// null and the port name stays unchanged. Exceptions thrown by Open reach the caller.
        /// </summary>
        public System.Nullable<bool> OpenConnection(ComPort port)
        {
            if (!_serialPort.IsOpen)
            {
                _currentComPort = port.PortName;


                _serialPort.PortName = _currentComPort;

                // The handler is attached before Open so no early bytes are missed; one left from a
                // failed Open is removed first.
                _serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(PublishSerialportResponse);
                _serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(PublishSerialportResponse);
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Serialport callback is logged.");

                _serialPort.Open();
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Serialport is open");

                return _serialPort.IsOpen;
            }
            else
                return null; //Null means that the SerialPort wasn't opened since it is already opened by an other process or this one
                             //And it is still tried to open the connection
        }

        public bool IsOpened()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Only the normal handler is removed here; a polling handler attached by ActivatePolling
        /// stays subscribed.
        /// </summary>
        public void CloseConnection()
        {
            _serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(PublishSerialportResponse);
            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Serialport callback is disconneted");

            _serialPort.Close();
            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Serialport is close");

        }


        public void WriteMessage(string commando)
        {
            // Unread input is discarded so that it isn't prepended to the new reply. The buffer
            // and the pending flag are reset before Write, so a fast reply isn't rejected by the
            // handler.
            _serialPort.ReadExisting();
            _mspResponse = "";
            _timeOutOccured[0] = null;
            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "3b) In SerialportComm: Send message " + commando);

            _serialPort.Write(commando);
        }


        /// <summary>
        /// Sends the stop string, waits 200 ms for the device to stop, and discards what it sent
        /// meanwhile. It then drops the subscribers and returns to the normal handler.
        /// </summary>
        internal void EndPolling(string stopString)
        {
            _serialPort.Write(stopString);

            Thread.Sleep(200);
            _serialPort.ReadExisting();

            responseRecived = null;
            _serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(PublishSerialportResponse);
            _serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(PublishPollingResponse);

        }

        /// <summary>
        /// Swaps handlers so each chunk goes straight to the polling callback instead of being
        /// accumulated; the callbacks of a polling started before are dropped.
        /// </summary>
        public void ActivatePolling()
        {
            responseRecived = null;
            _serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(PublishSerialportResponse);
            _serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(PublishPollingResponse);
            _serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(PublishPollingResponse);
        }

        #endregion

    }
}
