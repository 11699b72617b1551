/*
 * Holds the serial line parameters as a DataContract-serialisable singleton. The static lists give
 * the values that may be offered for selection. SetToDefault fills the shared instance with 115200
 * baud, 8 data bits, no parity, no handshake, one stop bit and null discarding, and SetSettings
 * replaces the instance with one loaded elsewhere. SerialportCommunication.SetUSBSettings copies
 * these properties onto the port. Until SetToDefault or SetSettings runs, the fields keep their
 * type defaults, so baud rate and data bits are zero.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.Serialization;

namespace InterfaceToMSP430Library.SerialportInteraction
{
    /// <summary>
    /// Singleton wrapper class for settings which are combined to the USBSerial communication stream.
    /// </summary>
    [DataContract]
    public class USBSettings
    {
        #region Singleton

        private static USBSettings INSTANCE = new USBSettings();
        /// <summary>
        /// Private, so new instances come only from the singleton field or from deserialisation,
        /// which DataContractSerializer performs without calling constructors.
        /// </summary>
        private USBSettings()
        {

        }

        public static USBSettings GetInstance()
        {
            return INSTANCE;
        }

        /// <summary>
        /// Only the reference is swapped; an instance fetched earlier through GetInstance keeps its
        /// old values.
        /// </summary>
        public static void SetSettings(USBSettings loadedSettings)
        {
            INSTANCE = loadedSettings;
        }

        #endregion

        #region Getters

        /// <summary>
        /// Supported boud raites which can be applied for the USBSerial communication
        /// </summary>
        /// <returns>Boud rate list</returns>
        public static List<int> GetPossibleBoudRates()
        {
            // A new list on each call, so a caller that edits it doesn't change later results.
            return new List<int>() { 9600, 115200 };
        }

        /// <summary>
        /// Supported bit lengths for data transmitted over USBSerial
        /// </summary>
        /// <returns>Data bit list</returns>
        public static List<int> GetPossibleDataBitLength()
        {
            return new List<int>() { 8 };
        }

        public static List<Handshake> GetPossibleHandshakes()
        {
            return new List<Handshake>() { Handshake.XOnXOff, Handshake.RequestToSendXOnXOff, Handshake.RequestToSend, Handshake.None };
        }

        public static List<Parity> GetPossibleParity()
        {
            return new List<Parity>() { Parity.None, Parity.Odd, Parity.Even };
        }

        /// <summary>
        /// For ServerCommandos which are long lasting such as PollRequests
        /// </summary>
        /// <returns></returns>
        public static List<int> GetPossibleReadDelay()
        {
            // The value chosen from this list isn't stored among the serialised members of this
            // class.
            return new List<int>() { 200, 500, 700, 1000 };
        }


        public static List<StopBits> GetPossibleStopBits()
        {
            return new List<StopBits>() { StopBits.One, StopBits.Two, StopBits.OnePointFive };
        }

        /// <summary>
        /// Writes into whatever INSTANCE currently is, so after SetSettings it overwrites the
        /// loaded object.
        /// </summary>
        public static void SetToDefault()
        {
            INSTANCE.boudRate = 115200;
            INSTANCE.dataBits = 8;
            INSTANCE.discardNull = true;
            INSTANCE.handshake = Handshake.None;
            INSTANCE.parity = Parity.None;
            INSTANCE.stopBits = StopBits.One;
        }
        #endregion

        #region Attributes
        private int boudRate;
        private Handshake handshake;
        private bool discardNull;
        private Parity parity;
        private StopBits stopBits;
        private int dataBits;

        /// <summary>
        /// Serialisation goes through the properties, so their names such as BoudRate are the
        /// stored member names; renaming one stops earlier saved settings from loading into it.
        /// </summary>
        [DataMember]
        public int BoudRate
        {
            get { return boudRate; }
            set { boudRate = value; }
        }

        [DataMember]
        public Handshake Handshake
        {
            get { return handshake; }
            set { handshake = value; }
        }

        [DataMember]
        public bool DiscardNull
        {
            get { return discardNull; }
            set { discardNull = value; }
        }

        [DataMember]
        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        [DataMember]
        public StopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        [DataMember]
        public int DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }
        #endregion

    }
}
