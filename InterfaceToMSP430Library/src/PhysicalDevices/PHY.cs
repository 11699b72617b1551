using PHYRegisterImageLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLibrary.NumberFormats;
using CoreLibrary;

namespace InterfaceToMSP430Library.PhysicalDevices
{
    /// <summary>
    /// One detected PHY chip with its ID, revision, type and the register images and global scripts
    /// that can be loaded for it.
    /// </summary>
    public class PHY
    {

        private int _phyID;
        private DeciVal_2Bit _phyIDInNumberFormat;

        public DeciVal_2Bit PhyIDInNumberFormat => _phyIDInNumberFormat;

        private string _phyRevision;
        private string _phyType;
        private List<GlobalScript> _allGlobalScripts;
        private List<PHYRegisterImage> _allPossiblePRI;
        private PHYRegisterImage _activePRI;
        private GlobalScript _activeGlobalScript;

        /// <summary>
        /// These actions start as null and are filled in elsewhere; check them before invoking.
        /// Each one receives a communication server and a callback for the result.
        /// </summary>
        public Action<ICommunicationServer, Action<bool, List<string>>> SetAsMaster;
        public Action<ICommunicationServer, Action<bool, List<string>>> SetAsSlave;
        public Action<ICommunicationServer, Action<bool, List<string>>> HWReset;
        public Action<ICommunicationServer, Action<bool, List<string>>> SWReset;
        public Action<ICommunicationServer, Action<bool, List<string>>> SWRestart;
        /// <summary>
        /// SetMACMode maps a MAC mode name to the action that selects it.
        /// </summary>
        public Dictionary<string, Action<ICommunicationServer, Action<bool, List<string>>>> SetMACMode;
        public Action<ICommunicationServer, Action<bool, string>> GetMasterSlaveStatus;
        public Action<ICommunicationServer, Action<bool, string>> GetAutonomousManagedState;
        public Action<ICommunicationServer, Action<bool, string>> GetSignalQualityIndex;
        public Action<ICommunicationServer, Action<bool, string>> GetMACMode;
        public string autonomousStatus;
        public string masterSlaveStatus;
        public string activeMACInterface;



        /// <summary>
        /// Constructor method which suggests the necessities of a PHY by the standard
        /// </summary>
        /// <param name="id">PHY ID of the detected PHY</param>
        /// <param name="revision">PHY Revison of the PHY</param>
        /// <param name="type">The detected PHY type</param>
        public PHY(int id, string revision, string type)
        {
            _phyID = id;
            // The numeric ID is also kept in the number format used to address the PHY in
            // transmission formats.
            _phyIDInNumberFormat = new DeciVal_2Bit(_phyID);
            _phyType = type;
            _phyRevision = revision;
            // Both lists start empty rather than null, so callers can add to them at once.
            AllPossiblePRI = new List<PHYRegisterImage>();
            AllGlobalScripts = new List<GlobalScript>();
        }

        /// <summary>
        /// A property to get the PHY ID and also distinct it from an setter
        /// </summary>
        public int PhyID => _phyID;

        /// <summary>
        /// A property to get the PHY Revision and also distinct it from an setter
        /// </summary>
        public string PhyRevision => _phyRevision;

        /// <summary>
        /// A property to get the PHY Type and also distinct it from an setter
        /// </summary>
        public string PhyType => _phyType;

        /// <summary>
        /// All available PRIs which are possible to use and load it as active PRI
        /// </summary>
        public List<PHYRegisterImage> AllPossiblePRI
        {
            get { return _allPossiblePRI; }
            set { _allPossiblePRI = value; }
        }


        /// <summary>
        /// A property to get and distinct it with an setter
        /// </summary>
        public PHYRegisterImage ActivePRI
        {
            get { return _activePRI; }
            set
            {
                _activePRI = value;
            }
        }

        /// <summary>
        /// All possible Global Scripts which are loaded in the memory.
        /// Can be used to load the GS by value.
        /// </summary>
        public List<GlobalScript> AllGlobalScripts
        {
            get { return _allGlobalScripts; }
            set { _allGlobalScripts = value; }
        }


        /// <summary>
        /// A property to get and distinct it with an setter
        /// </summary>
        public GlobalScript ActiveGlobalScript
        {
            get { return _activeGlobalScript; }
            set
            {
                _activeGlobalScript = value;
            }
        }


    }
}
