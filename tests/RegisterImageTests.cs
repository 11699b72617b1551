/*
 * Tests loading a register image from an XML data file: registers are looked up by address and by
 * name, bitfield access and reset values are checked, and strap bitfields and MMD prefixes are
 * read back. Invalid images are made by copying the data file with text edits and must fail with
 * an ArgumentException that carries a given message fragment. A global script is also loaded, and
 * an unpaired macro and a mismatched macro execution must be rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoreLibrary.NumberFormats;
using PHYRegisterImageLibrary;
using PHYRegisterImageLibrary.Macros;
using Xunit;

namespace Tests
{
    public class RegisterImageTests
    {
        /// <summary>
        /// Resolves against the test output directory, so the data files must be copied into a Data
        /// folder beside the test assembly.
        /// </summary>
        internal static string DataPath(string file) => Path.Combine(AppContext.BaseDirectory, "Data", file);

        /// <summary>
        /// Writes a copy of a data file with each (old, new) text pair replaced once, and returns
        /// its path.
        /// </summary>
        internal static string ChangedCopy(string file, params string[] replacements)
        {
            var text = File.ReadAllText(DataPath(file));
            // Replacements come in pairs: an even index holds the old text and the next index
            // holds its new text, so the array must hold an even number of strings.
            for (int i = 0; i < replacements.Length; i += 2)
            {
                // Only the first ordinal match is replaced, and each later pair searches text that
                // already has the earlier edits.
                int at = text.IndexOf(replacements[i], StringComparison.Ordinal);
                // Fails the test and names the missing text, rather than writing an unchanged copy
                // that would load without error.
                Assert.True(at >= 0, replacements[i]);
                text = text.Remove(at, replacements[i].Length).Insert(at, replacements[i + 1]);
            }
            // A fresh GUID name keeps copies apart, and the caller deletes the file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void RegisterImageLoadsAndFindsRegisters()
        {
            var image = PHYRegisterImageFactory.LoadRegisterImage(DataPath("PRI_Test.xml"));

            var ctrl = image.GetRegByAddress(new HexVal_2Byte("10"), new HexVal_1Byte("1f"));
            Assert.Equal("CTRL", ctrl.Acronym);
            // The same address under prefix 00 gives null, so a lookup must match both the address
            // and the MMD prefix.
            Assert.Null(image.GetRegByAddress(new HexVal_2Byte("0010"), new HexVal_1Byte("00")));
            Assert.Equal("0000", Assert.Single(image.GetRegByName("BMCR")).RegisterFormat.HexVal);
            // An unknown name gives an empty collection, not null.
            Assert.Empty(image.GetRegByName("NONE"));

            Assert.True(ctrl.GetBitfieldByName("LOOP").Writeable);
            Assert.True(image.GetRegByName("BMCR")[0].GetBitfieldByName("RESET").Writeable);
            Assert.False(ctrl.GetBitfieldByName("LINK").Writeable);
            Assert.Equal("00", ctrl.GetBitfieldByName("LOOP").ResetValue);
            Assert.Equal("LINK", ctrl.GetBitfieldByNumber(2).BitfieldName);

            var strap = Assert.Single(image.StrapBitfields);
            Assert.Equal("BMCR", strap.RegAcronym);
            Assert.Equal("ADDR", strap.Bitfield.BitfieldName);
            Assert.Equal("0000", strap.RegAddress.HexVal);
            // Compared as a sequence, so both the prefix order and the uppercase hex text matter.
            Assert.Equal(new[] { "00", "1F" }, image.Metadata.MMDPrefixes.ConvertAll(m => m.HexVal));
        }

        /// <summary>
        /// Each case gives the expected message fragment followed by (old, new) pairs for
        /// ChangedCopy; for example, the first case narrows bits 14-8 to 13-8, which leaves bit 14
        /// uncovered.
        /// </summary>
        [Theory]
        [InlineData("show a gap", "<StrBitfieldNumber>14-8</StrBitfieldNumber>", "<StrBitfieldNumber>13-8</StrBitfieldNumber>")]
        [InlineData("appears more then once", "<AddressNb>0x0010</AddressNb>", "<AddressNb>0x0000</AddressNb>", "<MMD>1F</MMD>", "<MMD>00</MMD>")]
        [InlineData("uses the customer accesstype: WO", "<CustomerAccesstype>RO</CustomerAccesstype>", "<CustomerAccesstype>WO</CustomerAccesstype>")]
        [InlineData("uses a MMD prefix that is not listed", "<MMD>1F</MMD>", "<MMD>0A</MMD>")]
        [InlineData("The resetvalue contains a char unequal to 0 or 1", "<ResetValue>00</ResetValue>", "<ResetValue>2</ResetValue>")]
        [InlineData("The resetvalue has more bits then the bitfield", "<ResetValue>00</ResetValue>", "<ResetValue>000</ResetValue>")]
        [InlineData("has not the same length as the sum of bitfields", "<d5p1:Key>01</d5p1:Key>", "<d5p1:Key>011</d5p1:Key>")]
        [InlineData("MMD detected which is not listed", "<d3p1:SerializedMMD>1F</d3p1:SerializedMMD>", "<d3p1:SerializedMMD>0A</d3p1:SerializedMMD>")]
        [InlineData("The value has an invalid length", "<d3p1:SerializedMMD>1F<", "<d3p1:SerializedMMD>1F1<")]
        [InlineData("has not the same length as the bitfield", "<ReadMacros ", "<Unused ", "</ReadMacros>", "</Unused>", "<d3p1:WriteValue>11<", "<d3p1:WriteValue>111<")]
        public void InvalidRegisterImageIsReported(string report, params string[] replacements)
        {
            var path = ChangedCopy("PRI_Test.xml", replacements);
            var ex = Assert.Throws<ArgumentException>(() => PHYRegisterImageFactory.LoadRegisterImage(path));
            Assert.Contains(report, ex.Message);
            File.Delete(path);
        }

        [Fact]
        public void GlobalScriptLoadsAndRejectsUnpairedMacros()
        {
            var script = GlobalScript.LoadGlobalScript(DataPath("GlobalScript_Test.xml"), "Test script");
            Assert.Equal("Test script", script.ScriptName);
            var macroScript = Assert.Single(script.MacroScripts);
            Assert.Equal("Loop_on", macroScript.OnMacros[0].MacroName);
            Assert.Equal(2, macroScript.OnMacros[0].MacroExecutions.Count);

            // Renaming the off macro to Link_off breaks its pairing with Loop_on, and the message
            // compares the name parts before the underscore.
            var path = ChangedCopy("GlobalScript_Test.xml", "<d4p1:MacroName>Loop_off", "<d4p1:MacroName>Link_off");
            var ex = Assert.Throws<ArgumentException>(() => GlobalScript.LoadGlobalScript(path, "Broken"));
            Assert.Contains("The names Loop and Link do not match", ex.Message);
            File.Delete(path);

            var macro = new WriteMacro("Loop_on");
            // Bits 3-2 are two bits wide but the value "111" has three, so the list is rejected.
            Assert.Throws<ArgumentException>(() => macro.SetMacroExecutions(new List<WriteMacroExecutable> { new WriteMacroExecutable("0x0010", "1F", "3-2", "111") }));
            // The failed call leaves MacroExecutions unset.
            Assert.Null(macro.MacroExecutions);
        }
    }
}
