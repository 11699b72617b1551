/*
 * Identifies the board on a COM port. Execute opens the port and sends "i" through the handler's
 * active read. Callback closes the port, parses the reply and reports success, the reply and the
 * found device. The reply's first line must be "Board: name". A "SoftwareRevision: x" line picks
 * an IMSPAPI through MSPAPIFactory, whose collected device infos and PHYs make up the MSPDevice.
 * The device stays null when any check fails.
 */
using InterfaceToMSP430Library.MSPAPIs;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using System;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class SendInitializationMessageCommand : IServerCommand
    {
        private MSPCommunicationHandler _handler;
        private ComPort _selectedCOMPort;
        /// <summary>
        /// Receives the read's success flag, the raw reply and the device, which may be null.
        /// </summary>
        private Action<bool, string, MSPDevice> handleInitializationFeedback;
        /// <summary>
        /// Lines are split on '\n' only, so a preceding '\r' stays at the end of each line.
        /// </summary>
        private char _endOfLineChar = '\n';

        public static readonly char _toppicToContentDelimitter = ':';
        private const string identificationMessage = "i";
        /// <summary>
        /// Set only when ExtractMSPInformation gets through every check; otherwise the feedback
        /// receives null.
        /// </summary>
        private MSPDevice _foundMSPDevice;


        public SendInitializationMessageCommand(SerialportCommunication messanger, MSPCommunicationHandler handler, ComPort selectedCOMPort, Action<bool, string, MSPDevice> handleInitializationFeedback) : base(messanger)
        {
            _handler = handler;
            _selectedCOMPort = selectedCOMPort;
            this.handleInitializationFeedback = handleInitializationFeedback;
        }

        public override void Execute()
        {
            // Exceptions thrown in this method leave handleInitializationFeedback uncalled.
            var status = messanger.OpenConnection(_selectedCOMPort);

            if (status != null) {
                if (status.Value) 
                { 
                    _handler.WriteMessageWithActiveRead(identificationMessage, Callback); 
                }
                else//If status == false and not null it failed to open and did not found open an open connection
                { 
                    throw new ArgumentException("Failed to open COM port."); 
                }
            }
            else 
            { 
                throw new ArgumentException("Port is still opened and it was tried to open it a second time."); 
            }
        }

        private void Callback(bool success, string response)
        {
            // The port is closed before parsing, so it is freed whatever the reply holds; success
            // is passed on unchanged even when no device was found.
            messanger.CloseConnection();
            IdentifyMSP(response);
            handleInitializationFeedback(success, response, _foundMSPDevice);
        }

        private void IdentifyMSP(string response)
        {
            string mspIdentificationCriteria = "Board";

            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Device response: " + response);
            if (response != String.Empty)
            {
                // A reply without '\n' is treated as a single line and rejected.
                if (response.Contains(_endOfLineChar.ToString()))
                {
                    var mspAnswer = response.Split(_endOfLineChar);

                    var firstLine = mspAnswer[0];

                    //This requires that the MSP reacts properly ( boardname, softversion pairs )
                    if (firstLine.Contains(_toppicToContentDelimitter.ToString()))
                    {
                        var seperatedFirstLine = firstLine.Split(_toppicToContentDelimitter);

                        // Spaces are removed so "Board :" also matches; the comparison stays
                        // case-sensitive.
                        var compare = seperatedFirstLine[0].Replace(" ", "");

                        if (compare == mspIdentificationCriteria)
                        {
                            ExtractMSPInformation(seperatedFirstLine, mspAnswer);
                        }
                        else
                            CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "First word of the first line from the devices answer does not correspond with the identification criteria: " + mspIdentificationCriteria + ". Close connection");
                    }
                    else
                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("The first line of the devices answer does not contain the delimitter {0}. Close connection", _toppicToContentDelimitter));
                }
                else
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Devices answer does not contain multiple lines, seperated with \\n. Close connection.");
            } //Connection gets closed by the callback
            else
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Empty response.");
        }

        private void ExtractMSPInformation(string[] seperatedFirstLine, string[] mspAnswer)
        {
            var boardName = "";
            // Example: " Board: X1" splits into "Board" and " X1", and the name keeps its leading
            // space. A name that itself contains ':' gives three parts and leaves the name empty.
            if (seperatedFirstLine.Length == 2)
            {
                boardName = seperatedFirstLine[1];
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, "Board name: " + boardName);
            }
            // Every line is searched, the first one included.
            var softwareVersion = FindSoftwareVersionInMSPAnswer(mspAnswer, out string errorMessage);
            if (softwareVersion != null)
            {

                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("SW Version: {0}", softwareVersion.Value));

                // A null result means no API fits this version; the log then shows the minimum
                // version.
                var neededAPI = MSPAPIFactory.CreateMSPAPI(softwareVersion.Value);
                if (neededAPI != null)
                {
                    // CollectMSPDeviceProperties fills DeviceInfos and ExtractedPHYs, which are
                    // read only after it succeeds.
                    if (neededAPI.CollectMSPDeviceProperties(mspAnswer, out string creationError))
                    {
                        _foundMSPDevice = new MSPDevice(_selectedCOMPort, boardName, neededAPI, neededAPI.DeviceInfos, neededAPI.ExtractedPHYs);
                    }
                    else
                        CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, creationError);
                }
                else
                    CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Debug, string.Format("The software version {0} has no fitting API. The Software needs at least Version: {1}. Close Connection.", softwareVersion, MSPAPIFactory._minimumSoftwareVersion));
            }
            else
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, errorMessage);
        }

        /// <summary>
        /// Returns the value of the first SoftwareRevision line. Example: "Software Revision:
        /// 1.2\r" gives "SoftwareRevision" and " 1.2\r", and NumberStyles.Float accepts the leading
        /// and trailing white space, so the result is 1.2. A value that doesn't parse returns null
        /// at once, without checking later lines.
        /// </summary>
        private double? FindSoftwareVersionInMSPAnswer(string[] mspAnswer, out string errorMessage)
        {
            foreach (var item in mspAnswer)
            {
                if (item.Contains(_toppicToContentDelimitter.ToString()))
                {
                    var unit = item.Split(_toppicToContentDelimitter);
                    var compare = unit[0].Replace(" ", "");


                    if (compare == "SoftwareRevision")
                    {
                        if (unit.Length != 1)
                        {
                            // The board writes a dot as decimal separator, whatever the culture.
                            if (!double.TryParse(unit[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double softwareVersion))
                            {
                                errorMessage = "The found Software Revision inside the line:\ns " + item + "\n does not contain a string that can be converted to a double";
                                return null;
                            }
                            else
                            {
                                errorMessage = "";
                                return softwareVersion;
                            }
                        }

                    }
                }
            }

            // Reached when no line's topic equals SoftwareRevision.
            errorMessage = "In the devices response was no entry with the category SoftwareRevision";
            return null;
        }
    }
}
