/*
 * Opens the shared port on the given ComPort, sets the shared connected flag and reports true. On
 * failure it reports false and then throws an ArgumentException.
 */
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using System;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class ConnectToDeviceCommand : IServerCommand
    {
        private readonly ComPort _newPort;
        private readonly Action<bool> _callback;
        private bool[] _connected;

        public ConnectToDeviceCommand(bool[] connected, SerialportCommunication messanger, ComPort newPort, Action<bool> callback) : base(messanger)
        {
            _connected = connected;
            _newPort = newPort;
            _callback = callback;
        }

        public override void Execute()
        {
            var status = messanger.OpenConnection(_newPort);

            // A null status means the port was already open; it stays on its previous port name
            // and the flag is left unchanged.
            if (status != null)
            {
                if (status.Value)
                {
                    _connected[0] = true;
                    _callback(true);
                }
                else
                {
                    _callback(false);
                    throw new ArgumentException("Failed to open the Comport " + _newPort.PortName);
                }
            }
            else
            {
                _callback(false);
                throw new ArgumentException("Comport was still opened when atempting to open " + _newPort.PortName);
            }
        }
    }
}
