/*
 * Runs the startup screen that searches for MSP devices and reports the result as text. The
 * constructor gets the shared communication server and starts the search at once.
 * ShowFoundComports receives the outcome, appends to CurrentInitStep through MainWindowViewModel's
 * static dispatcher, and shows either the Continue or the Retry buttons. It shows the
 * manual-connect button unless an exception intervenes. ContinueWithNextUI passes the stored
 * device list to _connectionSucceded subscribers, ConnectManual raises GoToManualConnect, and
 * RetryConnection restarts the search with the same status prefix.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CoreLibrary;
using System.IO;
using System.Diagnostics;
using InterfaceToMSP430Library.PhysicalDevices;

namespace DIEP_GUI
{
    public class InitializationViewModel : INotifyPropertyChanged
    {
        private string _currentInitStep { get; set; }
        public string CurrentInitStep
        {
            get { return _currentInitStep; }
            set
            {
                _currentInitStep = value;
                OnPropertyChanged("CurrentInitStep");
            }
        }
        /// <summary>
        /// Status prefix kept across retries; StartConnection sets it to the "All PHYs accepted."
        /// line when the configuration check passes, and every new search text starts with it.
        /// </summary>
        private string _initialCurrentStageContent;

        private bool _showManualConnectButton;
        private bool showRetryConnectionButton;
        public bool ShowRetryConnectionButtons
        {
            get { return showRetryConnectionButton; }
            set { showRetryConnectionButton = value; OnPropertyChanged("ShowRetryConnectionButtons"); }
        }
        private bool showContinueButton;
        public bool ShowContinueButton
        {
            get { return showContinueButton; }
            set { showContinueButton = value; OnPropertyChanged("ShowContinueButton"); }
        }
        /// <summary>
        /// Set only after a successful search that found at least one device, which is also the
        /// only case that shows the Continue button.
        /// </summary>
        private List<MSPDevice> _foundMSPDevices;
        public event Action<List<MSPDevice>> _connectionSucceded;
        public event Action GoToManualConnect;

        /// <summary>
        /// Reads MainWindowViewModel's static _softwareVersion when this instance is created.
        /// </summary>
        private string _softwareTitle = "Debug Interface for Ethernet PHYs" + "\n" + "Version: " + MainWindowViewModel._softwareVersion;
        public string SoftwareTitle
        {
            get
            {
                return _softwareTitle;
            }
        }

        private string _scriptHandlingDescription = @"For completely released devices required initializationscript is automatically loaded on an EVM from the MSP430.
For devices under development an individual script can be loaded via the page ""script handling""";
        public string ScriptHandlingDescription
        {
            get
            {
                return _scriptHandlingDescription;
            }
        }

        private static string _path = Directory.GetCurrentDirectory();

        public bool ShowManualConnectButton { get => _showManualConnectButton; set { _showManualConnectButton = value; OnPropertyChanged("ShowManualConnectButton"); } }
        private InterfaceToMSP430Library.ICommunicationServer _communicationServer;
        private const int _manFactCheck = 42;

        public InitializationViewModel()
        {
            _initialCurrentStageContent = "";
            Logger.SetLogManager("InitializationViewModel");
            Logger.LogMessage(logLevel.Info, "Instantiated InitializationView");
            showRetryConnectionButton = false;
            showContinueButton = false;
            _communicationServer = InterfaceToMSP430Library.CommunicationServer.GetServerInstance();
            StartConnection();
            Logger.LogMessage(logLevel.Info, "Started seach for devices");
        }
        private void StartConnection()
        {
            try
            {
                // True only when the configured CriticalRegionHandling equals the constant
                // _manFactCheck; the flag is passed to the device search and adds the acceptance
                // line to the prefix.
                var criticalRegionHandling = GUIConfig.GetInstance().CriticalRegionHandling == _manFactCheck;

                if (criticalRegionHandling)
                    _initialCurrentStageContent = "All PHYs accepted.\n";

                CurrentInitStep = _initialCurrentStageContent + "Searching MSP device...";
                // ShowFoundComports is the callback that receives the success flag, the device
                // list and a feedback text from the server.
                _communicationServer.InvokeGetAllMSPDevices(ShowFoundComports, criticalRegionHandling);
            }
            catch (Exception e)
            {
                Logger.LogMessage(logLevel.Error, "Communication was not able to be started, due to error: " + e.Message);
            }
        }
        private void AllManufacturerEnabled(bool success, string answer)
        {
            Logger.LogMessage(logLevel.Warning, "All PHYs are enabled");
        }
        /// <summary>
        /// Handles three outcomes: success with devices (list plus Continue), success with a null
        /// or empty list, and failure; the last two both append FAILED with the feedback and show
        /// the retry buttons.
        /// </summary>
        private void ShowFoundComports(bool success, List<MSPDevice> foundMSPDevices, string feedBack)
        {
            try
            {
                if (success)
                {
                    if (foundMSPDevices != null && foundMSPDevices.Count > 0)
                    {
                        Logger.LogMessage(logLevel.Warning, string.Format("Found devices: {0}", foundMSPDevices.Count));

                        foundMSPDevices.ForEach(n => Logger.LogMessage(logLevel.Info, n.ComPort.PortName == null ? "" : n.ComPort.PortName));
                        // CurrentInitStep changes run through MainWindowViewModel's static
                        // dispatcher; if it was never set, Invoke throws and the catch below only
                        // logs the error.
                        MainWindowViewModel._mainthread.Invoke(() => { CurrentInitStep += "succeded" + "\n" + "Found devices:" + "\n"; });

                        // Example: COM3 with 2 PHYs and COM5 with 1 give "COM3 including 2
                        // PHYs\nCOM5 including 1 PHYs\n", which is appended before the feedback
                        // text.
                        string comInfos = String.Empty;
                        foundMSPDevices.ForEach(n =>
                        {
                            comInfos += n.ComPort.PortName;
                            comInfos += $" including {n.Phys.Count} PHYs" + "\n";
                        });

                        MainWindowViewModel._mainthread.Invoke(() => { CurrentInitStep += comInfos + feedBack; });

                        // Stored before the Continue button appears, so ContinueWithNextUI has the
                        // list as soon as the user can press it.
                        this._foundMSPDevices = foundMSPDevices;
                        ShowContinueButton = true;
                    }
                    else
                    {
                        Logger.LogMessage(logLevel.Warning, "No MSP devices found" + "\n");
                        MainWindowViewModel._mainthread.Invoke(
                            () =>
                            {
                                CurrentInitStep += "FAILED." + "\n" + feedBack + "\n";
                            });
                        ShowRetryConnectionButtons = true;
                    }
                }
                else
                {
                    Logger.LogMessage(logLevel.Error, "Communication server failed, error saved in logfile");
                    MainWindowViewModel._mainthread.Invoke(() => { CurrentInitStep += "FAILED." + "\n" + feedBack + "\n"; });
                    ShowRetryConnectionButtons = true;
                }

                ShowManualConnectButton = true;
            }
            catch (Exception e)
            {
                Logger.LogMessage(logLevel.Error, "Error while evaluating the detected MSP devices, due to error: " + e.Message);
            }

        }

        /// <summary>
        /// Raises _connectionSucceded asynchronously on the dispatcher with the stored devices; if
        /// nothing has subscribed it throws ArgumentException rather than returning.
        /// </summary>
        internal void ContinueWithNextUI()
        {
            Logger.LogMessage(logLevel.Info, "Change back to MainWindow");
            if (this._connectionSucceded != null)
            {
                MainWindowViewModel._mainthread.BeginInvoke(this._connectionSucceded, this._foundMSPDevices);
            }
            else
            {
                throw new ArgumentException("ConnectionSucceded Event not logged.");
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached to GoToManualConnect.
        /// </summary>
        public void ConnectManual()
        {
            if (this.GoToManualConnect != null)
            {
                GoToManualConnect();
            }
        }

        /// <summary>
        /// Retries to connect to MSP device
        /// </summary>
        public void RetryConnection()
        {
            Logger.LogMessage(logLevel.Warning, string.Format("Retry Connection\n"));
            // Stays hidden until the next callback shows it again; StartConnection then sets
            // CurrentInitStep to the prefix plus the search text.
            ShowRetryConnectionButtons = false;
            CurrentInitStep = _initialCurrentStageContent + "Retry connection" + "\n";
            CurrentInitStep += "Searching MSP device...";
            this.StartConnection();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local makes the null check and the call use the same delegate even if a
            // handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
