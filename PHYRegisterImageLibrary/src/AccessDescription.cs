/*
 * Holds one customer access type's description and whether bitfields of that type may be written;
 * PHYRegisterImage looks these up by acronym to derive each Bitfield's Writeable flag.
 */
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary
{
    [DataContract]
    public class AccessDescription
    {
        protected string _accestypeDescription;
        protected bool _writeable;

        [DataMember]
        public string AccestypeDescription { get => _accestypeDescription; private set => _accestypeDescription = value; }

        [DataMember]
        public bool Writeable { get => _writeable; private set => _writeable = value; }

        /// <summary>
        /// Leaves both members at their defaults, null and false.
        /// </summary>
        public AccessDescription()
        {
        }

        public AccessDescription(string accesstypeDesription, bool writeable)
        {
            _accestypeDescription = accesstypeDesription;
            _writeable = writeable;
        }
    }
}
