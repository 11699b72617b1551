/*
 * Parses an MSP's line-based identification answer, where each line reads "topic: value" and is
 * split on the colon. CollectMSPDeviceProperties clears the results, lets the subclass gather
 * board details through ExtractMSPDeviceAttributes, then groups PHY lines into PHY objects. The
 * caller reads DeviceInfos and ExtractedPHYs only after that call has succeeded.
 * GiveSupportedUSBTransmissionFormat builds an MMD-extended transmission unless a subclass
 * overrides it.
 */
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.ServerCommandos;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;
using System.Collections.Generic;

namespace InterfaceToMSP430Library.MSPAPIs
{
    abstract public class IMSPAPI
    {
        private string[] _mspResponseMessage;
        private const string _phyIDIdentifcation = "PHYID";
        private const string _phyTypeIdentification = "PHYType";
        private const string _phyRevisionIdentification = "PHYRevision";
        /// <summary>
        /// Collects notes from the subclass pass and holds the PHY error text; it is cleared on
        /// each CollectMSPDeviceProperties call.
        /// </summary>
        protected string _errorMessage;
        private string _softwareRev;
        protected List<PHY> _extractedPHYs;
        public List<PHY> ExtractedPHYs { get => _extractedPHYs; }
        protected List<string> _deviceInfos;
        public List<string> DeviceInfos { get => _deviceInfos; }
        public string SoftwareRev { get => _softwareRev; }
        protected abstract void ExtractMSPDeviceAttributes(string[] mspMessage);

        private HexVal_2Byte _manufacturerIdentificationAddress = new HexVal_2Byte("0x2000");
        private BinVal_2Byte _tiIdentificationValue = new BinVal_2Byte("101000");

        /// <summary>
        /// Uses the same delimiter as GetAllMSPDevicesCommand, so the command and the API split
        /// lines the same way.
        /// </summary>
        protected char _delimitter = GetAllMSPDevicesCommand._toppicToContentDelimitter;

        public IMSPAPI(string SoftwareRev)
        {
            _softwareRev = SoftwareRev;
        }

        /// <summary>
        /// Builds one PHY per group of three PHY topic lines. For example, "PHYID: 1", "PHYType:
        /// DP83TG720" and "PHYRevision: 4" give PHY(1, "CS1.1", "DP83TG720"). It returns false on a
        /// non-integer ID or an incomplete group. An unfinished group at the end of the answer is
        /// dropped without error.
        /// </summary>
        private bool ExtractPHYs(string[] mspMessage)
        {
            int phyExtractedAttributes = 0;
            string phyRevision = string.Empty;
            string phyType = string.Empty;
            int phyID = int.MinValue;


            foreach (string line in mspMessage)
            {
                // Lines without a colon, such as the empty string after a trailing newline, are
                // skipped.
                if (line.Contains(_delimitter.ToString()))
                {
                    string[] seperatedLine = line.Split(_delimitter);
                    // Spaces are removed only from the topic. The value keeps its leading space,
                    // so the revision checks below compare against " 4" and " CS 1".
                    string topic = seperatedLine[0].Replace(" ", "");

                    if (topic == _phyIDIdentifcation)
                    {
                        // int.TryParse with default style allows surrounding whitespace, so " 1"
                        // parses as 1.
                        if (!int.TryParse(seperatedLine[1], out phyID))
                        {
                            _errorMessage = "The PHY ID " + seperatedLine[1] + " needs to be an integer.";
                            return false;
                        }
                        phyExtractedAttributes++;
                    }
                    else if (topic == _phyRevisionIdentification)
                    {
                        // The mapping only applies when PHYType came earlier in the same group. If
                        // PHYRevision comes first, phyType is still empty and the raw value is
                        // kept.
                        if (phyType == "DP83TG720")
                        {
                            if (seperatedLine[1] == " 4") phyRevision = "CS1.1";
                            else if (seperatedLine[1] == " CS 1") phyRevision = "CS1.0";
                            else phyRevision = seperatedLine[1];
                            phyExtractedAttributes++;
                        }
                        else
                        {
                            phyRevision = seperatedLine[1];
                            phyExtractedAttributes++;
                        }
                    }
                    else if (topic.Contains(_phyTypeIdentification))
                    {
                        phyType = seperatedLine[1].Replace(" ", "");
                        phyExtractedAttributes++;
                    }

                    // The counter counts topic lines, not distinct topics. Two PHYID lines and one
                    // PHYType reach three with no revision, and the check below then fails the
                    // whole call.
                    if (phyExtractedAttributes == 3)
                    {
                        if (phyID != int.MinValue && phyType != string.Empty && phyRevision != string.Empty)
                        {
                            _extractedPHYs.Add(new PHY(phyID, phyRevision, phyType));
                        }
                        else
                        {
                            _errorMessage = "To be able to identify a PHY device, the MSP needs to send these three properties of a PHY: PHYRevision, PHYType, PHYID.";
                            return false;
                        }

                        // Resets the group so the next three lines start a new PHY.
                        phyType = string.Empty;
                        phyRevision = string.Empty;
                        phyID = int.MinValue;
                        phyExtractedAttributes = 0;
                    }
                }
            }
            return true;
        }

        #region Interface


        /// <summary>
        /// Resets all results per call, so an instance can parse a new answer. The out message
        /// names why the PHYs could not be read. Missing-attribute notes only go to the protected
        /// error field and never fail the call.
        /// </summary>
        internal bool CollectMSPDeviceProperties(string[] mspMessage, out string errorMessage)
        {
            // The lists are replaced before the subclass runs, because ExtractMSPDeviceAttributes
            // adds to _deviceInfos.
            _mspResponseMessage = mspMessage;
            _deviceInfos = new List<string>();
            _extractedPHYs = new List<PHY>();
            _errorMessage = string.Empty;
            errorMessage = _errorMessage;
            ExtractMSPDeviceAttributes(mspMessage);
            if (!ExtractPHYs(mspMessage))
            {
                // ExtractPHYs assigns _errorMessage instead of appending, so on failure the caller
                // sees only the PHY error.
                errorMessage = _errorMessage;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The default builds an MMD-extended transmission; subclasses can override it to return
        /// another format.
        /// </summary>
        public virtual USBTransmissionFormat GiveSupportedUSBTransmissionFormat(DeciVal_2Bit phyID, HexVal_1Byte mmd, HexVal_2Byte regAddress, HexVal_2Byte message = null)
        {
            return new MMDExtendedTransmission(phyID, mmd, regAddress, message);
        }

        #endregion
    }
}
