/*
 * Holds the GUI's saved settings as one shared instance, which is read from and written to an XML
 * file through an ISerializeObject. LoadInstance should run first. It loads a new object from the
 * given path, makes it the shared instance and records the path for later saves. It also passes
 * the loaded USB settings to USBSettings and then keeps what USBSettings.GetInstance returns.
 * SaveConfig writes the current instance back to the recorded path. The two static lists give the
 * allowed choices for timeout and polling interval.
 */
using CoreLibrary.Serialization;
using InterfaceToMSP430Library.SerialportInteraction;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DIEP_GUI
{
    [DataContract]
    public class GUIConfig
    {
        private string _configPath = null;
        private ISerializeObject _serializer;
        private USBSettings _currentSettings;
        private Dictionary<string, List<string>> _initializeRecipes;
        private int _routineIntervall;
        private int timeout;
        private int _criticalRegionHandling;

        /// <summary>
        /// Made by the private constructor, so until LoadInstance runs it has no path and every
        /// setting is at its type default.
        /// </summary>
        private static GUIConfig INSTANCE = new GUIConfig();

        #region Public members

        /// <summary>
        /// Only properties marked DataMember go into the XML; the path and serializer fields are
        /// not saved.
        /// </summary>
        [DataMember]
        public USBSettings CurrentSettings
        {
            get
            {
                return _currentSettings;
            }
            private set
            {
                _currentSettings = value;
            }
        }

        [DataMember]
        public Dictionary<string, List<string>> InitializeRecipes
        {
            get
            {
                return _initializeRecipes;
            }
            set
            {
                _initializeRecipes = value;
            }
        }

        [DataMember]
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        [DataMember]
        public int RoutineIntervall
        {
            get
            {
                return _routineIntervall;
            }
            set
            {
                _routineIntervall = value;
            }
        }

        [DataMember]
        public int CriticalRegionHandling
        {
            get
            {
                return _criticalRegionHandling;
            }
            set
            {
                _criticalRegionHandling = value;
            }
        }

        #endregion


        private GUIConfig()
        {
            _serializer = new XMLSerialize();
        }

        public static GUIConfig LoadInstance(string configPath)
        {
            INSTANCE._serializer.SetPath(configPath);
            // The loaded object replaces the shared one, so any reference taken earlier through
            // GetInstance still points to the old object.
            INSTANCE = INSTANCE._serializer.LoadObjectgraph<GUIConfig>();
            INSTANCE._configPath = configPath;
            USBSettings.SetSettings(INSTANCE._currentSettings);
            // From here on, CurrentSettings holds whatever USBSettings.GetInstance returns after
            // the loaded values were passed to SetSettings.
            INSTANCE._currentSettings = USBSettings.GetInstance();

            return INSTANCE;
        }

        public static GUIConfig GetInstance()
        {
            return INSTANCE;
        }

        public void SaveConfig()
        {
            // A new serializer is made on each save. The path comes only from LoadInstance, so
            // before that _configPath is still null.
            _serializer = new XMLSerialize();
            _serializer.SetPath(_configPath);

            _serializer.SaveObjectgraph<GUIConfig>(this);
        }

        public void SetToDefault()
        {
            // These defaults are entries in the option lists below: timeout 500 and interval 200.
            // CriticalRegionHandling and InitializeRecipes keep their current values.
            timeout = 500;
            _routineIntervall = 200;
            USBSettings.SetToDefault();

            SaveConfig();
        }

        /// <summary>
        ///     Returns a List of possible timeout options
        /// </summary>
        public static List<int> GetPossibleTimeouts()
        {
            return new List<int>()
            {
                200,
                500,
                700,
                1000
            };
        }

        /// <summary>
        ///     Returns a List of possible routine polling interval options
        /// </summary>
        public static List<int> GetPossibleRoutinePollingFrequ()
        {
            return new List<int>()
            {
                30,
                50,
                100,
                200,
                500,
                1000
            };
        }

    }
}
