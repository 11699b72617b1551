/*
 * Abstract base for macros, holding the serialized macro name and an error text that derived macro
 * classes fill during their own validation.
 */
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary.Macros
{
    [DataContract]
    public abstract class IMacro
    {
        private string _macroName;
        protected string _invalidFormat;

        public IMacro() { }

        public IMacro(string macroName)
        {
            this._macroName = macroName;
        }

        [DataMember]
        public string MacroName { get => _macroName; private set => _macroName = value; }
        public string InvalidFormat { get => _invalidFormat; }
    }
}
