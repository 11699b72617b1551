/*
 * Loads a set of macro scripts from an XML file and validates them before handing them out.
 * LoadGlobalScript deserializes through XMLSerialize, attaches the caller's script name, which is
 * not part of the serialized data, and then checks each MacroScript in turn, throwing an
 * ArgumentException carrying the error text of the first script that fails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CoreLibrary.Serialization;

namespace PHYRegisterImageLibrary
{
    [DataContract]
    public class GlobalScript
    {
        private List<MacroScript> _macroScripts;
        private string _dataType;
        private string _scriptName;


        public static GlobalScript LoadGlobalScript(string path, string scriptName)
        {
            XMLSerialize serializer = new XMLSerialize();
            serializer.SetPath(path);

            var loadedGlobalScript = serializer.LoadObjectgraph<GlobalScript>();
            loadedGlobalScript.ScriptName = scriptName;
            foreach (var macroScript in loadedGlobalScript.MacroScripts)
            {
                if (!macroScript.CheckBuisenesslogic())
                {
                    throw new ArgumentException(macroScript.InvalidFormat);
                }
            }
            return loadedGlobalScript;
        }

        /// <summary>
        /// Stores the given list as is; validation happens only in LoadGlobalScript.
        /// </summary>
        public GlobalScript(List<MacroScript> macroScripts, string dataType)
        {
            MacroScripts = macroScripts;
            DataType = dataType;
        }

        [DataMember]
        public List<MacroScript> MacroScripts { get => _macroScripts; private set => _macroScripts = value; }
        [DataMember]
        public string DataType { get => _dataType; set => _dataType = value; }

        public string ScriptName { get => _scriptName; set => _scriptName = value; }
    }
}
