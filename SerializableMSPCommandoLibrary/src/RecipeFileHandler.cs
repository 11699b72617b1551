/*
 * Converts a recipe's commands to text lines and back, one line per command. Saving writes each
 * command's SerializeAbleMessage to a file chosen in a Microsoft.Win32 save dialog. Loading either
 * asks for a file in an open dialog or reads a given path, then parses each line into a
 * RecipeFormatCommand bound to the PHY id given at construction. On a cancelled dialog or a
 * missing file the methods return false, and a load also sets its out list to null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SerializableMSPCommandoLibrary
{
    public class RecipeFileHandler
    {
        private string _defaultPath;
        /// <summary>
        /// Every parsed command is built with this PHY id; saving does not use it.
        /// </summary>
        private CoreLibrary.NumberFormats.DeciVal_2Bit _activePHYID;

        public RecipeFileHandler(string defaultPath, CoreLibrary.NumberFormats.DeciVal_2Bit phyID)
        {
            _activePHYID = phyID;
            _defaultPath = defaultPath;
        }

        public bool SaveRecipe(List<RecipeFormatCommand> recipeCommands)
        {
            List<string> serializedRecipeCommands = GetSerializeableRecipeCommandsFromRecipeFormatCommands(recipeCommands);
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.InitialDirectory = _defaultPath;
            dialog.Filter = "Text files (*.txt)|*.txt";
            // ShowDialog returns a nullable bool, and only true counts as a confirmed choice;
            // false or null writes nothing.
            bool? Answer = dialog.ShowDialog();
            if (Answer == true)
            {
                File.WriteAllLines(dialog.FileName, serializedRecipeCommands);
                return true;
            }
            return false;
        }

        private List<string> GetSerializeableRecipeCommandsFromRecipeFormatCommands(List<RecipeFormatCommand> recipeCommands)
        {
            List<string> serializeableCommands = new List<string>();
            foreach (var command in recipeCommands)
            {
                serializeableCommands.Add(command.SerializeAbleMessage);
            }
            return serializeableCommands;
        }

        public bool LoadRecipe(ref string path, out List<RecipeFormatCommand> recipeCommands)
        {
            
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.InitialDirectory = _defaultPath;
            dialog.Filter = "Text files (*.txt)|*.txt";
            bool? Answer = dialog.ShowDialog();
            if (Answer == true)
            {
                // The caller's path is replaced only after a confirmed choice; on cancel it keeps
                // its old value.
                path = dialog.FileName;
                List<string> serializedRecipeCommands = File.ReadAllLines(dialog.FileName).ToList();
                recipeCommands = GetRecipeFormatCommandsFromSerializedRecipeCommands(serializedRecipeCommands);
                return true;
            }
            recipeCommands = null;
            return false;
        }

        public bool LoadRecipe(string path, out List<RecipeFormatCommand> recipeCommands)
        {
            
            // A missing file gives false, but an exception thrown while parsing a line passes
            // straight out to the caller.
            if (File.Exists(path))
            {
                List<string> serializedRecipeCommands = File.ReadAllLines(path).ToList();
                recipeCommands = GetRecipeFormatCommandsFromSerializedRecipeCommands(serializedRecipeCommands);
                return true;
            }
            recipeCommands = null;
            return false;
        }
        private List<RecipeFormatCommand> GetRecipeFormatCommandsFromSerializedRecipeCommands(List<string> serializedRecipeCommands)
        {
            List<RecipeFormatCommand> recipeCommands = new List<RecipeFormatCommand>();
            foreach (var item in serializedRecipeCommands)
            {
                recipeCommands.Add(new RecipeFormatCommand(_activePHYID, item));
            }
            return recipeCommands;
        }

    }
}
