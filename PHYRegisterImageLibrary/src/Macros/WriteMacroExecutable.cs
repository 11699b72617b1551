/*
 * A macro step that writes a value, given as one character per bit, into a register bitfield; it
 * extends the base check so the value's length must match the bitfield width.
 */
using CoreLibrary.NumberFormats;
using System;
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary.Macros
{
    [DataContract]
    public class WriteMacroExecutable : IMacroExecutable
    {
        #region BackingFields
        private String _writeValue;
        #endregion

        #region Properties 
        [DataMember]
        public String WriteValue { get => _writeValue; set => _writeValue = value; }
        #endregion

        #region Member methods
        protected override bool ExtendedBaseCheckBuisnessLogic()
        {
            // For a 4-bit field a 3-character value fails here, and this message replaces any
            // earlier one.
            if (_writeValue.Length != TargetBitfield.BitAmount)
            {
                _formatError = "The write value " + _writeValue +" has not the same length as the bitfield it is meant for.";
                return false;
            }

            return true;
        }
        #endregion

        #region Constructor
        public WriteMacroExecutable(string registerAddress, 
                                    string mmd, 
                                    string bitfield, 
                                    string writeVal) : 
            base(registerAddress, mmd, bitfield)
        {
            // Stored unchecked; validation happens only when CheckBuisnessLogic runs.
            _writeValue = writeVal;
        }
        #endregion
    }
}
