using System.Collections.Generic;
using System.Linq;
using InterfaceToMSP430Library.MSPAPIs;
using PHYRegisterImageLibrary;

namespace InterfaceToMSP430Library.PhysicalDevices
{
    /// <summary>
    /// This class contains all attributes of a detected MSP430 device.
    /// </summary>
    public class MSPDevice
    {
        private ComPort _comPort;
        private string _boardType;
        private IMSPAPI _api;
        private List<string> _deviceInfos;
        private List<PHY> _phys;

        /// <summary>
        /// Constructor which takes relevant information
        /// </summary>
        /// <param name="comPort">Com port where the device was detected with</param>
        /// <param name="boardType">What kind of board with MSP microcontroller is the device.</param>
        /// <param name="api">API instance object which was used to communicated with the device</param>
        /// <param name="deviceInfos">All information which could be received from the device.</param>
        /// <param name="phys">How many PHYs are available and their PHY IDs</param>
        public MSPDevice(ComPort comPort, string boardType, IMSPAPI api, List<string> deviceInfos, List<PHY> phys)
        {
            _comPort = comPort;
            _boardType = boardType;
            _api = api;
            _deviceInfos = deviceInfos;
            // The lists are stored as given and not copied, so changes made by the API to its
            // lists show up here too.
            _phys = phys;
            
        }

        public List<PHY> Phys => _phys;

        public List<string> DeviceInfos => _deviceInfos;

        public IMSPAPI Api => _api;

        public string BoardType => _boardType;

        public ComPort ComPort => _comPort;
    }
}
