/*
 * Applies new serial settings to the shared port. If the port was open it is closed, reconfigured
 * and reopened on the same ComPort, and the callback reports the result. If the port was closed,
 * only the settings change and the callback isn't called.
 */
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using System;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class ChangeUSBSettingsCommand : IServerCommand
    {
        private readonly ComPort _currentCOMPort;
        private readonly Action<bool> _callback;
        private readonly USBSettings _newUSBSettings;

        public ChangeUSBSettingsCommand(Action<bool> callback, SerialportCommunication messanger, USBSettings newUSBSettings, ComPort currentCOMPort) : base(messanger)
        {
            _currentCOMPort = currentCOMPort;
            _callback = callback;
            _newUSBSettings = newUSBSettings;
        }

        public override void Execute()
        {
            // Remembers whether the port must be reopened after the change.
            bool isOpened = false;

            if (messanger.IsOpened()) 
            { 
                messanger.CloseConnection();
                isOpened = true;
            }
            

            messanger.SetUSBSettings(_newUSBSettings);

            if (isOpened)
            {
                var status = messanger.OpenConnection(_currentCOMPort);
                // A null status means the port was still open. On null or false the callback gets
                // false before the ArgumentException leaves Execute.
                if (status != null) {
                    if (status.Value)
                        _callback(true);
                    else
                    {
                        _callback(false);
                        throw new ArgumentException("Failed to open the Comport " + _currentCOMPort.PortName); 
                    }
                }
                else 
                {
                    _callback(false);
                    throw new ArgumentException("Comport was still opened when atempting to open " + _currentCOMPort.PortName); 
                }
            }

        }
    }
}
