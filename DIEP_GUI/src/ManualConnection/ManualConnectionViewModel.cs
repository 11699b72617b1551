using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CoreLibrary;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;

namespace DIEP_GUI.ManualConnection
{
    /// <summary>
    /// Lists the serial ports, asks the board on the chosen one for its identification and, once a
    /// PHY is chosen, hands the board and PHY on to the application menu.
    /// </summary>
    public class ManualConnectionViewModel : INotifyPropertyChanged
    {
        private readonly ICommunicationServer _communicationServer = CommunicationServer.GetServerInstance();
        private List<ComPort> _ports;
        private MSPDevice _foundDevice;
        private string _answer = "";

        public event Action<MSPDevice, PHY> InvokeChangeToExecutionOverview;

        public ManualConnectionViewModel()
        {
            Logger.SetLogManager("ManualConnection");
            ListPorts();
        }

        public List<ComPort> Ports
        {
            get { return _ports; }
            private set { _ports = value; OnPropertyChanged(); }
        }

        public MSPDevice FoundDevice
        {
            get { return _foundDevice; }
            private set { _foundDevice = value; OnPropertyChanged(); }
        }

        public string Answer
        {
            get { return _answer; }
            private set { _answer = value; OnPropertyChanged(); }
        }

        public void ListPorts()
        {
            _communicationServer.InvokeGetAllPossibleComports((success, ports) => Ports = success ? ports : new List<ComPort>());
        }

        /// <summary>
        /// Shows the board's answer; when it identifies a board, its PHYs' register images and
        /// global scripts are looked up the way the PHY choice does, and its PHYs are offered.
        /// </summary>
        public void Connect(ComPort port)
        {
            FoundDevice = null;
            Answer = "Connecting to " + port.PortName + "...";
            _communicationServer.InvokeInitializationMessage(port, (success, answer, device) =>
                MainWindowViewModel._mainthread.BeginInvoke(new Action(() =>
                {
                    Answer = answer ?? "";
                    if (device == null)
                    {
                        Answer += "\nNo board could be identified on " + port.PortName + ".";
                        return;
                    }
                    new InitialDeviceProperiesCollector(new List<MSPDevice> { device }, MainWindowViewModel._deviceDescriptionFilePath, MainWindowViewModel._globalScriptsPath).GetCorrespondingPRIFiles();
                    FoundDevice = device;
                })));
        }

        public void ChoosePHY(PHY phy)
        {
            Logger.LogMessage(logLevel.Info, "Manually chosen PHY: " + phy.PhyType);
            InvokeChangeToExecutionOverview?.Invoke(FoundDevice, phy);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
