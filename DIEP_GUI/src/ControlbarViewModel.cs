/*
 * Drives the control bar and the main content area of the GUI through a sequence of views. It
 * starts at an initialization view, goes on to either a PHY choice view or a manual connection
 * view, and ends at an application menu bound to one PHY of one MSP device. Each navigation method
 * swaps ActiveView, subscribes to the new view's events and sets the bound flags for back buttons,
 * connection status and macro buttons, which raise PropertyChanged so bindings refresh. State
 * shared across views is the communication server from GetServerInstance, the last list of found
 * devices and the active PHY. Macro commands call delegates held by the active PHY, and results
 * flow back through the ErrorOccurred and ChangeSucceeded actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CoreLibrary;
using DIEP_GUI.ApplicationMenu;
using DIEP_GUI.ManualConnection;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;

namespace DIEP_GUI
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand: every bound setter passes its own name to
    /// OnPropertyChanged, while the Header properties store their value without notifying.
    /// </summary>
    public class ControlbarViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Takes the shared communication server and shows a fresh initialization view, wiring its
        /// success event to the PHY choice and its manual request to the manual connection view;
        /// BackToInitialView repeats the same wiring.
        /// </summary>
        public ControlbarViewModel()
        {
            _communicationServer = CommunicationServer.GetServerInstance();

            //Initial view - first device list is created here
            var initView = new InitializationView();
            // The event hands over the list of detected devices, which ChangeToPHYChoice caches in
            // _foundDevices.
            initView.initVM._connectionSucceded += ChangeToPHYChoice;
            initView.initVM.GoToManualConnect += ChangetoManualConnect;
            ActiveView = initView;
        }

        /// <summary>
        /// Resets all macro state, shows navigation with only the way back to the initial view
        /// enabled, and then shows a manual connection view whose result is routed to
        /// ChangeToApplicationMenu.
        /// </summary>
        internal void ChangetoManualConnect()
        {
            SetAllMacroShortcutsBack();
            NavigationVisibility = true;
            EnableBackToManualConnect = false;
            EnableBackToInitialView = true;
            EnableBackToPHYChoice = false;

            // Any device connection opened from an earlier application menu is closed before the
            // manual view is shown.
            _communicationServer.InvokeCloseDeviceConnection();

            var manualConnectView = new ManualConnectionView();
            manualConnectView.manualConnectionVM.InvokeChangeToExecutionOverview += ChangeToApplicationMenu;
            ActiveView = manualConnectView;
        }

        /// <summary>
        /// Rebuilds the PHY choice from the cached _foundDevices instead of scanning again; if that
        /// list is still null, ChangeToPHYChoice throws ArgumentException and the application shuts
        /// down.
        /// </summary>
        internal void BacktoPHYChoice()
        {
            EnableBackToPHYChoice = false;
            SetAllMacroShortcutsBack();
            ChangeToPHYChoice(_foundDevices);
        }

        /// <summary>
        /// Hides navigation completely and clears every back flag, so the user starts over; the old
        /// connection is closed before a new initialization view and its event wiring are created.
        /// </summary>
        internal void BackToInitialView()
        {
            SetAllMacroShortcutsBack();
            EnableBackToInitialView = false;
            EnableBackToManualConnect = false;
            EnableBackToPHYChoice = false;
            NavigationVisibility = false;

            _communicationServer.InvokeCloseDeviceConnection();

            InitializationView initView = new InitializationView();
            initView.initVM._connectionSucceded += ChangeToPHYChoice;
            initView.initVM.GoToManualConnect += ChangetoManualConnect;
            ActiveView = initView;
        }

        /// <summary>
        /// Puts the control bar back into its disconnected state; every navigation path calls this
        /// before switching, because CheckMacroSupport only ever enables buttons and relies on this
        /// reset to turn them off.
        /// </summary>
        private void SetAllMacroShortcutsBack()
        {
            ConectionStatusVisibility = false;
            Enable_MasterSlaveChoice = false;
            Enable_SWReset = false;
            Enable_SWRestart = false;
            Enable_HWReset = false;
            Enable_MacIFMenu = false;
            MasterMode = false;
            SlaveMode = false;
            // ClearMACInterfaceMenu is invoked without a null check, so the delegate must be
            // assigned before any navigation happens.
            ClearMACInterfaceMenu();
            PHYSettingsVisibility = false;
            ResetButtonVisibility = false;
        }

        /// <summary>
        /// Caches the device list, runs the property collector over it and shows the three-PHY
        /// choice view. Any exception ends in a message box, a log entry and application shutdown,
        /// so a failure here never leaves a half-built view on screen.
        /// </summary>
        private void ChangeToPHYChoice(List<MSPDevice> foundDevices) //erst nach erfolgreichem Verbinden wechselt das den View!
        {
            try
            {
                NavigationVisibility = true;
                EnableBackToInitialView = true;
                EnableBackToManualConnect = true;
                Logger.SetLogManager("Controlbar");
                Logger.LogMessage(logLevel.Info, "ChangeToPHYChoice started");
                // The list is stored before the null check, so a null argument also overwrites the
                // cached list.
                _foundDevices = foundDevices;

                if (_foundDevices == null)
                {
                    throw new ArgumentException("COM devices list is null");
                }

                Logger.LogMessage(logLevel.Debug, "Found devices:");
                // The ?? "" keeps a device without a port name from passing null to the logger.
                _foundDevices.ForEach(n => Logger.LogMessage(logLevel.Debug, n.ComPort.PortName ?? ""));

                //Setup
                var initPropertyCollector = new InitialDeviceProperiesCollector(_foundDevices, MainWindowViewModel._deviceDescriptionFilePath, MainWindowViewModel._globalScriptsPath);
                Logger.LogMessage(logLevel.Info, "Starting initial device property collector");
                // Runs before the choice view is built, so a failure here reaches the catch blocks
                // below without the view being shown.
                initPropertyCollector.GetCorrespondingPRIFiles();

                var phyChoiceView = new ThreePhyChoicesView();
                Logger.LogMessage(logLevel.Info, "Starting visualisation of Com selection");
                phyChoiceView.VisualizeComSelection(foundDevices);
                phyChoiceView.phyIsChosen += ChangeToApplicationMenu;

                ActiveView = phyChoiceView;
            }
            catch (ArgumentException expt)
            {
                // Both catch blocks show the same message and end the application; they differ
                // only in what is written to the log.
                System.Windows.Forms.MessageBox.Show("ChangeToPHYChoice initialization failed. Detailed information can be found in the Logfile in " + MainWindowViewModel._localAppFolder + "\n\n");
                Logger.LogMessage(logLevel.Error, expt.Message);   //Logs the error in the log file, hopefully
                Application.Current.Shutdown(); //kills the whole application
            }
            catch (Exception expt)
            {
                System.Windows.Forms.MessageBox.Show("ChangeToPHYChoice initialization failed. Detailed information can be found in the Logfile in " + MainWindowViewModel._localAppFolder + "\n\n");
                Logger.LogMessage(logLevel.Error, $"Unknown exception. Exceptiontype: {expt.GetType().ToString()}; Exception Message: {expt.Message}");
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Turns the text from the choice view into a PHY number and finds that PHY on the device.
        /// For example "x_2" splits into "x" and "2" and gives 2; "x_2_y" also gives 2, because
        /// only the second part is read. Text without an underscore throws ArgumentException, and a
        /// non-numeric second part makes Convert.ToInt32 throw FormatException; neither is caught
        /// in this method.
        /// </summary>
        private void ChangeToApplicationMenu(string PhyNb, MSPDevice chosenMSPDev)
        {
            int numChosenPhy;
            PHY chosenPHY = null;

            if (PhyNb.Contains("_"))
            {
                numChosenPhy = Convert.ToInt32(PhyNb.Split('_')[1]);
            }
            else
            {
                throw new ArgumentException("Internal format error: Phy number has an unsupported format.");
            }

            //determine the corresponding Phy device for the found PHY nb
            foreach (var phy in chosenMSPDev.Phys)
            {
                if (phy.PhyID == numChosenPhy)
                {
                    chosenPHY = phy;
                    Logger.LogMessage(logLevel.Info, $"Chosen PHY device number: {numChosenPhy}");
                }
            }
            ChangeToApplicationMenu(chosenMSPDev, chosenPHY);
        }

        /// <summary>
        /// Stores the PHY, fills the status texts, requests the device connection and then shows
        /// the full menu when the PHY has an ActivePRI, or the reduced menu when it does not.
        /// </summary>
        private void ChangeToApplicationMenu(MSPDevice chosenMSPDev, PHY chosenPHY)
        {
            Logger.LogMessage(logLevel.Info, "Active MSPdevice COM Port: " + chosenMSPDev.ComPort.PortName);
            Logger.SetLogManager("Controlbar");
            Logger.LogMessage(logLevel.Info, "ChangeToExecutionOverview started");
            // Set before the connection request so that ConnectionSucceded, which reads
            // _activePHY, works with the newly chosen PHY.
            _activePHY = chosenPHY;
            try
            {
                ConectionStatusVisibility = true;
                ConnectedCOM = "Connected with COM Port: " + chosenMSPDev.ComPort.PortName;
                ConnectedPHY = "PHY type: " + _activePHY.PhyType;
                EnableBackToManualConnect = true;
                EnableBackToPHYChoice = ActiveView.GetType() != typeof(ManualConnectionView); //disabled when using manual connection: no PHY choice to go back to

                // The connection result arrives through ConnectionSucceded, which starts the
                // signal-quality routine on success and calls ErrorOccurred on failure.
                _communicationServer.InvokeConnectToDevice(chosenMSPDev.ComPort, ConnectionSucceded);

                if (_activePHY.ActivePRI != null)//if a PRIFile has been found, start with the regular menu
                {
                    // This must be checked before ActiveView is replaced below, since it is how
                    // the manual connection path is recognized.
                    if (ActiveView.GetType() == typeof(ManualConnectionView))//in case user used Manual Connection - get needed additional information
                    {
                        // ChangeToPHYChoice, which runs the collector for detected devices, was
                        // not on the manual route, so the macros are loaded here, before
                        // CheckMacroSupport reads the macro delegates on _activePHY.
                        var initPropertyCollector = new InitialDeviceProperiesCollector(_foundDevices, MainWindowViewModel._deviceDescriptionFilePath, MainWindowViewModel._globalScriptsPath);
                        initPropertyCollector.LoadDDFMacros(chosenMSPDev, _activePHY);
                    }

                    PHYSettingsVisibility = true;
                    ResetButtonVisibility = true;
                    // CreateMACInterfaceSelection is invoked without a null check and runs only on
                    // this full-menu path.
                    CheckMacroSupport();
                    CreateMACInterfaceSelection();
                    ConnectionMode = $"Connection Mode: {_activePHY.masterSlaveStatus} ";
                    DDFName = "Active DDF: " + _activePHY.ActivePRI.PriName;
                    Logger.LogMessage(logLevel.Debug, ConnectedCOM + "; " + ConnectedPHY);

                    // false selects the full menu; unlike the reduced branch, both success and
                    // failure events are wired.
                    var applicationMenu = new ApplicationMenuView(chosenMSPDev, _activePHY, false);
                    applicationMenu.MacroExecutionSucceded += ChangeSucceeded;
                    applicationMenu.MacroExecutionFailed += ErrorOccurred;
                    ActiveView = applicationMenu;
                }
                else//continue with the very reduced menu - only manual read and write is supported
                {
                    ConnectionMode = "Connection Mode: Not supported";
                    SignalQuality = "Signal Quality: Not supported";
                    DDFName = "Active DDF: none selected";
                    System.Windows.Forms.MessageBox.Show("The chosen PHY has no corresponding register image file.\nTherefore most of the features of this tool will be deactivated.");
                    Logger.LogMessage(logLevel.Debug, "The chosen PHY has no corresponding register image file. Entering reduced ExecutionOverview.");
                    // true selects the reduced menu. Only its tabs' errors are reported here, and
                    // the PHY settings and reset buttons stay hidden.
                    var applicationMenu = new ApplicationMenuView(chosenMSPDev, _activePHY, true);
                    applicationMenu.MacroExecutionFailed += ErrorOccurred;
                    ActiveView = applicationMenu;
                }
            }
            catch (ArgumentException expt)
            {
                System.Windows.Forms.MessageBox.Show("Change to ExecutionOverview failed. Detailed information can be found in the Logfile in " + MainWindowViewModel._localAppFolder + "\n\n");
                Logger.LogMessage(logLevel.Error, expt.Message ?? "");   //Logs the error in the log file, hopefully
                Application.Current.Shutdown(); //kills the whole application
            }
            catch (Exception expt)
            {
                System.Windows.Forms.MessageBox.Show("ChangeToExecutionOverview initialization failed. Detailed information can be found in the Logfile in " + MainWindowViewModel._localAppFolder + "\n\n");
                Logger.LogMessage(logLevel.Error, $"Unknown exception. Exceptiontype: {expt.GetType().ToString()}; Exception Message: {expt.Message}");
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Enables each button only when the PHY carries the matching delegate; the master/slave
        /// choice needs both delegates. The mode flags compare exact strings, so a status such as
        /// "Unknown" leaves both MasterMode and SlaveMode false.
        /// </summary>
        private void CheckMacroSupport()
        {
            if (_activePHY.SetAsMaster != null && _activePHY.SetAsSlave != null)
            {
                Enable_MasterSlaveChoice = true;
                MasterMode = _activePHY.masterSlaveStatus == "Master";
                SlaveMode = _activePHY.masterSlaveStatus == "Slave";
            }
            if (_activePHY.SWReset != null)
            {
                Enable_SWReset = true;
            }
            if (_activePHY.SWRestart != null)
            {
                Enable_SWRestart = true;
            }
            if (_activePHY.HWReset != null)
            {
                Enable_HWReset = true;
            }
            if (_activePHY.SetMACMode != null)
            {
                Enable_MacIFMenu = true;
            }
        }

        /// <summary>
        /// Every macro command follows one pattern: it calls the PHY's delegate with the server and
        /// ReactOnChangedSettings. The delegates are called without a null check, and
        /// CheckMacroSupport is the only place where their presence is tested.
        /// </summary>
        internal void SwitchMACInterface(string selectedInterface)
        {
            _activePHY.SetMACMode[selectedInterface](_communicationServer, ReactOnChangedSettings);
        }
        internal void ExecuteSWReset()
        {
            _activePHY.SWReset(_communicationServer, ReactOnChangedSettings);
        }

        internal void ExecuteHWReset()
        {
            _activePHY.HWReset(_communicationServer, ReactOnChangedSettings);
        }

        internal void ExecuteSWRestart()
        {
            _activePHY.SWRestart(_communicationServer, ReactOnChangedSettings);
        }

        internal void SwitchToMasterMode()
        {
            _activePHY.SetAsMaster(_communicationServer, ReactOnChangedSettings);
        }

        internal void SwitchToSlaveMode()
        {
            _activePHY.SetAsSlave(_communicationServer, ReactOnChangedSettings);
        }

        /// <summary>
        /// Callback for InvokeConnectToDevice. On success it registers the PHY's signal-quality
        /// query as a routine on the server with ShowSignalQuality as its handler, or shows "Not
        /// supported" when the PHY has no such query.
        /// </summary>
        private void ConnectionSucceded(bool connected)
        {
            if (connected)
            {
                if (_activePHY.GetSignalQualityIndex != null)
                {
                    _communicationServer.SetRoutine(_activePHY.GetSignalQualityIndex, ShowSignalQuality);
                }
                else
                {
                    SignalQuality = "Signal Quality: Not supported";
                }
                ChangeSucceeded();
            }
            else
            {
                ErrorOccurred();
            }
        }

        /// <summary>
        /// Failed answers are ignored, so the last successful reading stays displayed.
        /// </summary>
        private void ShowSignalQuality(bool success, string answer)
        {
            if (success)
            {
                SignalQuality = "Signal Quality: " + answer;
            }
        }

        /// <summary>
        /// Only the success flag is used; the answers themselves are discarded.
        /// </summary>
        private void ReactOnChangedSettings(bool success, List<string> answers)
        {
            if (success)
            {
                ChangeSucceeded();
            }
            else
            {
                ErrorOccurred();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        //variables
        public USBSettings _currentUSBSettings = USBSettings.GetInstance();
        /// <summary>
        /// These are public fields holding the shared instances, not notifying properties.
        /// </summary>
        public GUIConfig _currentGUIConfig = GUIConfig.GetInstance();

        /// <summary>
        /// Fixed column labels; their properties never raise PropertyChanged, so changing them
        /// after binding does not refresh the view.
        /// </summary>
        private string _headerBoudrate = "Baudrate";
        private string _headerHandshake = "Handshake";
        private string _headerDiscardNull = "Discard null";
        private string _headerParity = "Parity bits";
        private string _headerStopBits = "Stop bits";
        private string _headerDatabits = "Databits";
        private string _headerTimeout = "MSP response timeout";
        private string _headerRoutinePollFrequ = "SQI poll frequency";

        private UserControl _activeView;
        private ICommunicationServer _communicationServer;

        private bool _conectionStatusVisibility;
        private string _signalQuality;
        private string _connectedPHY;
        private string _connectedCOM;
        private string _connectionMode;
        private string _ddfName;
        private bool _resetButtonVisibility = false;

        private bool enable_SWReset = false;
        private bool enable_HWReset = false;
        private bool enable_SWRestart = false;
        private bool _phySettingsVisibility = false;

        private bool masterMode = false;
        private bool slaveMode = false;
        private bool enable_MacIFMenu = false;
        private bool enable_MasterSlaveChoice = false;
        private bool _navigationVisibility = false;
        private bool _enableBackToPHYChoice = false;
        private bool _enableBackToManualConnect = false;
        private bool _enableBackToInitialView = false;

        /// <summary>
        /// Replaced on every change to the application menu and read by each macro method and by
        /// ConnectionSucceded; null until the first PHY is chosen.
        /// </summary>
        private PHY _activePHY;
        /// <summary>
        /// Set only by ChangeToPHYChoice and kept across back navigation, so BacktoPHYChoice can
        /// rebuild the choice view without a new scan.
        /// </summary>
        private List<MSPDevice> _foundDevices = null;

        //getters & setters
        public string HeaderTimeout { get { return _headerTimeout; } internal set { _headerTimeout = value; } }
        public string HeaderBoudRate { get { return _headerBoudrate; } internal set { _headerBoudrate = value; } }
        public string HeaderHandshake { get { return _headerHandshake; } internal set { _headerHandshake = value; } }
        public string HeaderDiscardNull { get { return _headerDiscardNull; } internal set { _headerDiscardNull = value; } }
        public string HeaderParity { get { return _headerParity; } internal set { _headerParity = value; } }
        public string HeaderStopBits { get { return _headerStopBits; } internal set { _headerStopBits = value; } }
        public string HeaderDatabits { get { return _headerDatabits; } internal set { _headerDatabits = value; } }
        /// <summary>
        /// Unlike the other headers, this setter is public.
        /// </summary>
        public string HeaderRoutinePollFrequ { get { return _headerRoutinePollFrequ; } set { _headerRoutinePollFrequ = value; } }

        /// <summary>
        /// The notifying setters raise PropertyChanged even when the value is unchanged.
        /// </summary>
        public string SignalQuality { get { return _signalQuality; } set { _signalQuality = value; OnPropertyChanged("SignalQuality"); } }
        public string ConnectedPHY { get { return _connectedPHY; } set { _connectedPHY = value; OnPropertyChanged("ConnectedPHY"); } }
        public string ConnectedCOM { get { return _connectedCOM; } set { _connectedCOM = value; OnPropertyChanged("ConnectedCOM"); } }
        public string ConnectionMode { get { return _connectionMode; } set { _connectionMode = value; OnPropertyChanged("ConnectionMode"); } }
        public string DDFName { get { return _ddfName; } set { _ddfName = value; OnPropertyChanged("DDFName"); } }
        public bool ConectionStatusVisibility { get { return _conectionStatusVisibility; } set { _conectionStatusVisibility = value; OnPropertyChanged("ConectionStatusVisibility"); } }

        //macro buttons
        public bool Enable_SWReset { get { return enable_SWReset; } set { enable_SWReset = value; OnPropertyChanged("Enable_SWReset"); } }
        public bool Enable_HWReset { get { return enable_HWReset; } set { enable_HWReset = value; OnPropertyChanged("Enable_HWReset"); } }
        public bool Enable_SWRestart { get { return enable_SWRestart; } set { enable_SWRestart = value; OnPropertyChanged("Enable_SWRestart"); } }
        public bool ResetButtonVisibility { get { return _resetButtonVisibility; } set { _resetButtonVisibility = value; OnPropertyChanged("ResetButtonVisibility"); } }
        public bool PHYSettingsVisibility { get { return _phySettingsVisibility; } set { _phySettingsVisibility = value; OnPropertyChanged("PHYSettingsVisibility"); } }

        public bool SlaveMode { get { return slaveMode; } set { slaveMode = value; OnPropertyChanged("SlaveMode"); } }
        public bool MasterMode { get { return masterMode; } set { masterMode = value; OnPropertyChanged("MasterMode"); } }
        public bool Enable_MacIFMenu { get { return enable_MacIFMenu; } set { enable_MacIFMenu = value; OnPropertyChanged("Enable_MacIFMenu"); } }
        public bool Enable_MasterSlaveChoice { get { return enable_MasterSlaveChoice; } set { enable_MasterSlaveChoice = value; OnPropertyChanged("Enable_MasterSlaveChoice"); } }

        //navigation
        public bool NavigationVisibility { get { return _navigationVisibility; } set { _navigationVisibility = value; OnPropertyChanged("NavigationVisibility"); } }
        public bool EnableBackToPHYChoice { get { return _enableBackToPHYChoice; } set { _enableBackToPHYChoice = value; OnPropertyChanged("EnableBackToPHYChoice"); } }
        public bool EnableBackToInitialView { get { return _enableBackToInitialView; } set { _enableBackToInitialView = value; OnPropertyChanged("EnableBackToInitialView"); } }
        public bool EnableBackToManualConnect { get { return _enableBackToManualConnect; } set { _enableBackToManualConnect = value; OnPropertyChanged("EnableBackToManualConnect"); } }

        public PHY ActivePHY { get { return _activePHY; } }
        /// <summary>
        /// Assigning a view swaps the displayed content; ChangeToApplicationMenu reads the type of
        /// the current view before replacing it to tell the manual path from the PHY choice path.
        /// </summary>
        public UserControl ActiveView { get { return _activeView; } set { _activeView = value; OnPropertyChanged("ActiveView"); } }

        //delegates
        public Action ErrorOccurred { get; internal set; }
        public Action ChangeSucceeded { get; internal set; }
        public Action CreateMACInterfaceSelection { get; internal set; }
        public Action ClearMACInterfaceMenu { get; internal set; }

        /// <summary>
        /// Setters pass their names explicitly; when called with no argument from inside a
        /// property, CallerMemberName fills in that property's name.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
