using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SerializableMSPCommandoLibrary
{
    /// <summary>
    /// Holds an ordered list of commands and tracks whether it differs from what was last saved or
    /// loaded. Every mutating method sets the unsaved flag, and save or load clears it.
    /// </summary>
    public class Recipe
    {
        private string _path;
        private List<RecipeFormatCommand> _recipeFormatCommands;
        private RecipeFileHandler _fileHandler;
        private bool _unsavedChanges;

        /// <summary>
        /// The list itself is returned, so edits made through it bypass the unsaved flag.
        /// </summary>
        public List<RecipeFormatCommand> RecipeFormatCommands { get => _recipeFormatCommands;}
        public bool UnsavedChanges { get => _unsavedChanges; }
        public string Path { get => _path; }

        /// <summary>
        /// COnstructor of a Recipe
        /// </summary>
        /// <param name="defaultPath">Path to the default directory for the saved recipes</param>
        /// <param name="activePHY">PHY on which the recipe is to be issued on</param>
        public Recipe(string defaultPath, CoreLibrary.NumberFormats.DeciVal_2Bit activePHY)
        {
            _path = defaultPath;
            _recipeFormatCommands = new List<RecipeFormatCommand>();
            // The handler keeps its own copy of the default path and PHY. A later change to _path
            // by loading does not change the handler's starting directory for its dialogs.
            _fileHandler = new RecipeFileHandler(_path, activePHY);
            _unsavedChanges = false;
        }

        /// <summary>
        /// Calls the filehandler to serialize the recipeCommands and save it to a fail. The reqcipeWriteTo dialog-menu opens automatically
        /// </summary>
        public void SaveRecipe()
        {
            // The flag is cleared only when the file was written, not when the dialog is cancelled.
            if (_fileHandler.SaveRecipe(_recipeFormatCommands))
                _unsavedChanges = false;
        }

        /// <summary>
        /// Calls the filehandler to laod a recipe from a file from a directory with the recipe-select option. 
        /// </summary>
        public void LoadRecipe()
        {
            List<RecipeFormatCommand> CommandList = new();
            // Passing _path by ref lets the handler overwrite it with the chosen file name, but
            // only when the dialog is confirmed.
            if (!_fileHandler.LoadRecipe(ref _path, out CommandList))
            {
                // A cancelled dialog surfaces as this exception and leaves the current commands
                // and flag untouched.
                throw new ArgumentException("File could not be loaded.");
            }
            _recipeFormatCommands = CommandList;
            _unsavedChanges = false;
        }

        /// <summary>
        /// Calls the filehandler to laod a recipe from a file.
        /// </summary>
        /// <param name="path">Absolute path to the file</param>
        /// <exception cref="ArgumentException"></exception>
        public void LoadRecipe(string path)
        {
            List<RecipeFormatCommand> CommandList = new();
            if (!_fileHandler.LoadRecipe(path, out CommandList))
            {
                throw new ArgumentException("File could not be loaded.");
            }
            _recipeFormatCommands = CommandList;
            _unsavedChanges= false;
        }

        /// <summary>
        /// Swaps the commands of a recipe.
        /// </summary>
        /// <param name="indexOne"></param>
        /// <param name="IndexTwo"></param>
        public void SwapCommands(int indexOne, int IndexTwo)
        {
            // Equal indices leave the list unchanged but still mark it unsaved. An index out of
            // range throws before anything is swapped.
            RecipeFormatCommand temp = _recipeFormatCommands[indexOne];
            _recipeFormatCommands[indexOne] = _recipeFormatCommands[IndexTwo];
            _recipeFormatCommands[IndexTwo] = temp;
            _unsavedChanges = true;
        }

        /// <summary>
        /// Changes the USBTransmissionFormat of a specific command of a recipe.
        /// </summary>
        /// <param name="Index">Index in the recipe-list</param>
        /// <param name="newFormat">New Transmissionformat of the command</param>
        public void ChangeUSBTransmissionFormat(int Index, InterfaceToMSP430Library.USBTransmissionFormats.USBTransmissionFormat newFormat)
        {
            _recipeFormatCommands[Index].Command = newFormat;
            _unsavedChanges = true;
        }

        /// <summary>
        /// Changes the annotation for a command in a recipe
        /// </summary>
        /// <param name="Index">Index in the recipe-list</param>
        /// <param name="newAnnotation">new Annotation</param>
        public void ChangeAnnotation(int Index, string newAnnotation)
        {
            _recipeFormatCommands[Index].Annotation = newAnnotation;
            _unsavedChanges = true;
        }

        /// <summary>
        /// Adds a new Recipe Format command to a recipe using its components
        /// </summary>
        /// <param name="command"></param>
        /// <param name="displayCommand"></param>
        /// <param name="annotation"></param>
        public void AddNewRecipeCommand(InterfaceToMSP430Library.USBTransmissionFormats.USBTransmissionFormat command, string displayCommand, string annotation)
        {
            RecipeFormatCommand newCommand = new(command, displayCommand, annotation);
            _recipeFormatCommands.Add(newCommand);
            _unsavedChanges = true;
        }

        /// <summary>
        /// Adds a new recipe format command from an instance of a recipe format command.
        /// </summary>
        /// <param name="newCommand"></param>
        public void AddNewRecipeCommand(RecipeFormatCommand newCommand)
        {
            _recipeFormatCommands.Add(newCommand);
            _unsavedChanges = true;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an invalid index before the flag is set.
        /// </summary>
        public void RemoveRecipeCommand(int index)
        {
            _recipeFormatCommands.RemoveAt(index);
            _unsavedChanges = true;
        }
    }
}
