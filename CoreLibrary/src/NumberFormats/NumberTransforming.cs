/*
 * Converts between hex and binary digit strings one nibble at a time. HexToBin turns each hex
 * character into a value from 0 to 15 and appends its four-bit form from DecToBin. BinToHex
 * left-pads to a multiple of four bits and turns each group of four, read through BinNibbleToDec,
 * into one capital hex character. Neither method keeps any state between calls.
 */
using System.Linq;

namespace CoreLibrary.NumberFormats
{
    public class NumberTransforming
    {
        /// <summary>
        /// Letters are accepted in either case. Any other character goes to int.Parse, which throws
        /// FormatException for a non-digit. An empty input gives an empty string.
        /// </summary>
        public string HexToBin(string hexVal)
        {
            var binVal = "";
            var chars = hexVal.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                int decValue;
                switch (chars[i])
                {
                    case 'A':
                    case 'a':
                        decValue = 10;
                        break;
                    case 'B':
                    case 'b':
                        decValue = 11;
                        break;
                    case 'C':
                    case 'c':
                        decValue = 12;
                        break;
                    case 'D':
                    case 'd':
                        decValue = 13;
                        break;
                    case 'E':
                    case 'e':
                        decValue = 14;
                        break;
                    case 'F':
                    case 'f':
                        decValue = 15;
                        break;
                    default:
                        decValue = int.Parse(chars[i].ToString());
                        break;
                }
                // Every character adds exactly four bits. For example, "2D" gives "0010" + "1101".
                binVal = binVal +  DecToBin(decValue);
            }
            return binVal;
        }
        /// <summary>
        /// Example: "101101" is padded to "00101101" and then read as 0010 = 2 and 1101 = 13,
        /// giving "2D". An empty input gives "".
        /// </summary>
        public string BinToHex(string binVal)
        {
            var numMod = binVal.Count() % 4;
            var hexValue = "";

            if (numMod != 0)
            { //fill with leading '0's till the length is a multiple of 4 (e.g. 10 1101 becomes 0010 1101)
                for (int i = 0; i < 4-numMod; i++)
                {
                    binVal = '0' + binVal;
                }
            }
            // The nibble array is reused. It is converted only when the counter reaches four, and
            // after padding the length is a multiple of four, so no leftover bits remain.
            var nibble = new char[4];
            var counter = 0;

            for (int i = 0; i < binVal.Count(); i++)
            {
                nibble[counter] = binVal[i];
                counter++;
                if (counter == 4)
                {
                    counter = 0;
                    var decNum = BinNibbleToDec(nibble);
                    switch (decNum)
                    {
                        case 15:
                            hexValue = hexValue +"F";
                            break;
                        case 14:
                            hexValue = hexValue +"E";
                            break;
                        case 13:
                            hexValue = hexValue +"D";
                            break;
                        case 12:
                            hexValue = hexValue +"C";
                            break;
                        case 11:
                            hexValue = hexValue +"B";
                            break;
                        case 10:
                            hexValue = hexValue +"A";
                            break;
                        default:
                            hexValue = hexValue + decNum.ToString();
                            break;
                    }
                }
            }
            return hexValue;
        }
        /// <summary>
        /// Reads exactly four characters as bits weighted 8, 4, 2 and 1. Any character other than
        /// '1' counts as 0.
        /// </summary>
        public int BinNibbleToDec(char[] nibble)
        {
            var result = 0;
            if (nibble[0] == '1')
            {
                result = 8;
            }
            if (nibble[1] == '1')
            {
                result += 4;
            }
            if (nibble[2] == '1')
            {
                result += 2;
            }
            if (nibble[3] == '1') {
                result += 1;
            }

            return result;
        }
        /// <summary>
        /// Remainders are collected least significant bit first, padded with zeros to four
        /// characters, and then reversed. For example, 4 gives "001", then "0010", then "0100".
        /// HexToBin only passes values from 0 to 15.
        /// </summary>
        private string DecToBin(int decValue)
        {
            var binVal = "";
            while (decValue != 0)
            {
                binVal += (decValue % 2);
                decValue = decValue / 2;
            }
            while (binVal.Length != 4)
            {
                binVal += "0";
            }
            var charArray = binVal.ToCharArray();
            System.Array.Reverse(charArray);
            return new string(charArray);
        }
    }
}
