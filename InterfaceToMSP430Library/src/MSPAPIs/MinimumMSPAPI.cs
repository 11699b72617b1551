/*
 * Adds the board details from an MSP answer (DIP switch position, board revision, mode, schematic
 * revision) to DeviceInfos as "Topic: value" strings. Missing details are appended as lines to the
 * shared error text and never stop the PHY parsing that the base class runs afterwards.
 */
using CoreLibrary;
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;

namespace InterfaceToMSP430Library.MSPAPIs
{
    public class MinimumMSPAPI : IMSPAPI
    {
        private const string _dipSwitchIdentification = "DIPSwitchposition";
        private const string _boardRevisionIdentification = "BoardRevision";
        private const string _modeIdentification = "Mode";
        private const string _schematicRevisionIdentification = "SchematicRevision";

        public MinimumMSPAPI(string SoftwareRev) : base(SoftwareRev)
        {
        }

        /// <summary>
        /// Scans every line. A topic that appears twice adds two entries, and each flag only
        /// records that its topic was seen at least once.
        /// </summary>
        protected override void ExtractMSPDeviceAttributes(string[] mspMessage)
        {
            bool dipSwitchExtracted = false;
            bool boardRevisionExtracted = false;
            bool modeExtracted = false;
            bool schematicRevisionExtracted = false;
            foreach (string line in mspMessage)
            {
                if (line.Contains(_delimitter.ToString()))
                {
                    string[] seperatedLine = line.Split(_delimitter);
                    string topic = seperatedLine[0].Replace(" ", "");
                    if (topic == _dipSwitchIdentification)
                    {
                        string value = "";
                        // The DIP value may itself contain colons, so every part after the topic
                        // is joined again. For example, "DIPSwitchposition: 1:0:1" gives " 1:0:1".
                        for (int i = 1; i < seperatedLine.Length; i++)
                        {
                            if (i != seperatedLine.Length - 1)
                            {
                                value += seperatedLine[i] + ":";
                            }
                            else value += seperatedLine[i];
                        }
                        _deviceInfos.Add("DIPSwitchposition: " + value);
                        dipSwitchExtracted = true;
                    }
                    else if (topic == _boardRevisionIdentification)
                    {
                        // Only the first part after the topic is kept, so "BoardRevision: A:B"
                        // stores " A"; the leading space is kept.
                        _deviceInfos.Add("BoardRevision: " + seperatedLine[1]);
                        boardRevisionExtracted = true;
                    }
                    else if (topic == _modeIdentification)
                    {
                        _deviceInfos.Add("Mode: " + seperatedLine[1]);
                        modeExtracted = true;
                    }
                    else if (topic == _schematicRevisionIdentification)
                    {
                        _deviceInfos.Add("SchematicRevision: " + seperatedLine[1]);
                        schematicRevisionExtracted = true;
                    }

                }
            }

            // Each missing topic adds one newline-terminated note, so an answer with none of the
            // four gives four lines.
            if (!boardRevisionExtracted) _errorMessage += "Board Revision could not be found.\n";
            if (!dipSwitchExtracted) _errorMessage += "Dip Switch position could not be found.\n";
            if (!modeExtracted) _errorMessage += "Mode information could not be found.\n";
            if (!schematicRevisionExtracted) _errorMessage += "Schematic Revision could not be found.\n";
        }



    }
}
