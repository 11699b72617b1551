/*
 * Loads recipe files in each line form, rejects malformed lines, and edits loaded recipes. It
 * checks both the message each command sends and the text it is saved as. LoadRecipe also builds
 * commands for the communication tests.
 */
using System;
using System.IO;
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.USBTransmissionFormats;
using SerializableMSPCommandoLibrary;
using Xunit;

namespace Tests
{
    public class RecipeTests
    {
        internal static Recipe LoadRecipe(params string[] lines)
        {
            // The lines go into a fresh temporary file, which finally deletes even when loading
            // throws.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllLines(path, lines);
            // PHY 1 becomes the 01 prefix of the transmission messages, as in 011F00100005^/.
            var recipe = new Recipe(Path.GetTempPath(), new DeciVal_2Bit(1));
            try
            {
                recipe.LoadRecipe(path);
            }
            finally
            {
                File.Delete(path);
            }
            return recipe;
        }

        [Fact]
        public void RecipeLoadsEveryCommandForm()
        {
            var recipe = LoadRecipe("1F 0010 0005|set loop", "1f 10", "0002=/|simple read", "00020005=/",
                "0003*/", "00030a0b*/", "1F0010^/", "1F00100007^/|mmd write");

            // Spaced lines become the MMD form with ^/, and a third part makes a write. Each
            // message here starts with 01, and hex is upper-cased.
            Assert.Equal(new[] { "011F00100005^/", "011F0010^/", "010002=/", "0100020005=/",
                                 "010003*/", "0100030A0B*/", "011F0010^/", "011F00100007^/" },
                recipe.RecipeFormatCommands.ConvertAll(c => c.Command.TransmissionMessage));
            // The serialized form keeps each line as written, adding | and an empty annotation
            // where there was none.
            Assert.Equal(new[] { "1F 0010 0005|set loop", "1f 10|", "0002=/|simple read", "00020005=/|",
                                 "0003*/|", "00030a0b*/|", "1F0010^/|", "1F00100007^/|mmd write" },
                recipe.RecipeFormatCommands.ConvertAll(c => c.SerializeAbleMessage));
            Assert.Equal("mmd write", recipe.RecipeFormatCommands[7].Annotation);
            Assert.False(recipe.UnsavedChanges);
        }

        [Theory]
        [InlineData("1F 0010 0005 0006")]
        [InlineData("1F")]
        [InlineData("1F 0010|note|more")]
        [InlineData("XY 0010")]
        [InlineData("0010")]
        [InlineData("00100=/")]
        [InlineData("1F0010005^/")]
        [InlineData("0010#/")]
        public void LineThatFitsNoFormatIsRejected(string line)
        {
            // The valid first line makes sure the rejection comes from the second one.
            Assert.Throws<ArgumentException>(() => LoadRecipe("1F 0010", line));
        }

        [Fact]
        public void MissingRecipeFileIsRejected()
        {
            var recipe = new Recipe(Path.GetTempPath(), new DeciVal_2Bit(1));
            Assert.Throws<ArgumentException>(() => recipe.LoadRecipe(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt")));
        }

        [Fact]
        public void RecipeEditsChangeCommandsAndMarkThemUnsaved()
        {
            var recipe = LoadRecipe("1F 0010 0005", "0002=/", "0003*/");

            recipe.SwapCommands(0, 2);
            Assert.True(recipe.UnsavedChanges);
            Assert.Equal(new[] { "0003*/|", "0002=/|", "1F 0010 0005|" }, recipe.RecipeFormatCommands.ConvertAll(c => c.SerializeAbleMessage));

            recipe.RemoveRecipeCommand(1);
            recipe.ChangeAnnotation(0, "extended read");
            // The | character separates command and annotation, so an annotation containing it is
            // rejected.
            Assert.Throws<ArgumentException>(() => recipe.ChangeAnnotation(1, "a|b"));
            Assert.Equal(new[] { "0003*/|extended read", "1F 0010 0005|" }, recipe.RecipeFormatCommands.ConvertAll(c => c.SerializeAbleMessage));

            recipe.ChangeUSBTransmissionFormat(1, new SimpleTransmission(new DeciVal_2Bit(1), new HexVal_2Byte("10"), new HexVal_2Byte("5")));
            Assert.Equal("0100100005=/", recipe.RecipeFormatCommands[1].Command.TransmissionMessage);
            // The saved form leaves out the PHY prefix, and loading adds it back from the recipe's
            // PHY.
            Assert.Equal("00100005=/|", recipe.RecipeFormatCommands[1].SerializeAbleMessage);
            // What SaveRecipe writes, loaded back.
            var saved = LoadRecipe(recipe.RecipeFormatCommands.ConvertAll(c => c.SerializeAbleMessage).ToArray());
            Assert.Equal("0100100005=/", saved.RecipeFormatCommands[1].Command.TransmissionMessage);

            recipe.AddNewRecipeCommand(new MMDExtendedTransmission(new DeciVal_2Bit(1), new HexVal_1Byte("1F"), new HexVal_2Byte("11")), "1F 0011", "added");
            // The text argument is what gets saved, followed by | and the annotation.
            Assert.Equal("1F 0011|added", recipe.RecipeFormatCommands[2].SerializeAbleMessage);
            // Two commands remained after the removal and the add made three, so index 3 is past
            // the end.
            Assert.Throws<ArgumentOutOfRangeException>(() => recipe.RemoveRecipeCommand(3));
        }
    }
}
