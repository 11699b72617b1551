/*
 * Normalizes a one-byte hex string into two capital hex characters, using the storage and helpers
 * of HexValFormat. It removes spaces and any prefix up to a lowercase 'x', left-pads to two
 * characters and throws when more than two remain.
 */
using System;

namespace CoreLibrary.NumberFormats
{
    public class HexVal_1Byte : HexValFormat
    {
        public HexVal_1Byte(string address)
        {
            address = address.Replace(" ","");
            if (address.Contains("x"))
            {
                // Split('x')[1] keeps only the text between the first and the second 'x', so
                // "0x08" gives "08".
                address = address.Split('x')[1]; //get e.g. "08" out of "0x08"
            }

            while (address.Length < 2)
            {
                address = "0" + address;
            }
            if (address.Length > 2)
            {
                throw new ArgumentException(_invalidLengthException);
            }
            _hexVal = SetAllCharsToCapitalLetters(address);
        }

    }
}
