using System;

namespace CoreLibrary.NumberFormats
{
    /// <summary>
    /// Base of the hexadecimal number formats. The value is kept as text in capital letters, so two
    /// values with the same text are equal.
    /// </summary>
    public abstract class HexValFormat
    {
        protected string _hexVal;
        protected const string _invalidLengthException = "The value has an invalid length. A 1 Byte hex value can have 2 signs and a 2 Byte hex value 4 signs at maximum \n";
        private const string invalidValue = "The string contains a sign that doesn't fit with the hexadecimal number system \n";

        /// <summary>
        /// String value of the hex number in capital letters, without "0x" (e.g. "E083")
        /// </summary>
        public string HexVal
        {
            get { return _hexVal; }
        }

        /// <summary>
        /// Throws ArgumentException for any character that is no hex digit.
        /// </summary>
        protected string SetAllCharsToCapitalLetters(string value)
        {
            foreach (var c in value)
            {
                if (!Uri.IsHexDigit(c))
                {
                    throw new ArgumentException(invalidValue);
                }
            }
            return value.ToUpper();
        }

        public static bool operator ==(HexValFormat obj1, HexValFormat obj2) => Equals(obj1, obj2);
        public static bool operator !=(HexValFormat obj1, HexValFormat obj2) => !Equals(obj1, obj2);

        public override bool Equals(object obj)
        {
            var other = obj as HexValFormat;
            return (object)other != null && _hexVal == other._hexVal;
        }

        public override int GetHashCode()
        {
            return _hexVal.GetHashCode();
        }
    }
}
