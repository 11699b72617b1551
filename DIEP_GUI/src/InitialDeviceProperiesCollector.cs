/*
 * For each device, connects through the shared communication server, then for every PHY reloads
 * the matching global scripts and every register image whose file name starts with the PHY type.
 * The first image that loads and passes its business-logic check becomes active. Its write and
 * read macros become delegates on the PHY, and the read macros are then run to fill the
 * master/slave, autonomous and MAC interface strings. Each asynchronous call becomes a blocking
 * step: a shared ManualResetEvent is reset, the call starts, and a callback sets the event;
 * _macroExecutionPointer tells the one status callback which field a result belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InterfaceToMSP430Library;
using System.IO;
using InterfaceToMSP430Library.PhysicalDevices;
using CoreLibrary.NumberFormats;
using PHYRegisterImageLibrary;
using System.Threading;
using CoreLibrary;
using InterfaceToMSP430Library.USBTransmissionFormats;


namespace DIEP_GUI
{
    /// <summary>
    /// This class implements a utility that gets the corresponding PRI when calling GetCorrespondingPRIFiles
    /// Additionally it tries to get the initial status of some macros defined in the PRI.
    /// </summary>
    class InitialDeviceProperiesCollector
    {
        private List<MSPDevice> _availableMSPDevices;
        private string _priPath;
        private string _globalscriptPath;
        private ICommunicationServer _communicationServer = CommunicationServer.GetServerInstance();
        /// <summary>
        /// Static, so every instance shares one gate; each wait pairs a Reset before the
        /// asynchronous call with a Set in its callback, so calls must not overlap or one callback
        /// could release another's wait.
        /// </summary>
        private static ManualResetEvent _mre = new ManualResetEvent(false);
        private PHY _currentPHY;
        /// <summary>
        /// Selects where SetInitialProperties stores a result: 0 for master/slave status, 1 for the
        /// autonomous state, any other value for the MAC interface.
        /// </summary>
        private int _macroExecutionPointer;

        public InitialDeviceProperiesCollector(List<MSPDevice> availableMSPDevices, string phyRegisterImagePath, string globalscriptPath)
        {
            this._globalscriptPath = globalscriptPath;
            this._availableMSPDevices = availableMSPDevices;
            this._priPath = phyRegisterImagePath;
            _communicationServer = CommunicationServer.GetServerInstance();
            CoreLibrary.Logger.SetLogManager("InitialDevicePropertiesCollector");
            Logger.LogMessage(logLevel.Info, "Initial Device Property Collector initiated.");
        }

        /// <summary>
        /// Leaves the device list and both paths null, so such an instance suits only
        /// LoadDDFMacros, which uses the communication server from the field initializer and none
        /// of those fields.
        /// </summary>
        public InitialDeviceProperiesCollector()
        {
        }

        /// <summary>
        /// Needs an instance built with the three-argument constructor, since it enumerates the
        /// device list and reads both folder paths.
        /// </summary>
        public void GetCorrespondingPRIFiles()
        {
            foreach (MSPDevice dev in _availableMSPDevices)
            {
                // The connect call returns before the connection is made; WaitOne blocks until
                // DeviceConnected sets the gate.
                _mre.Reset();
                _communicationServer.InvokeConnectToDevice(dev.ComPort, DeviceConnected);
                _mre.WaitOne();
                if (dev.Phys != null)
                {
                    foreach (PHY phy in dev.Phys)
                    {
                        // Clearing the active script and the list first keeps repeated runs from
                        // adding the same scripts twice.
                        phy.ActiveGlobalScript = null;
                        phy.AllGlobalScripts.Clear();
                        GetAllGlobalScripts(phy);
                        // The pattern is the PHY type followed by a wildcard, so for type X1 both
                        // X1_rev2.xml and X12.xml match.
                        string[] PRIFiles = Directory.GetFiles(_priPath, phy.PhyType + "*.xml");
                        phy.AllPossiblePRI.Clear();
                        if (PRIFiles.Length > 0)
                        {
                            Logger.LogMessage(logLevel.Info, "Found the following PRI for PHY " + phy.PhyType + ":\n");
                            PRIFiles.ToList().ForEach(n => Logger.LogMessage(logLevel.Info, n + "\n"));
                            foreach(string fileName in PRIFiles)
                            { 
                                try
                                {
                                    Logger.LogMessage(logLevel.Info, "Trying to load " + fileName + ": ...");
                                    PHYRegisterImageLibrary.PHYRegisterImage pri = PHYRegisterImageLibrary.PHYRegisterImageFactory.LoadRegisterImage(fileName);
                                    // An image that fails its business-logic check is skipped
                                    // without a log entry and never becomes a candidate or the
                                    // active image.
                                    if (!pri.CheckBuisnessLogic())
                                    {
                                        continue;
                                    }
                                    // Keeps only the text after the last backslash, so
                                    // pri\X1_rev2.xml is named X1_rev2.xml.
                                    pri.PriName = fileName.Split('\\').Last();
                                    phy.AllPossiblePRI.Add(pri);
                                    // Only the first accepted image becomes active and triggers
                                    // macro loading and status reads; later ones are only kept as
                                    // choices in AllPossiblePRI. If an earlier file threw before
                                    // being added, the next accepted file counts as the first.
                                    if (phy.AllPossiblePRI.Count == 1)
                                    {
                                        Logger.LogMessage(logLevel.Info, "set as active PRI\n" );
                                        phy.ActivePRI = pri;
                                        LoadSupportedMacros( dev, phy);
                                        GetInitialProperties(dev, phy);
                                    }
                                    Logger.LogMessage(logLevel.Info, "success\n");
                                }
                                catch (Exception e)
                                {
                                    // An exception from one file, including one raised by macro
                                    // loading or status reads for the first image, is logged and
                                    // the loop goes on; an image added before the throw stays in
                                    // the list and stays active.
                                    Logger.LogMessage(logLevel.Error, "Loading DDF failed due to the following error: " + e.Message + "\n");
                                }
                            }
                        }
                        else   
                        {
                            Logger.LogMessage(logLevel.Info, "No PRI found for PHY " + phy.PhyType + "\n");
                        }
                    }
                }
                // Runs for every device, including one whose Phys is null.
                _communicationServer.InvokeCloseDeviceConnection();
            }
        }

        /// <summary>
        /// Loads every file in the global script folder, named by its last path segment, and keeps
        /// a script only if its DataType before the first underscore equals the PHY type, so
        /// DataType X1_cfg is kept for PHY type X1. Files that fail to load are logged and skipped;
        /// the folder is read again for each PHY.
        /// </summary>
        private void GetAllGlobalScripts(PHY phy)
        {
            string[] files = System.IO.Directory.GetFiles(_globalscriptPath);

            foreach (string file in files)
            {
                string[] pathItem = file.Split('\\');
                try
                {
                    GlobalScript globalScript = GlobalScript.LoadGlobalScript(file, pathItem[pathItem.Count() - 1]);
                    if (globalScript.DataType.Split('_')[0] == phy.PhyType)
                    {
                        phy.AllGlobalScripts.Add(globalScript);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogMessage(logLevel.Error, " While loading the global script: " + file + " the following error occured: " + e.Message + " \n");
                }
            }
        }

        /// <summary>
        /// Only releases the wait in GetCorrespondingPRIFiles; the success flag is not read, so the
        /// PHYs are processed after a failed connection too.
        /// </summary>
        private void DeviceConnected(bool success)
        {
            _mre.Set();
        }

        /// <summary>
        /// Runs up to three read macros in a fixed order, each only if LoadSupportedMacros assigned
        /// its delegate, waiting for each result before the next. The pointer is set before each
        /// call because SetInitialProperties reads it; an exception from any call skips the
        /// remaining ones and logs the pointer of the failing macro.
        /// </summary>
        private void GetInitialProperties(MSPDevice dev, PHY phy)
        {
            _currentPHY = phy;
            _macroExecutionPointer = 0;
            try
            {
                if (phy.GetMasterSlaveStatus != null)
                {
                    _mre.Reset();
                    phy.GetMasterSlaveStatus(_communicationServer, SetInitialProperties);
                    _mre.WaitOne();
                }

                if (phy.GetAutonomousManagedState != null)
                {
                    _mre.Reset();
                    _macroExecutionPointer = 1;
                    phy.GetAutonomousManagedState(_communicationServer, SetInitialProperties);
                    _mre.WaitOne();
                }

                if (phy.GetMACMode != null)
                {
                    _mre.Reset();
                    _macroExecutionPointer = 2;
                    phy.GetMACMode(_communicationServer, SetInitialProperties);
                    _mre.WaitOne();
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(logLevel.Error, string.Format("Trying execute Macro {0} caused the following error:\n{1}", _macroExecutionPointer, e.Message));
            }
        }

        /// <summary>
        /// On success stores the returned string in the PHY field chosen by the pointer; on failure
        /// logs the macro name for that pointer with the returned text. Every branch, including the
        /// exception handler, sets the gate so the wait in GetInitialProperties returns.
        /// </summary>
        private void SetInitialProperties(bool success, string statusEnum)
        {
            try
            {
                if (success)
                {
                    if (this._macroExecutionPointer == 0)
                    {
                        _currentPHY.masterSlaveStatus = statusEnum;
                        _mre.Set();
                    }
                    else if (this._macroExecutionPointer == 1)
                    {
                        _currentPHY.autonomousStatus = statusEnum;
                        _mre.Set();
                    }
                    else
                    {
                        // Any pointer other than 0 or 1 lands here, so the value 2 used for the
                        // MAC read is stored as the active MAC interface.
                        _currentPHY.activeMACInterface = statusEnum;
                        _mre.Set();
                    }
                }
                else
                {
                    string status;
                    if (this._macroExecutionPointer == 0)
                    {
                        status = "GetMasterSlave";
                    }
                    else if (this._macroExecutionPointer == 1)
                    {
                        status = "GetAutonomousManagedState";
                    }
                    else
                    {
                        status = "GetMACInterface";
                    }
                    Logger.LogMessage(logLevel.Error, "Executing Macro " + status + " did not succeed: " + statusEnum + "\n");
                    _mre.Set();
                }
            }
            catch (Exception e)
            {
                _mre.Set();
                Logger.LogMessage(logLevel.Error, string.Format("Trying execute Macro {0} caused the following error:\n{1}", _macroExecutionPointer, e.Message));
            }
        }

        /// <summary>
        /// Needs a PHY whose ActivePRI is already set, since LoadSupportedMacros reads its
        /// metadata.
        /// </summary>
        internal void LoadDDFMacros(MSPDevice chosenMSP, PHY chosenPHY)
        {
            LoadSupportedMacros(chosenMSP, chosenPHY);
            GetInitialProperties(chosenMSP, chosenPHY);
        }

        private void LoadSupportedMacros(MSPDevice dev, PHY phy)
        {
            
            MSPMacroHandler mspMacroHandler;
            PHYRegisterImageMetadata metaData = phy.ActivePRI.Metadata;
            // Macros of a previously active PRI do not stay when this one lacks them.
            phy.SetAsMaster = phy.SetAsSlave = phy.HWReset = phy.SWReset = phy.SWRestart = null;
            phy.SetMACMode = null;
            phy.GetMasterSlaveStatus = phy.GetAutonomousManagedState = phy.GetSignalQualityIndex = phy.GetMACMode = null;
            if (metaData.WriteMacros != null)
            {
                // A fresh dictionary is made only when write macros exist; otherwise SetMACMode
                // stays null from the reset above.
                phy.SetMACMode = new Dictionary<string, Action<ICommunicationServer, Action<bool, System.Collections.Generic.List<string>>>>();
                foreach (PHYRegisterImageLibrary.Macros.WriteMacro writeMacro in metaData.WriteMacros)
                {
                    // A new handler is made for each macro, bound to the device API and the PHY
                    // ID.
                    mspMacroHandler = new MSPMacroHandler(dev.Api, new DeciVal_2Bit(phy.PhyID));
                    try
                    {
                        // The five fixed names need an exact match; a later macro with the same
                        // name replaces the delegate.
                        if (writeMacro.MacroName == "SetMaster")
                        {
                            phy.SetAsMaster = mspMacroHandler.GetWriteMacroDelegate(writeMacro);
                        }
                        else if (writeMacro.MacroName == "SetSlave")
                        {
                            phy.SetAsSlave = mspMacroHandler.GetWriteMacroDelegate(writeMacro);
                        }
                        else if (writeMacro.MacroName == "HWReset")
                        {
                            phy.HWReset = mspMacroHandler.GetWriteMacroDelegate(writeMacro);
                        }
                        else if (writeMacro.MacroName == "SWReset")
                        {
                            phy.SWReset = mspMacroHandler.GetWriteMacroDelegate(writeMacro);
                        }
                        else if (writeMacro.MacroName == "SWRestart")
                        {
                            phy.SWRestart = mspMacroHandler.GetWriteMacroDelegate(writeMacro);
                        }
                        else if (writeMacro.MacroName.Contains("MAC"))
                        {
                            // A name containing MAC and an underscore is stored under the text
                            // between its first and second underscore, so MAC_RMII gives key RMII;
                            // a later macro with the same key replaces the earlier one.
                            if (writeMacro.MacroName.Contains("_"))
                            {
                                string MACMode = writeMacro.MacroName.Split('_')[1];
                                phy.SetMACMode[MACMode] = mspMacroHandler.GetWriteMacroDelegate(writeMacro);
                            }
                            else
                            {
                                Logger.LogMessage(logLevel.Info, "Macro " + writeMacro.MacroName + " is not supported. The naming doesn't match the convention for MAC interface macros");
                            }
                        }
                        else
                        {
                            Logger.LogMessage(logLevel.Info, "Macro " + writeMacro.MacroName + " is not supported");
                            continue;
                        }
                        Logger.LogMessage(logLevel.Info, "Found Macro " + writeMacro.MacroName);
                    }
                    catch (Exception e)
                    {
                        // A macro whose delegate cannot be built is logged at Info level and the
                        // remaining macros are still loaded.
                        Logger.LogMessage(logLevel.Info, "Trying to load Macro " + writeMacro.MacroName + " caused the following error:\n" + e.Message);
                    }
                }

            }
            else
            {
                Logger.LogMessage(logLevel.Error, string.Format("{0} does not contain any metadata", phy.ActivePRI));
            }

            // Read macros are matched by exact name; GetSignalQuality is assigned here but
            // GetInitialProperties does not run it.
            if (metaData.ReadMacros != null)
            {
                foreach (PHYRegisterImageLibrary.Macros.ReadMacro readMacro in metaData.ReadMacros)
                {
                    mspMacroHandler = new MSPMacroHandler(dev.Api, new DeciVal_2Bit(phy.PhyID));
                    try
                    {
                        switch (readMacro.MacroName)
                        {
                            case "GetMasterSlave":
                                phy.GetMasterSlaveStatus = mspMacroHandler.GetReadMacroDelegate(readMacro);
                                Logger.LogMessage(logLevel.Info, "Found Macro " + readMacro.MacroName);
                                break;
                            case "BootstrapAutonomous":
                                phy.GetAutonomousManagedState = mspMacroHandler.GetReadMacroDelegate(readMacro);
                                Logger.LogMessage(logLevel.Info, "Found Macro " + readMacro.MacroName);
                                break;
                            case "GetSignalQuality":
                                phy.GetSignalQualityIndex = mspMacroHandler.GetReadMacroDelegate(readMacro);
                                Logger.LogMessage(logLevel.Info, "Found Macro " + readMacro.MacroName);
                                break;
                            case "MAC_GetMode":
                                phy.GetMACMode = mspMacroHandler.GetReadMacroDelegate(readMacro);
                                Logger.LogMessage(logLevel.Info, "Found Macro " + readMacro.MacroName);
                                break;
                            default:
                                Logger.LogMessage(logLevel.Info, "Macro " + readMacro.MacroName + " is not supported");
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(logLevel.Info, "Trying to load Macro " + readMacro.MacroName + " caused the following error:\n" + e.Message);
                    }
                }
            }
        }
    }
}
