/*
 * Describes one bitfield of a 16-bit register as read from the serialized image, and validates and
 * normalizes it on demand. CheckBuisnessLogic resets the error text and then runs the bit-position
 * parse, the reset-value check and the reserved-flag check in that order, stopping at the first
 * that fails. Each step appends its messages to InvalidFormat. The parse must come first because
 * it sets BitAmount, which the reset-value check needs for its length test and zero padding.
 * CreateMacroBitfield builds a lightweight instance from a position string alone.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary
{
    [DataContract]
    public class Bitfield
    {
        protected string _bitfieldName;
        protected string _strBitfieldNumber;
        protected string _customerAccesstype;
        protected string _resetValue;
        protected string _bitDescription;
        protected string _bitEnumeration;
        protected char _reservedBit;

        /// <summary>
        /// Error text gathered by the checks; CheckBuisnessLogic starts it with a header naming the
        /// bitfield.
        /// </summary>
        private string _invalidFormat;
        /// <summary>
        /// Msb, Lsb and BitAmount stay 0 until BitFieldNbConvert has parsed the position string.
        /// </summary>
        private int _msb;
        private int _lsb;
        private int _bitAmount;
        /// <summary>
        /// Not serialized; PHYRegisterImage sets it from the customer access types during its own
        /// validation.
        /// </summary>
        private bool _writeable;

        
        [DataMember]
        public string BitfieldName { get => _bitfieldName; private set => _bitfieldName = value; }
        [DataMember]
        public string ResetValue { get => _resetValue; private set => _resetValue = value; }
        [DataMember]
        public string BitDescription { get => _bitDescription; private set => _bitDescription = value; }
        [DataMember]
        public string BitEnumeration { get => _bitEnumeration; private set => _bitEnumeration = value; }
        [DataMember]
        public char ReservedBit { get => _reservedBit; private set => _reservedBit = value; }
        [DataMember]
        public string CustomerAccesstype { get => _customerAccesstype; private set => _customerAccesstype = value; }
        [DataMember]
        public string StrBitfieldNumber { get => _strBitfieldNumber; private set => _strBitfieldNumber = value; }

        public bool Writeable { get => _writeable; set => _writeable = value; }
        public int Msb { get => _msb; }
        public int Lsb { get => _lsb; }
        public int BitAmount { get => _bitAmount; }
        public string InvalidFormat { get => _invalidFormat; }

        public Bitfield()
        {
        }

        public Bitfield(string bitfieldName, string strBitfieldNb, string customerAccesstype, string resetVal, string bitdescription, string bitEnumeration, char reservedBit)
        {
            this._bitfieldName = bitfieldName;
            this._strBitfieldNumber = strBitfieldNb;
            this._customerAccesstype = customerAccesstype;
            this._resetValue = resetVal;
            this._bitDescription = bitdescription;
            this._bitEnumeration = bitEnumeration;
            this._reservedBit = reservedBit;
        }

        /// <summary>
        /// Builds a bitfield named macroBitfield whose positions come from the given string, with
        /// reset value 0 and reserved flag 'n'; the parse result is not returned, so a parse
        /// message is only visible in InvalidFormat.
        /// </summary>
        public static Bitfield CreateMacroBitfield(string strBitfieldNb)
        {
            var macroBitfield = new Bitfield() { _bitfieldName = "macroBitfield", _strBitfieldNumber = strBitfieldNb };
            macroBitfield.BitFieldNbConvert();
            macroBitfield.ResetValue = "0";
            macroBitfield.ReservedBit = 'n';
            return macroBitfield;
        }

        /// <summary>Checks if the bitfieldnumber is valid.
        /// Transforms the format of the number if necessary. 
        private bool BitFieldNbConvert()
        {
            bool valid = true;
            StringBuilder stringBuilder = new StringBuilder();
            // Spaces are stripped first, so "3 - 0" parses the same as "3-0".
            _strBitfieldNumber = _strBitfieldNumber.Replace(" ", "");
            try
            {
                // A range is two numbers joined by '-', in either order: "3-0" and "0-3" both give
                // Lsb 0, Msb 3 and BitAmount 4.
                if (_strBitfieldNumber.Contains("-"))
                {
                    int[] bitfieldNbArray = new int[2];
                    string[] bitfieldNbStringArray = _strBitfieldNumber.Split('-');

                    bitfieldNbArray[0] = int.Parse(bitfieldNbStringArray[0]);
                    bitfieldNbArray[1] = int.Parse(bitfieldNbStringArray[1]);

                    if (bitfieldNbArray[0] < bitfieldNbArray[1])
                    {
                        _lsb = bitfieldNbArray[0];
                        _msb = bitfieldNbArray[1];
                        _bitAmount = _msb - _lsb + 1;
                    }
                    else if (bitfieldNbArray[0] > bitfieldNbArray[1])
                    {
                        _lsb = bitfieldNbArray[1];
                        _msb = bitfieldNbArray[0];
                        _bitAmount = _msb - _lsb + 1;
                    }
                    else
                    {
                        // Equal ends such as "5-5" describe a single bit, like the plain "5" case
                        // below.
                        _lsb = _msb = bitfieldNbArray[1];
                        _bitAmount = 1;
                    }
                }
                else
                {
                    _lsb = _msb = int.Parse(_strBitfieldNumber);
                    _bitAmount = 1;
                }

                // Positions must lie in 0 to 15; since Msb is never below Lsb after the parse,
                // testing Lsb for negatives covers both ends.
                if (_lsb < 0 || _lsb > 15 || _msb > 15)
                {
                    stringBuilder.Append("The lsb or msb position in strBitfieldNb is out of the range of a 16 bit register size.\n");
                    valid = false;
                }
                return valid;
            }
            catch (FormatException ex)
            {
                stringBuilder.Append(ex.Message + "\n");
                return false;
            }
            finally
            {
                // Runs on every exit path, so messages from both the range test and the catch
                // reach InvalidFormat.
                _invalidFormat += stringBuilder.ToString();
            }
        }

        /// <summary>Checks if the reset value is valid.
        /// Transforms the format of the number if necessary. 
        private bool FillResetValueUp()
        {
            bool valid = true;
            StringBuilder sb = new StringBuilder();
            _resetValue = _resetValue.Replace(" ", "");
            // Any of the three spellings of strap is treated as a placeholder rather than a bit
            // pattern and is normalized to "STRAP", which PHYRegisterImage uses to collect strap
            // bitfields.
            if (_resetValue != "Strap" && _resetValue != "STRAP" && _resetValue != "strap")
            {
                if (_bitAmount < _resetValue.Length)
                {
                    sb.Append("The resetvalue has more bits then the bitfield itself.\n");
                    valid = false;
                }

                // One message is appended per offending character, so "1x2" produces it twice.
                foreach (char c in _resetValue)
                {
                    if (c != '0' && c != '1')
                    {
                        sb.Append("The resetvalue contains a char unequal to 0 or 1.\n");
                        valid = false;
                    }
                }

                // Shorter values are left-padded with zeros to the field width: reset "1" on a
                // 4-bit field becomes "0001".
                while (_bitAmount > _resetValue.Length)
                {
                    _resetValue = "0" + _resetValue;
                }
            }
            else
            {
                _resetValue = "STRAP";
            }

            _invalidFormat += sb.ToString();
            return valid;
        }

        /// <summary>Checks if the reservebit information is valid.
        /// Transforms the format of the number if necessary. 
        private bool CheckReservedBit()
        {
            bool reservebitvalid = true;
            // The char value 0, as left when no reserved entry was set, is accepted unchanged;
            // lowercase y and n are upper-cased.
            if (_reservedBit != 'y' && _reservedBit != 'Y' && _reservedBit != 'n' && _reservedBit != 'N' && _reservedBit != 0)
            {
                _invalidFormat += "Reserved has to fullfill the form y/Y or n/N.\n";
                reservebitvalid = false;
            }
            else if (_reservedBit == 'y')
            {
                _reservedBit = 'Y';
            }
            else if (_reservedBit == 'n')
            {
                _reservedBit = 'N';
            }

            return reservebitvalid;
        }

        public bool CheckBuisnessLogic()
        {
            _invalidFormat = String.Format("Bitfield {0} is unvalid:\n", _bitfieldName);
            // The && chain short-circuits, so a bad position string leaves the reset value and
            // reserved flag unchecked and unnormalized.
            return BitFieldNbConvert() && FillResetValueUp() && CheckReservedBit();
        }


    }
}
