/*
 * Normalizes a two-byte hex string into four capital hex characters, as HexVal_1Byte does for one
 * byte, and can convert it to a BinVal_2Byte.
 */
using System;

namespace CoreLibrary.NumberFormats
{
    public class HexVal_2Byte :HexValFormat
    {
        public HexVal_2Byte(string address)
        {
            address = address.Replace(" ", "");

            if (address.Contains("x"))
            {
                address = address.Split('x')[1]; //get e.g. "e083" out of "0xe083"
            }

            // Line breaks are removed after the prefix split and before the length check, so
            // pasted text such as "0xE083\r\n" still counts as four characters.
            if (address.Contains("\n")) //useful for handling clipboard data - no newlines and carriage returns left
            {
                address = address.Replace("\n", "");
            }
            if (address.Contains("\r"))
            {
                address = address.Replace("\r", "");
            }

            while (address.Length < 4)
            {
                address = "0" + address;
            }
            if (address.Length > 4)
            {
                throw new ArgumentException(_invalidLengthException);
            }
            _hexVal = SetAllCharsToCapitalLetters(address);
        }

        /// <summary>
        /// Each hex digit becomes four bits, so four digits fill the sixteen characters that
        /// BinVal_2Byte needs. For example, "E083" becomes "1110000010000011".
        /// </summary>
        public BinVal_2Byte ToBin()
        {
            var numTrans = new NumberTransforming();
            return new BinVal_2Byte(numTrans.HexToBin(_hexVal));
        }
    }
}
