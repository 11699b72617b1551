/*
 * Pairs a bitfield whose reset value is STRAP with the MMD value, address and acronym of its
 * register, so callers can find strapped bits without walking the register list; PHYRegisterImage
 * creates these while validating.
 */
using CoreLibrary.NumberFormats;

namespace PHYRegisterImageLibrary
{
    public class StrapBitfield
    {
        private HexVal_2Byte _regAddress;
        private string _regAcronym;
        private Bitfield _bitfield;
        private HexVal_1Byte _mmd;

        public StrapBitfield(HexVal_1Byte MMD, HexVal_2Byte address, string acronym, Bitfield bitfield)
        {
            _regAddress = address;
            _regAcronym = acronym;
            _bitfield = bitfield;
            _mmd = MMD;
        }

        public HexVal_2Byte RegAddress { get => _regAddress; }
        public Bitfield Bitfield { get => _bitfield;}
        public string RegAcronym { get => _regAcronym; }
    }
}
