/*
 * Probes every detected COM port for an MSP and reports the devices it recognises through one
 * callback. For each port, Execute opens the connection, optionally sends the unlock message,
 * sends the identification message and blocks on the shared synchBlock until the handler's
 * callback releases it. The connection is then closed. HandleMSPResponse checks the answer's
 * shape, reads the software revision, picks an API through MSPAPIFactory and adds an MSPDevice
 * when parsing succeeds. Ports that fail any step are only logged.
 */
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.Exceptions;
using InterfaceToMSP430Library.MSPAPIs;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class GetAllMSPDevicesCommand : IServerCommand
    {
        /// <summary>
        /// Public and static so IMSPAPI splits lines on the same character.
        /// </summary>
        public static readonly char _toppicToContentDelimitter = ':';
        private readonly MSPCommunicationHandler _handler;
        private readonly Action<bool, List<MSPDevice>, string> _callBack;
        private bool _allowAllManufacturer;
        private DeviceInformation _devInfos = new DeviceInformation();
        /// <summary>
        /// Sent to each port; the reply is passed to HandleMSPResponse.
        /// </summary>
        private const string _identificationMessage = "i";
        /// <summary>
        /// Sent before identification only when all manufacturers are allowed.
        /// </summary>
        private const string _unlockMessage = "t";
        /// <summary>
        /// Set before each port is opened, because the response handlers read it for log text and
        /// for the MSPDevice they build.
        /// </summary>
        private ComPort _currentCOMPort;
        /// <summary>
        /// Collects devices across all ports and is handed to the callback once at the end.
        /// </summary>
        private List<MSPDevice> _identifiedMSPDevices;
        private char _endOfLineChar = '\n';
        /// <summary>
        /// Notes for the caller, returned as the callback's third argument even on success.
        /// </summary>
        private string _progressDescription = "";

        public GetAllMSPDevicesCommand(SerialportCommunication messanger, MSPCommunicationHandler handler, bool allowAllManufacturer, Action<bool, List<MSPDevice>, string> callBack) : base(messanger)
        {
            _handler = handler;
            _callBack = callBack;
            _allowAllManufacturer = allowAllManufacturer;
            _identifiedMSPDevices = new List<MSPDevice>();
            // Prepares the device information that Execute reads through GenerateComPortInfos.
            _devInfos.ConnectionInitialize();
        }

        /// <summary>
        /// A failed response is only logged, so a port that does not answer adds no device but
        /// still releases the wait.
        /// </summary>
        private void HandleMSPResponse(bool success, string message)
        {
            try
            {
                if (success)
                {
                    IdentifyMSP(message);
                }
                else
                {
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Info, "The Device on COM port " + _currentCOMPort.PortName + " did not answer.");
                }

                // Releases the WaitOne in Execute after any answer or timeout; the catch below
                // releases it too when IdentifyMSP throws.
                synchBlock.Set();
            }
            catch (Exception e)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, "While analysing the response: " + message + " of COM port: " + _currentCOMPort.PortName + ", this error occured: " + e.Message);
                synchBlock.Set();
            }
        }

        /// <summary>
        /// Applies three gates in order: the answer must not be empty, it must have a newline, and
        /// its first line must be "Board: ...". Each failing gate logs and returns, so the port is
        /// skipped. For example, "Board: X\nSoftwareRevision: 2.5\n" passes all three.
        /// </summary>
        private void IdentifyMSP(string response)
        {
            string relevantDeviceIdentificationAnswer = "Board";
            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Device response: " + response);
            if (response != string.Empty)
            {
                if (!response.Contains(_endOfLineChar.ToString()))
                {
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Devices answer does not contain multiple lines, seperated with \\n. Close connection.");
                    return;
                }

                // A trailing newline produces an empty last element; later loops skip it because
                // it has no colon.
                string[] mspMessages = response.Split(_endOfLineChar);

                string firstLine = mspMessages[0];
                if (!firstLine.Contains(_toppicToContentDelimitter.ToString()))
                {
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("The first line of the devices answer does not contain the delimitter \"{0}\". Close connection", _toppicToContentDelimitter));
                    return;
                }

                string[] seperatedMSPMessageFirstLine = firstLine.Split(_toppicToContentDelimitter);

                if (seperatedMSPMessageFirstLine[0].Replace(" ", "") != relevantDeviceIdentificationAnswer)
                {
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "First word of the first line from the devices answer does not correspond with the identification criteria: " + relevantDeviceIdentificationAnswer + ". Close connection");
                    return;
                }

                ExtractMSPInformation(seperatedMSPMessageFirstLine, mspMessages);
            }
            else
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Empty response.");
            }
        }

        /// <summary>
        /// The board name is set only when the first line has exactly one colon. "Board: X" gives "
        /// X" with its leading space, while "Board: A:B" gives "".
        /// </summary>
        private void ExtractMSPInformation(string[] seperatedFirstLine, string[] mspAnswer)
        {
            string mspBoardName;
            if (seperatedFirstLine.Length == 2)
            {
                mspBoardName = seperatedFirstLine[1];
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Board name: " + mspBoardName);
            }
            else
            {
                mspBoardName = "";
            }

            string errorMessage;
            double? softwareRev = FindSoftwareVersionInMSPAnswer(mspAnswer, out errorMessage);
            if (softwareRev != null)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("SW Version: {0}", softwareRev.Value));
                // Returns null for versions below the minimum, which is handled in the else branch
                // below.
                IMSPAPI mspDevice = MSPAPIFactory.CreateMSPAPI(softwareRev.Value);

                if (mspDevice != null)
                {
                    string collectionError;
                    // A device is added only when PHY parsing succeeds; otherwise the reason is
                    // only logged.
                    if (mspDevice.CollectMSPDeviceProperties(mspAnswer, out collectionError))
                    {
                        MSPDevice device = new MSPDevice(_currentCOMPort, mspBoardName, mspDevice, mspDevice.DeviceInfos, mspDevice.ExtractedPHYs);
                        _identifiedMSPDevices.Add(device);
                    } else
                    {
                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, collectionError);
                    }
                }
                else
                {
                    _progressDescription += string.Format("The Software version of {0} is lower the the minimal version: {1} and can't be considered furthermore.\n", _currentCOMPort.PortName, MSPAPIFactory._minimumSoftwareVersion);
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("The software version {0} has no fitting API. The Software needs at least Version: {1}. Close Connection.", softwareRev, MSPAPIFactory._minimumSoftwareVersion));
                }
            }
            else
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, errorMessage);
            }
        }

        /// <summary>
        /// Returns the first SoftwareRevision entry that has content, parsed with a dot as decimal
        /// separator whatever the culture. A topic line without content is skipped, and an
        /// unparsable value ends the search with an error.
        /// </summary>
        private double? FindSoftwareVersionInMSPAnswer(string[] mspAnswer, out string errorMessage)
        {
            foreach (string unit in mspAnswer)
            {
                if (unit.Contains(_toppicToContentDelimitter))
                {
                    string[] answers = unit.Split(_toppicToContentDelimitter);
                    if (answers[0].Replace(" ", "") == "SoftwareRevision")
                    {
                        if (answers.Length == 1) continue;
                        double softwareRev;
                        // For example, " 2.5" parses as 2.5, while "2,5" fails, so no API is
                        // created and the error is logged.
                        if (!double.TryParse(answers[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out softwareRev))
                        {
                            errorMessage = "The found Software Revision inside the line:" + "\ns " + unit + "\n" + " does not contain a string that can be converted to a double";
                            return null;
                        }
                        else
                        {
                            errorMessage = "";
                            return softwareRev;
                        }
                    }
                }
            }
            errorMessage = "In the devices response was no entry with the category SoftwareRevision";
            return null;
        }
        
        /// <summary>
        /// Returns early with failure when no port is found. Otherwise it probes each port in turn
        /// and always ends with a success callback, even when no device was recognised.
        /// </summary>
        public override void Execute()
        {
            try
            {
                _devInfos.GenerateComPortInfos();
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("{0} devices detected", _devInfos.ComPortInfo.Count));
                List<ComPort> foundPorts = _devInfos.ComPortInfo;
                if(foundPorts.Count == 0)
                {
                    _callBack.Invoke(false, null, "No COM port was detected");
                    return;
                }

                // Closes any open connection so the loop below starts with no port held.
                messanger.CloseConnection();

                foreach (ComPort comPort in foundPorts)
                {
                    try
                    {
                        // Clears a leftover signal on the shared event so the waits below block
                        // until this port's own callback.
                        synchBlock.Reset();
                        _currentCOMPort = comPort;
                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Checking COM port " + _currentCOMPort.PortName);
                        messanger.OpenConnection(comPort);

                        if (_allowAllManufacturer)
                        {
                            _handler.SendAllowAllManufacturerMessage(_unlockMessage, AllManufacturerUnlocked);
                            // Waits for the unlock reply before identifying. WaitOne has no
                            // timeout, so the loop continues only when the handler calls back.
                            synchBlock.WaitOne();
                        }

                        _handler.SendIdentificationMessage(_identificationMessage, HandleMSPResponse);
                        synchBlock.WaitOne();
                    } catch (Exception e)
                    {
                        // An error on one port is logged and the loop moves on to the next port.
                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, "While checking a COM port device, this error occured: " + e.Message);
                    }
                    finally
                    {
                        // Runs for every port, whether or not an error occurred.
                        messanger.CloseConnection();
                    }
                }

                _handler.EndOfIdentification();
                _callBack.Invoke(true, _identifiedMSPDevices, _progressDescription);
            }
            catch (Exception e)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, "While executing GetAllMSPDevicesCommand this error occured: " + e.Message);
                // Any error outside the per-port loop ends the command with failure and no device
                // list.
                _callBack.Invoke(false, null, "An error occured.");
            }

        }

        /// <summary>
        /// The answer and timeout flag are ignored; the callback only releases the wait in Execute.
        /// </summary>
        private void AllManufacturerUnlocked(bool noTimeout, string answer)
        {
            synchBlock.Set();
        }
    }
}
