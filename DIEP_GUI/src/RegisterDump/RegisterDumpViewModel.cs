using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using CoreLibrary;
using CoreLibrary.NumberFormats;
using DIEP_GUI.ApplicationMenu;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.USBTransmissionFormats;
using PHYRegisterImageLibrary;
using SerializableMSPCommandoLibrary;

namespace DIEP_GUI.RegisterDump
{
    /// <summary>
    /// Reads registers of the selected PHY, either every register of its active register image or
    /// the read commands of a recipe, and collects the answers as the dump text.
    /// </summary>
    public class RegisterDumpViewModel : INotifyPropertyChanged
    {
        private readonly ICommunicationServer _communicationServer = CommunicationServer.GetServerInstance();
        private readonly Recipe _recipe = new Recipe(MainWindowViewModel._recipeDirectoryPath, ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat);
        private HexVal_1Byte _selectedMMD;
        private HexVal_2Byte _selectedRegister;
        private string _dumpContent = "";

        /// <summary>
        /// Raised with the lines of a loaded recipe.
        /// </summary>
        public event Action<List<string>> ShowRecipe;

        public string DumpContent
        {
            get { return _dumpContent; }
            set { _dumpContent = value; OnPropertyChanged(); }
        }

        private static PHYRegisterImage ActivePRI => ApplicationMenuViewModel.SelectedPHY.ActivePRI;

        private static USBTransmissionFormat ReadCommand(HexVal_1Byte mmd, HexVal_2Byte register)
        {
            return ApplicationMenuViewModel.SelectedMSPDev.Api.GiveSupportedUSBTransmissionFormat(ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat, mmd, register);
        }

        /// <summary>
        /// The MMD prefixes of the active register image; the first one is selected.
        /// </summary>
        public List<string> CollectPossibleMMD()
        {
            List<string> mmds = ActivePRI.Metadata.MMDPrefixes.ConvertAll(mmd => mmd.HexVal);
            if (mmds.Count > 0)
                SelectMMD(mmds[0]);
            return mmds;
        }

        public void SelectMMD(string mmd)
        {
            _selectedMMD = new HexVal_1Byte(mmd);
        }

        /// <summary>
        /// An empty text clears the register.
        /// </summary>
        public void SetRegister(string register)
        {
            _selectedRegister = register == "" ? null : new HexVal_2Byte(register);
        }

        /// <summary>
        /// Adds a read of the selected MMD and register to the recipe and returns its line.
        /// </summary>
        public string AddNewReadCommand()
        {
            if (_selectedRegister == null || _selectedMMD == null)
                throw new ArgumentException("No complete register address is entered.");
            Register register = ActivePRI.GetRegByAddress(_selectedRegister, _selectedMMD);
            if (register == null)
                throw new ArgumentException("The register " + _selectedMMD.HexVal + " " + _selectedRegister.HexVal + " does not exist in the register image.");

            _recipe.AddNewRecipeCommand(ReadCommand(_selectedMMD, _selectedRegister), _selectedMMD.HexVal + " " + _selectedRegister.HexVal, register.Acronym);
            return _recipe.RecipeFormatCommands[_recipe.RecipeFormatCommands.Count - 1].SerializeAbleMessage;
        }

        public void RemoveRecipeCommand(int index)
        {
            _recipe.RemoveRecipeCommand(index);
        }

        public void SaveRecipe()
        {
            _recipe.SaveRecipe();
        }

        public void ExecuteLoadRecipe()
        {
            try
            {
                _recipe.LoadRecipe();
                ShowRecipe?.Invoke(_recipe.RecipeFormatCommands.ConvertAll(command => command.SerializeAbleMessage));
            }
            catch (ArgumentException e)
            {
                Logger.LogMessage(logLevel.Error, "Loading a recipe for the register dump failed: " + e.Message);
            }
        }

        /// <summary>
        /// Sends the recipe's commands and appends each command with its answer to the dump.
        /// </summary>
        public void ExecuteRecipe()
        {
            List<RecipeFormatCommand> commands = _recipe.RecipeFormatCommands;
            SendAndAppendToDump(commands.ConvertAll(command => command.Command), commands.ConvertAll(command => command.SerializeAbleMessage + " -> "), "Executing the recipe failed.\n");
        }

        /// <summary>
        /// Reads every register of the active register image and appends one line a register:
        /// MMD, address, acronym and value.
        /// </summary>
        public void ExecuteCompleteRegisterDump()
        {
            List<Register> registers = ActivePRI.Registers;
            SendAndAppendToDump(registers.ConvertAll(register => ReadCommand(register.MMDValueInHexValFormat, register.RegisterFormat)),
                registers.ConvertAll(register => register.MMDValueInHexValFormat.HexVal + " " + register.RegisterFormat.HexVal + " " + register.Acronym + ": "),
                "The register dump failed.\n");
        }

        /// <summary>
        /// Sends the messages in one request and appends a line per answer, behind its line start.
        /// </summary>
        private void SendAndAppendToDump(List<USBTransmissionFormat> messages, List<string> lineStarts, string failure)
        {
            _communicationServer.InvokeSendMessages(messages, (success, answers) =>
            {
                if (!success)
                {
                    DumpContent += failure;
                    return;
                }
                string dump = "";
                for (int i = 0; i < lineStarts.Count; i++)
                    dump += lineStarts[i] + answers[i] + "\n";
                DumpContent += dump;
            });
        }

        public void SaveDumpAsTextFile()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Text files (*.txt)|*.txt" };
            if (dialog.ShowDialog() == true)
                File.WriteAllText(dialog.FileName, DumpContent);
        }

        public void Clear()
        {
            DumpContent = "";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
