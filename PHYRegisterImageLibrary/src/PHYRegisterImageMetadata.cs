/*
 * Holds the reference data that a PHY register image is checked against, and checks that data.
 * CheckBuisnessLogic resets the shared report text, checks each macro script, rebuilds the parsed
 * MMD prefix list from the plain strings, and then checks the read and write macros, whose
 * executions must use one of those prefixes. The read and write macro setters swap in the new
 * list, rerun the whole check and put the old list back on failure, while SetMacroScripts checks
 * only the new scripts. MMDPrefixes stays null until a check has run, so the metadata has to be
 * checked before registers are compared against it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CoreLibrary.NumberFormats;
using PHYRegisterImageLibrary.Macros;

namespace PHYRegisterImageLibrary
{
    /// <summary>
    /// Lists the MMD prefixes, access types, read/write macros and macro scripts that registers and
    /// macros are checked against.
    /// </summary>
    [DataContract]
    public class PHYRegisterImageMetadata
    {
        // internal to external
        protected List<HexVal_1Byte> _mmdPrefixesInHexFormat;
        // external to internal
        List<string> _plainMMDList;

        /// <summary>
        /// Keys are the access type acronyms used by bitfields. The register image looks up each
        /// '/'-separated part of a bitfield's access type here and reads its Writeable flag.
        /// </summary>
        protected Dictionary<string, AccessDescription> _accesstypeDef;

        protected List<ReadMacro> _readMacros;
        protected List<WriteMacro> _writeMacros;

        /// <summary>
        /// Null means no scripts, and the check then skips them. The list is replaced only through
        /// SetMacroScripts or deserialization.
        /// </summary>
        List<MacroScript> _macroScripts;

        /// <summary>
        /// Report text shared by every check in this class. CheckBuisnessLogic and SetMacroScripts
        /// each reset it, so it holds only the messages of the most recent call.
        /// </summary>
        string invalidFormat;

        public PHYRegisterImageMetadata()
        {
        }

        /// <summary>
        /// Only the plain prefix strings are stored, so the parsed list stays null until
        /// CheckBuisnessLogic runs. Write macros and scripts start as null.
        /// </summary>
        public PHYRegisterImageMetadata(List<String> mmdPrefixes, Dictionary<string, AccessDescription> accesstypeDef, List<ReadMacro> macros)
        {
            this._plainMMDList = mmdPrefixes;
            this._accesstypeDef = accesstypeDef;
            _readMacros = macros;
        }

        [DataMember]
        public List<ReadMacro> ReadMacros
        {
            get => _readMacros;
            private set
            {
                _readMacros = value;                
            }
        }
        [DataMember]
        public List<WriteMacro> WriteMacros
        {
            get => _writeMacros; 
            private set
            {
                _writeMacros = value;
            }
        }
        [DataMember]
        public List<MacroScript> MacroScripts
        {
            get => _macroScripts; 
            private set
            {
                _macroScripts = value;
            }
        }
        /// <summary>
        /// Serialized together with the other data members, while the parsed prefix list is not, so
        /// after loading it has to be rebuilt by a check.
        /// </summary>
        [DataMember]
        protected List<String> PlainMMDList { get => _plainMMDList; set => _plainMMDList = value; }
        [DataMember]
        public Dictionary<string, AccessDescription> AccesstypeDef { get => _accesstypeDef; private set => _accesstypeDef = value; }
        public List<HexVal_1Byte> MMDPrefixes { get => _mmdPrefixesInHexFormat; }

        public string InvalidFormat { get => invalidFormat; }

        /// <summary>
        /// The new list is kept only if the whole metadata check passes; otherwise the previous
        /// list is restored. The check also rebuilds MMDPrefixes.
        /// </summary>
        public bool SetWriteMacros(List<WriteMacro> writeMacros)
        {
             // Keeps the previous reference so it can be restored if the full check rejects the
             // new list.
             List<WriteMacro>  old = _writeMacros;
            _writeMacros = writeMacros;
            if (!CheckBuisnessLogic())
            {
                _writeMacros = old;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The check covers all of the metadata, so an unrelated failure, such as a bad prefix,
        /// also rejects the new read macros. The parsed prefixes are rebuilt either way.
        /// </summary>
        public bool SetReadMacros(List<ReadMacro> readMacros)
        {
            List<ReadMacro> old = _readMacros;
            _readMacros = readMacros;
            if (!CheckBuisnessLogic())
            {
                _readMacros = old;
                return false;
            }
            return true;
        }

        /// <summary>Replaces the list of macroscripts.
        /// Returns false if one of the new macroscripts is invalid. </summary>
        public bool SetMacroScripts(List<MacroScript> macroScripts)
        {
            // Clearing the report first lets an empty report mean success. An empty list passes
            // and replaces the scripts, while a null list throws at the foreach.
            invalidFormat = "";
            foreach(var macroscript in macroScripts)
            {
                if(!macroscript.CheckBuisenesslogic())
                {
                    invalidFormat += macroscript.InvalidFormat + "\n";
                }
            }
            if(invalidFormat == "")
            {
                _macroScripts = macroScripts;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Rebuilds the parsed prefix list from the strings each time, so stale entries never
        /// remain. A null string list throws.
        /// </summary>
        private bool TransformMMDToHexFormat()
        {
            bool valid = true;
            _mmdPrefixesInHexFormat = new List<HexVal_1Byte>();
            foreach (var mmd in _plainMMDList)
            {
                try
                {
                    // A failing string adds a message and the loop continues, so every bad prefix
                    // is reported in one pass and the good ones are still added.
                    _mmdPrefixesInHexFormat.Add(new HexVal_1Byte(mmd));
                }
                catch (Exception ex)
                {
                    valid = false;
                    invalidFormat += "The mmd prefix " + mmd + " does not fullfill the constrains of a 1 byte hex value, please correct that. Error message of failure: " + ex.Message + "\n";
                }
            }

            return valid;
        }

        private bool CheckMacros()
        {
            bool valid = true;

            // Read and write macros are each checked when present; the report text written earlier
            // by CheckBuisnessLogic is kept.
            if (_readMacros != null || _writeMacros != null)
            {
                if (_readMacros != null )
                {
                    foreach (var readmacro in _readMacros)
                    {
                        // A header line is added for every macro, even a valid one, so the report
                        // is never empty after this runs.
                        this.invalidFormat += "Analysing read macro " + readmacro.MacroName + " \n";
                        // A failed macro check does not stop the MMD scan below, so both kinds of
                        // error are reported for the same macro.
                        if (!readmacro.CheckBuisnessLogic())
                        {
                            invalidFormat += readmacro.InvalidFormat;
                            valid = false;
                        }
                        foreach (var execution in readmacro.MacroExecutions)
                        {
                            // Requires MMDPrefixes to have been rebuilt already by
                            // TransformMMDToHexFormat.
                            if (!MMDPrefixes.Contains(execution.MMD))
                            {
                                invalidFormat += "MMD detected which is not listed in the metadata.\n";
                                valid = false;
                            }
                        }
                    }
                }
                if (_writeMacros != null)
                {
                    foreach (var writemacro in _writeMacros)
                    {
                        this.invalidFormat += "Analysing write macro " + writemacro.MacroName + " \n";
                        if (!writemacro.CheckBuisnessLogic())
                        {
                            invalidFormat += writemacro.InvalidFormat;
                            valid = false;
                        }
                        foreach (var execution in writemacro.MacroExecutions)
                        {
                            if (!MMDPrefixes.Contains(execution.MMD))
                            {
                                invalidFormat += "MMD detected which is not listed in the metadata.\n";
                                valid = false;
                            }
                        }
                    }
                }            
            }
            return valid;

        }

        public bool CheckBuisnessLogic()
        {
            bool valid = true;
            // Resetting here drops any messages left from an earlier call.
            invalidFormat = "Check of metadata buisnesslogic\n";
            if (_macroScripts != null)
            {
                foreach (var script in _macroScripts)
                {
                    // A failing script only clears valid. The prefix and macro steps still run and
                    // add their own messages.
                    if (!script.CheckBuisenesslogic())
                    {
                        invalidFormat += script.InvalidFormat;
                        valid = false;
                    }
                }
            }
            // Evaluation order matters: the prefixes must be parsed before CheckMacros looks them
            // up. A prefix failure skips the macro checks entirely.
            return TransformMMDToHexFormat() && CheckMacros() && valid;
        }
    }
}
