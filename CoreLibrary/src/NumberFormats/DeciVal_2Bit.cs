/*
 * Holds a decimal number as a two-character string and compares instances by that string. Both
 * constructors left-pad to two characters, so "7" and 7 both store "07" and compare equal. The ==
 * and != operators accept null on either side.
 */
using System;


namespace CoreLibrary.NumberFormats
{
    public class DeciVal_2Bit
    {
        private string _deciVal;

        public DeciVal_2Bit(string val)
        {
            // Padding comes first, so an empty string becomes "00" before it is parsed.
            while (val.Length < 2)
            {
                val = "0" + val;
            }
            if (val.Length > 2)
            {
                throw new ArgumentException("Value is supposed to have two digits at most.\n");
            }

            int temp;
            // TryParse with default styles accepts a leading sign, so "-5" passes and is stored as
            // written.
            if (int.TryParse(val, out temp))
            {
                _deciVal = val;
            }
            else
            {
                throw new ArgumentException("Value is no integer but has to be.\n");
            } 
        }
        public DeciVal_2Bit(int val)
        {
            // Only values above 99 are rejected. A negative number keeps its minus sign, so -5
            // becomes "-5".
            if (val > 99)
            {
                throw new ArgumentException("Value is supposed to have two digits at most.\n");
            }
            _deciVal = val.ToString();
            while (_deciVal.Length < 2)
            {
                _deciVal = "0" + _deciVal;
            }
        }

        /// <summary>
        /// String value of a two digit decimal value (e.g. 14; 01)
        /// </summary>
        public string DeciVal
        {
            get { return _deciVal; }
        }

        public static bool operator ==(DeciVal_2Bit obj1, DeciVal_2Bit obj2)
        {
            // The casts to object make these null tests reference comparisons instead of recursive
            // calls to this operator.
            if ((object)obj1 == null && (object)obj2 == null)
            {
                return true;
            }

            if ((object)obj1 == null || (object)obj2 == null)
            {
                return false;
            }
            return obj1._deciVal == obj2._deciVal;
        }
        public static bool operator !=(DeciVal_2Bit obj1, DeciVal_2Bit obj2)
        {
            if ((object)obj1 == null && (object)obj2 == null)
            {
                return false;
            }

            if ((object)obj1 == null || (object)obj2 == null)
            {
                return true;
            }
            return obj1._deciVal != obj2._deciVal;
        }
        /// <summary>
        /// Compares the stored strings of two DeciVal_2Bit instances; anything else is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DeciVal_2Bit other && _deciVal == other._deciVal;
        }

        public override int GetHashCode()
        {
            // Uses the same string that Equals compares, so equal instances hash alike.
            return _deciVal.GetHashCode();
        }
    }
}
