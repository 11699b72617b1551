/*
 * Holds a sixteen-character string of '0' and '1' characters standing for a two-byte value. The
 * constructor left-pads shorter input and rejects input that is too long or holds other
 * characters. ExchangeBitfieldValues builds a new instance with one bit range replaced, and ToHex
 * converts to four hex digits through NumberTransforming.
 */
using System;
using System.Collections.Generic;

namespace CoreLibrary.NumberFormats
{
    public class BinVal_2Byte
    {
        private string _binVal;
        private const string invalidValue = "The string contains a sign that doesn't fit with the binary number system \n";
        private const string invalidLength = "The value has an invalid length. A 2 Byte bin value can have 16 signs at maximum \n";

        public string BinVal
        {
            get { return _binVal; }
        }

        public BinVal_2Byte(string value)
        {
            // Padding happens before the length check, so an empty string becomes sixteen zeros
            // and "101" becomes "0000000000000101".
            while (value.Length < 16)
            {
                value = "0" + value;
            }
            if (value.Length > 16)
            {
                throw new ArgumentException(invalidLength);
            }
            foreach (var c in value)
            {
                if (c != '1' && c != '0')
                {
                    throw new ArgumentException(invalidValue);
                }
            }
            _binVal = value;
        }
        /// <summary>
        /// Bit 15 is the leftmost character and bit 0 the rightmost. For MSB 7 and LSB 4, the code
        /// keeps characters 0..7 (bits 15..8) and the last four characters (bits 3..0), and puts
        /// exchangeVal between them. exchangeVal needs MSB − LSB + 1 characters to keep every other
        /// bit in its place, because the constructor left-pads a short result.
        /// </summary>
        public BinVal_2Byte ExchangeBitfieldValues(int exchangeValMSB, int exchangeValLSB, string exchangeVal)
        {
            var leftString = _binVal.Substring(0, 15 - exchangeValMSB);
            var rightString = _binVal.Substring(16-exchangeValLSB, exchangeValLSB);

            return new BinVal_2Byte(leftString + exchangeVal + rightString);
        }

        /// <summary>
        /// Both operands are dereferenced, so neither may be null.
        /// </summary>
        public static bool operator ==(BinVal_2Byte obj1, BinVal_2Byte obj2) => obj1._binVal.Equals(obj2._binVal);
        public static bool operator !=(BinVal_2Byte obj1, BinVal_2Byte obj2) => !obj1._binVal.Equals(obj2._binVal);
        /// <summary>
        /// Sixteen bits give four nibbles, so the result always has four hex digits. For example,
        /// "0000000000101101" becomes "002D".
        /// </summary>
        public HexVal_2Byte ToHex()
        {
            var numTrans = new NumberTransforming();
            return new HexVal_2Byte(numTrans.BinToHex(_binVal));
        }

        public override bool Equals(object obj)
        {
            var binVal_2Byte = obj as BinVal_2Byte;
            return (object)binVal_2Byte != null &&
                   _binVal == binVal_2Byte._binVal;
        }

        public override int GetHashCode()
        {
            // Built only from the stored string, so instances that are equal under Equals get
            // equal hash codes.
            return -183373478 + EqualityComparer<string>.Default.GetHashCode(_binVal);
        }
    }
}
