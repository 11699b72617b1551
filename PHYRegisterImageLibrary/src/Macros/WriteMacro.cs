/*
 * Holds a named list of write steps and accepts a new list only when every step passes its own
 * check. SetMacroExecutions stores the list, validates it through CheckBuisnessLogic, and on
 * failure clears the list and throws with the gathered error text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary.Macros
{
    [DataContract]
    public class WriteMacro : IMacro
    {
        #region BackingFields
        /// <summary>
        /// Stays null until a list is accepted, and is set back to null after a rejected one.
        /// </summary>
        private List<WriteMacroExecutable> _macroExecutions;
        #endregion

        #region Constructor
        public WriteMacro(String macroName) : base(macroName) { }
        #endregion

        #region Member methods
        /// <summary>
        /// Executions are assigned first because CheckBuisnessLogic reads MacroExecutions; a null
        /// list throws rather than returning false.
        /// </summary>
        public void SetMacroExecutions(List<WriteMacroExecutable> executions)
        {
            _macroExecutions = executions;
            if (!CheckBuisnessLogic())
            {
                // The previously accepted list is not restored, so after a failed call the macro
                // has no executions at all.
                _macroExecutions = null;
                throw new ArgumentException(_invalidFormat);
            }
        }
        #endregion

        #region Properties
        [DataMember]
        public List<WriteMacroExecutable> MacroExecutions
        {
            get => _macroExecutions;
            private set => _macroExecutions = value;
        }
        #endregion

        #region Member methods
        /// <summary>
        /// Unlike the read macro, each failing step's FormatError is appended to the message.
        /// </summary>
        public bool CheckBuisnessLogic()
        {
            Boolean success = true;
            // Rebuilt on every check, so the message holds only the errors of the latest call.
            _invalidFormat = "In Macro " + MacroName + " are the following format errors: \n";
            // Every step is checked even after one fails, so all step errors end up in one
            // message.
            foreach (IMacroExecutable executable in MacroExecutions)
            {
                if (!executable.CheckBuisnessLogic())
                {
                    success = false;
                    _invalidFormat += executable.FormatError;
                }
            }
            return success;
        }
        #endregion
    }
}
