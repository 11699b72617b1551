/*
 * Models one register and checks it. CheckBuisnessLogic parses the address string into a 2-byte
 * value and the MMD string into a 1-byte value, sorts the bitfields by descending msb and then
 * verifies that they cover bits 15 down to 0 with no gap or overlap. Sorting and coverage read
 * each Bitfield's Msb and Lsb, which are set only by that bitfield's own check, so bitfields have
 * to be checked before their register. The name and bit-number lookups scan the list in order and
 * return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CoreLibrary.NumberFormats;

namespace PHYRegisterImageLibrary
{
    /// <summary>
    /// A 16-bit register: MMD prefix, address and bitfields. The parsed address and MMD exist only
    /// after CheckBuisnessLogic succeeds.
    /// </summary>
    [DataContract]
    public class Register
    {
        protected string _acronym;
        protected string _mmd;
        protected string _addressNb;
        protected HexVal_2Byte _registerAddrInHexValFormat;
        HexVal_1Byte _mmdValueInHexValFormat;
        protected List<Bitfield> _bitfields;

        /// <summary>
        /// Never reset in this class, so each failed check appends to the messages left by earlier
        /// ones.
        /// </summary>
        string _invalidFormat;

        [DataMember]
        public string Acronym { get => _acronym; private set => _acronym = value; }
        [DataMember]
        public List<Bitfield> Bitfields { get => _bitfields; private set => _bitfields = value; }
        /// <summary>
        /// Private but serialized, so the raw strings survive loading while the parsed values do
        /// not and must be rebuilt by a check.
        /// </summary>
        [DataMember]
        string  MMD { get => _mmd; set => _mmd = value; }
        [DataMember]
        string AddressNb { get => _addressNb; set => _addressNb = value; }

        public HexVal_1Byte MMDValueInHexValFormat { get => _mmdValueInHexValFormat; }
        public HexVal_2Byte RegisterFormat { get => _registerAddrInHexValFormat;}
        public string InvalidFormat { get => _invalidFormat; }

        public Register()
        {
        }

        public Register(string acronym, string addressNB, List<Bitfield> bitfields, string mmd)
        {
            this._acronym = acronym;
            this._addressNb = addressNB;
            this._bitfields = bitfields;
            this._mmd = mmd;
        }

        private bool SetRegisterFormat()
        {
            try
            {
                _registerAddrInHexValFormat = new HexVal_2Byte(_addressNb);
                return true;
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is turned into a report entry; any other exception from
                // the parse reaches the caller.
                _invalidFormat += "The register number of register " + _acronym + " has a wrong format: " + ex.Message + "\n";
                return false;
            }
        }

        private bool SetMMDFormat()
        {
            try
            {
                _mmdValueInHexValFormat = new HexVal_1Byte(_mmd);
                return true;
            }
            catch (ArgumentException ex)
            {
                _invalidFormat += "The mmd value of register " + _acronym + " has a wrong format: " + ex.Message + "\n";
                return false;
            }
        }

        private bool SortBitfields()
        {
            try
            {
                // Sorts the caller's list in place, highest msb first, so the order seen in
                // Bitfields changes.
                this.Bitfields.Sort(CompareBitfieldsRegardingTheirMSB);
                return true;
            }
            catch (Exception ex)
            {
                _invalidFormat += "While sorting register " + _acronym + " a error was thrown: " + ex.Message + ".\n";
                return false;
            }
        }

        private int CompareBitfieldsRegardingTheirMSB(Bitfield x, Bitfield y)
        {
            // A negative result puts x first. For example, x with msb 15 and y with msb 7 give -8,
            // so the 15 field comes before the 7 field. Equal msbs compare as equal.
            return y.Msb - x.Msb;
        }

        /// <summary>
        /// Requires sorted bitfields; an empty list does not start with 15. Example: 15-8, 7-1, 0
        /// passes, while 15-8, 6-0 reports a gap.
        /// </summary>
        private bool CheckBitfieldlistCompletness()
        {
            // Holds the lsb of the previous bitfield, despite its name. Each following field's msb
            // must be exactly one below it.
            int previousMsb;
            if (this.Bitfields.Count > 0 && this.Bitfields[0].Msb == 15)
            {
                previousMsb = this.Bitfields[0].Lsb;
            }
            else
            {
                _invalidFormat += "The bitfields of register " + _acronym + " don't start with 15.\n";
                return false;
            }
            for (int i = 1; i < this.Bitfields.Count; i++)
            {
                // With a previous lsb of 8, a next msb of 6 gives 2 (gap), 8 gives 0 (shared bit)
                // and 9 or more gives a negative value. After sorting, a negative value means the
                // ranges overlap, for example 15-8 followed by 10-0.
                if (previousMsb - this.Bitfields[i].Msb > 1)
                {
                    _invalidFormat += "The bitfields of register " + _acronym + " show a gap from " + this.Bitfields[i].BitfieldName + " to its predecessor.\n";
                    return false;
                }
                else if (previousMsb - this.Bitfields[i].Msb == 0)
                {
                    _invalidFormat += "In register " + _acronym + " the bitfield " + this.Bitfields[i].BitfieldName + ", the msb has the same value like the lsb of its predecessor.\n";
                    return false;
                }
                else if (previousMsb - this.Bitfields[i].Msb < 1)
                {
                    _invalidFormat += "In register " + _acronym + " the bitfields are not sorted.\n";
                    return false;
                }

                previousMsb = this.Bitfields[i].Lsb;
            }
            // The last field must reach bit 0. For example, 15-8 and 7-1 end with lsb 1 and fail
            // here.
            if (previousMsb != 0)
            {
                _invalidFormat += "The bitfields of register " + _acronym + " don't end with fitfield number 0.\n";
                return false;
            }
            return true;
        }

        public bool CheckBuisnessLogic()
        {
            // Each step depends on the one before it, and the chain stops at the first failure.
            return SetRegisterFormat() && SetMMDFormat() && SortBitfields() && CheckBitfieldlistCompletness();
        }

        /// <summary>
        /// Compares only the raw address string, so different MMDs with the same address count as
        /// equal, and "0x1" differs from "0x01".
        /// </summary>
        public override bool Equals(Object obj)
        {
            return (((Register)obj)._addressNb == this._addressNb);
        }

        public Bitfield GetBitfieldByName(string bitfieldName)
        {
            foreach(var bitfield in _bitfields)
            {
                if(bitfield.BitfieldName == bitfieldName)
                {
                    return bitfield;
                }
            }
            return null;
        }

        public Bitfield GetBitfieldByNumber(int bitfieldNb)
        {
            foreach(var bitfield in _bitfields)
            {
                // Msb and Lsb stay 0 until the bitfields are checked, so before that only bit 0
                // matches, and it matches the first field. Once the list is sorted and complete,
                // each bit from 0 to 15 matches exactly one field.
                if(bitfield.Msb >= bitfieldNb && bitfield.Lsb <= bitfieldNb)
                {
                    return bitfield;
                }
            }
            return null;
        }
    }
}
