/*
 * Holds a PHY's register list and metadata as loaded from XML and validates the whole image in one
 * pass. CheckBuisnessLogic checks the metadata, then every bitfield of every register, derives
 * each bitfield's Writeable flag from the metadata's access type table, turns STRAP bitfields into
 * StrapBitfield entries, checks each register and its MMD prefix, and finally looks for duplicate
 * addresses. It also rebuilds Iterator and StrapBitfields, so both are null until it has run. The
 * lookup methods search the register list linearly.
 */
using System;
using System.Collections.Generic;
using CoreLibrary.Serialization;
using System.Runtime.Serialization;
using CoreLibrary.NumberFormats;

namespace PHYRegisterImageLibrary
{
    [DataContract]
    public class PHYRegisterImage
    {

        /// <summary>
        /// Registers are serialized through this field directly, since the Registers property has
        /// no setter.
        /// </summary>
        [DataMember]
        protected List<Register> _registers;
        protected PHYRegisterImageMetadata _metadata;
        protected string _phyID;
        private RegisterIterator _iterator;

        private string priName;
        private List<StrapBitfield> _strapBitfields;

        string invalidFormat;

        [DataMember]
        public PHYRegisterImageMetadata Metadata { get => _metadata; private set => _metadata = value; }
        [DataMember]
        public string PHYID { get => _phyID; private set => _phyID = value; }
        

        public List<StrapBitfield> StrapBitfields { get => _strapBitfields; }

        public string InvalidFormat { get => invalidFormat; }

        public string PriName { get => priName; set => priName = value; }
        public RegisterIterator Iterator { get => _iterator; }
        public List<Register> Registers { get => _registers; }

        public PHYRegisterImage() { }

        public PHYRegisterImage(string phyID, List<Register> registers, PHYRegisterImageMetadata metadata)
        {
            this._metadata = metadata;
            this._phyID = phyID;
            this._registers = registers;
        }

        /// <summary>
        /// Builds a new list from the metadata's access type keys, so changing it does not touch
        /// the metadata.
        /// </summary>
        public List<String> GetListOfCustomerAccesstypes()
        {
            return new List<string>(_metadata.AccesstypeDef.Keys);
        }

        public AccessDescription GetAccessDescriptionByAcronym(String acronym)
        {
            return _metadata.AccesstypeDef[acronym];
        }

        /// <summary>
        /// Returns every register with the given acronym in list order; the list is empty, not
        /// null, when none match.
        /// </summary>
        public List<Register> GetRegByName(string acronym)
        {
            List<Register> listOfRegs = new List<Register>();
            foreach (var register in _registers)
            {
                if (register.Acronym == acronym)
                {
                    listOfRegs.Add(register);
                }
            }
            return listOfRegs;
        }

        /// <summary>
        /// Returns the first register whose address and MMD both match, or null if none do.
        /// </summary>
        public Register GetRegByAddress(HexVal_2Byte searchedRegister, HexVal_1Byte MMD)
        {
            foreach (var reg in _registers)
            {
                if (reg.RegisterFormat == searchedRegister && reg.MMDValueInHexValFormat == MMD)
                {
                    return reg;
                }
            }
            return null;
        }

        public bool CheckBuisnessLogic()
        {
            invalidFormat = "In the PHY Image " + _phyID + " a syntax error was found:\n";
            bool valid = true;
            // Per-register scratch list of STRAP bitfields, recreated for each register so entries
            // never carry over.
            List<Bitfield> strapBitfields = new List<Bitfield>();
            // Each validation replaces the iterator and strap list, so a repeated call does not
            // duplicate strap entries.
            _iterator = new RegisterIterator(_registers);
            _strapBitfields = new List<StrapBitfield>();

            try
            {
                if (!_metadata.CheckBuisnessLogic())
                {
                    valid = false;
                    invalidFormat += _metadata.InvalidFormat;
                }
                foreach (var reg in _registers)
                {
                    strapBitfields = new List<Bitfield>();
                    foreach (var bits in reg.Bitfields)
                    {
                        if (!bits.CheckBuisnessLogic())
                        {
                            valid = false;
                            invalidFormat += bits.InvalidFormat;
                        }
                        // A bitfield may list several access types separated by '/': with "RO/RW"
                        // where only RW is writeable, Writeable ends up true, because once set it
                        // is not overwritten by a later non-writeable type.
                        var accesstypes = bits.CustomerAccesstype.Split('/');
                        // Reset first so a value from an earlier run does not survive.
                        bits.Writeable = false;
                        foreach (var acc in accesstypes)
                        {
                            if (_metadata.AccesstypeDef.ContainsKey(acc))
                            {
                                if (!bits.Writeable)
                                {
                                    bits.Writeable = _metadata.AccesstypeDef[acc].Writeable;
                                }
                            }
                            else
                            {
                                valid = false;
                                invalidFormat += "The bitfield " + bits.BitfieldName + " in register " + reg.Acronym + " uses the customer accesstype: " + acc + ", which is not listed in the metadata.\n";
                            }
                        }
                        // Matches only after Bitfield's check has normalized strap spellings; a
                        // bitfield whose position parse failed keeps its raw reset text.
                        if (bits.ResetValue == "STRAP")
                        {
                            strapBitfields.Add(bits);
                        } 
                    }

                    // Because of the else-if chain, the MMD prefix is only checked for registers
                    // that pass their own check, and strap entries are only recorded for registers
                    // passing both.
                    if (!reg.CheckBuisnessLogic())
                    {
                        valid = false;
                        invalidFormat += reg.InvalidFormat;
                    }
                    else if (!_metadata.MMDPrefixes.Contains(reg.MMDValueInHexValFormat))
                    {
                        valid = false;
                        invalidFormat += "Register " + reg.Acronym + " uses a MMD prefix that is not listed in the metadata.\n";
                    }
                    else if(strapBitfields.Count > 0)
                    {
                        foreach(var bitfield in strapBitfields)
                        {
                            _strapBitfields.Add(new StrapBitfield(reg.MMDValueInHexValFormat, reg.RegisterFormat, reg.Acronym, bitfield));
                        }
                    }
                }
                // Runs only when everything above passed; every pair i<j is compared on address
                // and MMD, so three registers sharing one address yield three messages.
                if (valid)
                {
                    for (int i = 0; i < _registers.Count; i++)
                    {
                        for (int j = i + 1; j < _registers.Count; j++)
                        {
                            if (_registers[i].RegisterFormat == _registers[j].RegisterFormat && _registers[i].MMDValueInHexValFormat == _registers[j].MMDValueInHexValFormat)
                            {
                                valid = false;
                                invalidFormat += "The register address " + _registers[i].RegisterFormat.HexVal + " appears more then once in the list of register.\n";
                            }
                        }
                    }

                }
                return valid;
            }
            catch(Exception ex)
            {
                invalidFormat += "Exception was thrown: " + ex.Message;
                return false;
            }
           
        }

    }
}
