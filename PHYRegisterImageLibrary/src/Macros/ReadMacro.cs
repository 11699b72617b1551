/*
 * A named read macro that bundles read steps with a table mapping status keys to strings, and
 * accepts them only together after validation. SetReadMacros stores both, then CheckBuisnessLogic
 * gathers every problem into _invalidFormat: a missing or empty table, each failing step's own
 * error, and each key whose length differs from the summed bit widths of the valid steps. On any
 * problem the steps are dropped and the collected text is thrown as an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary.Macros
{
    [DataContract]
    public class ReadMacro : IMacro
    {
        #region BackingFields
        private List<ReadMacroExecutable> _macroExecutions;

        protected Dictionary<String, String> _statusEnumeration;
        #endregion

        #region Constructor
        public ReadMacro(String macroName) : base(macroName) { }
        #endregion

        #region Properties
        [DataMember]
        public Dictionary<String, String> StatusEnumeration
        {
            get => _statusEnumeration;
            private set => _statusEnumeration = value;
        }

        [DataMember]
        public List<ReadMacroExecutable> MacroExecutions
        {
            get => _macroExecutions;
            private set => _macroExecutions = value;
        }
        #endregion

        #region Member methods
        public bool CheckBuisnessLogic()
        {
            Boolean success = true;
            // Reset on each call, so the message holds only this run's errors; no check stops
            // early, so all errors appear together.
            _invalidFormat = "In Macro " + MacroName + " are the following format errors: \n";
            if (_statusEnumeration == null || _statusEnumeration.Count == 0)
            {
                _invalidFormat += "The status enumeration is empty.";
                success = false;
            }

            int amountOfTargetBitfields = 0;
            // Bit widths of all steps are summed, so each status key must be as long as the
            // combined bitfields, e.g. 3 and 5 bits need 8-character keys. A step that fails
            // its check adds its own error instead of a width.
            _macroExecutions.ForEach(executable => {if (!executable.CheckBuisnessLogic()) { success = false; _invalidFormat += executable.FormatError; }
                                                    else amountOfTargetBitfields += executable.TargetBitfield.BitAmount;});

            if (_statusEnumeration != null)
            {
                foreach (String key in _statusEnumeration.Keys)
                {
                    // Failed steps add no width, so one bad step also makes correctly sized keys
                    // mismatch: with two 4-bit steps where the second fails, the sum is 4 and an
                    // 8-character key is reported too.
                    if (key.Length != amountOfTargetBitfields)
                    {
                        _invalidFormat += "The key " + key + " from the read macros satus enumartaion has not the same length as the sum of bitfields, it is meant for.";
                        success = false;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Stores both arguments before validating; on failure the steps are dropped again.
        /// </summary>
        public void SetReadMacros(List<ReadMacroExecutable> readMacroExecutions, Dictionary<String,String> statusEnumeration)
        {
            _macroExecutions = readMacroExecutions;
            _statusEnumeration = statusEnumeration;
            
            if (!CheckBuisnessLogic())
            {
                _macroExecutions = null;
                throw new ArgumentException(_invalidFormat);
            }
        }
        #endregion
    }
}
