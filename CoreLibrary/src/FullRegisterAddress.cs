/*
 * Pairs a one-byte and a two-byte hex value into an immutable address value with value equality.
 * Equals compares both parts, and GetHashCode rotates the first part's hash before combining it
 * with the second part's hash.
 */
using CoreLibrary.NumberFormats;

namespace CoreLibrary
{
    public struct FullRegisterAddress
    {
        private HexVal_1Byte _mmd;
        private HexVal_2Byte _registerAddress;

        public HexVal_1Byte Mmd
        {
            get { return _mmd; }
        }
        public HexVal_2Byte RegisterAddress
        {
            get { return _registerAddress; }
        }

        public FullRegisterAddress(HexVal_1Byte mmd, HexVal_2Byte registerAddress)
        {
            _mmd = mmd;
            _registerAddress = registerAddress;
        }
        
        public override bool Equals(object obj)
        {
            if (!(obj is FullRegisterAddress))
            {
                return false;
            }
            
            var other = (FullRegisterAddress)obj;
            // Both comparisons go through the HexVal types' own == operators, so both parts must
            // match for the addresses to be equal.
            return (_mmd == other.Mmd) &
                   (_registerAddress == other.RegisterAddress);
        }
        public override int GetHashCode()
        {
            // The first hash is rotated left by two bits and then XORed with the second, so two
            // identical part hashes do not simply cancel to zero.
            return ShiftAndWrap(_mmd.GetHashCode(), 2) ^ _registerAddress.GetHashCode();
        }

        /// <summary>
        /// Rotates the bits of value left by positions, wrapping the bits pushed off the top back
        /// into the bottom. Example for positions 2 and value 0xC0000001: c &lt;&lt; 2 is
        /// 0x00000004, c &gt;&gt; 30 is 3, and the result is 0x00000007.
        /// </summary>
        private int ShiftAndWrap(int value, int positions) //-> necessary because xOr Operation would lead to false result if both numbers are the same.
        {
            // Masking keeps the count within 0..31, which matches the range C# actually uses for a
            // 32-bit shift.
            positions = positions & 0x1F;
            // Save the existing bit pattern, but interpret it as an unsigned integer.
            uint c = System.BitConverter.ToUInt32(System.BitConverter.GetBytes(value), 0);

            uint g = c >> (32 - positions);
            return System.BitConverter.ToInt32(System.BitConverter.GetBytes((c << positions) | g), 0);
        }
    }
}
