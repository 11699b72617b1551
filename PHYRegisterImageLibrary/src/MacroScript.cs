/*
 * Groups paired on and off write macros with one description per pair, and validates the pairing.
 * CheckBuisenesslogic starts from an empty error text, requires the three lists to have equal
 * length, asks each on/off pair to validate itself and requires both macros of a pair to share the
 * name part before the first underscore. The script counts as valid only when no message was
 * appended.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PHYRegisterImageLibrary.Macros;

namespace PHYRegisterImageLibrary
{
    [DataContract]
    public class MacroScript
    {
        private string _scripName;
        private List<WriteMacro> _onMacros;
        private List<WriteMacro> _offMacros;
        private List<string> _descriptions;

        private string _invalidFormat;

        public MacroScript(string scriptName, List<WriteMacro> allOnMacros, List<WriteMacro> allOffMacros, List<string> allDescriptions)
        {
            this._scripName = scriptName;
            this._onMacros = allOnMacros;
            this._offMacros = allOffMacros;
            this._descriptions = allDescriptions;
        }

        [DataMember]
        public string ScripName { get => _scripName; private set => _scripName = value; }
        [DataMember]
        public List<string> Description { get => _descriptions; private set => _descriptions = value; }
        [DataMember]
        public List<WriteMacro> OnMacros { get => _onMacros; private set => _onMacros = value; }
        [DataMember]
        public List<WriteMacro> OffMacros { get => _offMacros; private set => _offMacros = value; }
        public string InvalidFormat { get => _invalidFormat; }

        public bool CheckBuisenesslogic()
        {
            _invalidFormat = "";
            try
            {
                if (_descriptions.Count != _onMacros.Count || _onMacros.Count != _offMacros.Count)
                {
                    _invalidFormat += "The count of on- does not equal the count of offmacros";
                }
                // The loop runs over the descriptions count; if a macro list is shorter, the index
                // error is caught below and reported as an exception message instead of ending the
                // load.
                for (int i = 0; i < _descriptions.Count; i++)
                {
                    if (!_onMacros[i].CheckBuisnessLogic() || !_offMacros[i].CheckBuisnessLogic())
                    {
                        _invalidFormat += _onMacros[i].InvalidFormat;
                        _invalidFormat += _offMacros[i].InvalidFormat;
                    }
                    // Names are compared up to the first underscore: "Reset_on" and "Reset_off"
                    // both give "Reset" and match, while "Reset_on" and "Init_off" do not.
                    string onName = _onMacros[i].MacroName.Split('_')[0];
                    string offName = _offMacros[i].MacroName.Split('_')[0];
                    if(onName != offName)
                    {
                        _invalidFormat += "Each macro needs one on- and one offmacro. The names " + onName + " and " + offName + " do not match.";
                    }
                }
                return _invalidFormat == "";
            }
            catch(Exception ex)
            {
                _invalidFormat += "Exception occured: " + ex.Message;
                return false;
            }
        }
    }
}
