/*
 * Builds, saves, loads and sends recipes, which are ordered lists of register-write commands for
 * the PHY and MSP device selected in the application menu, and when the view is created it starts
 * a chain of start-up recipes. An MMD prefix and a four-character register address select a
 * register from the PHY's register image. A four-character write value is then checked by
 * WriteValueValidityCheck, whose completion callback builds the pending command that the add
 * button appends. Running a recipe sends all of its commands in one batch, and MSPAnswerReceived
 * flashes the status LED and moves the start-up chain on, which _initializeRecipePointer tracks.
 * The editor and the chain share _activeRecipe, and each list box keeps the same index order as
 * the list it shows.
 */
using Microsoft.Win32;

using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.USBTransmissionFormats;

using CoreLibrary;
using CoreLibrary.NumberFormats;

using PHYRegisterImageLibrary;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SerializableMSPCommandoLibrary;

using DIEP_GUI.ApplicationMenu;

namespace DIEP_GUI
{
    public partial class RecipeHandlingView : UserControl
    {
        /// <summary>
        /// These four values are read once, when the view is constructed, so a later change of
        /// selection in the application menu does not reach an existing view.
        /// </summary>
        private MSPDevice _activeMSP = ApplicationMenuViewModel.SelectedMSPDev;
        private PHY _activePHY = ApplicationMenuViewModel.SelectedPHY;
        private DeciVal_2Bit _activePHYID = new DeciVal_2Bit(ApplicationMenuViewModel.SelectedPHY.PhyID);
        private ICommunicationServer _comServer = CommunicationServer.GetServerInstance();

        private string _defaultPath = MainWindowViewModel._recipeDirectoryPath;

        private GUIConfig _currentGUISeting = GUIConfig.GetInstance();

        /// <summary>
        /// Holds the index into _initialRecipes of the start-up recipe now running, or null when no
        /// start-up chain is active. MSPAnswerReceived advances it, and every failure path resets
        /// it to null.
        /// </summary>
        private int? _initializeRecipePointer = null;
        /// <summary>
        /// Holds the start-up recipe paths for the active PHY type, in execution order.
        /// LBox_InitializeRecipes shows them at the same indexes.
        /// </summary>
        private List<string> _initialRecipes;

        private Recipe _activeRecipe;
        private int _recipePointer;
        /// <summary>
        /// Holds the command built by the last positive validity result. The add button appends
        /// this object, so it must not be enabled before the result arrives.
        /// </summary>
        private RecipeFormatCommand _activeRecipeCommand;
        private WriteValueValidityCheck _validityRevisor;

        private HexVal_1Byte _selectedMMD;
        private Register _selectedRegister;
        private HexVal_2Byte _writeValue;

        public RecipeHandlingView()
        {
            Logger.SetLogManager("RecipeHandler");
            Logger.LogMessage(logLevel.Info, "RecipeHandler is going to be initialized");
            InitializeComponent();
            Logger.LogMessage(logLevel.Info, "RecipeHandler is initialized");

            // Order matters here: _activeRecipe must exist before ExecuteAllInitializeRecipes
            // loads into it, and the evaluation handler is attached before any write value can be
            // typed.
            try
            {
                ShowInitializeRecipes();

                ListPossibleMMDs();
                _activeRecipe = new Recipe(_defaultPath, _activePHYID);
                _validityRevisor = new WriteValueValidityCheck();
                _validityRevisor.EvaluationCompleted += WriteValueEvaluatioCompleted;

                ExecuteAllInitializeRecipes();
                Logger.LogMessage(logLevel.Debug, "Initialize recipes are successfully executed.");
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occurred during initialization of recipe handling view: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occurred during initialization of recipe handling view. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void ListPossibleMMDs()
        {
            bool isFirst = true;
            // The first prefix is preselected and stored, so a register lookup has an MMD before
            // the user opens the combo box. If there are no prefixes, _selectedMMD stays null.
            foreach (HexVal_1Byte MMDs in _activePHY.ActivePRI.Metadata.MMDPrefixes)
            {
                ComboBoxItem cbItem = new ComboBoxItem { Content = MMDs.HexVal };
                if (isFirst)
                {
                    cbItem.IsSelected = true;
                    _selectedMMD = MMDs;
                    isFirst = false;
                }
                this.MMDs.Items.Add(cbItem);
            }
        }

        private void MMDs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedMMD = (ComboBoxItem)((ComboBox)sender).SelectedItem;

            // The combo item content is the prefix's HexVal text, so parsing it again gives the
            // selected prefix back.
            _selectedMMD = new HexVal_1Byte((string)selectedMMD.Content);
            // A complete address is looked up again under the new MMD, because the same address
            // can exist under one prefix and be missing under another.
            if (TB_RegNumber.Text.Length == 4)
            {
                HexVal_2Byte regAddress = new HexVal_2Byte(TB_RegNumber.Text);
                // Writing the normalized text back raises TB_RegNumber_TextChanged if the text
                // differs from what was there.
                TB_RegNumber.Text = regAddress.HexVal;

                _selectedRegister = _activePHY.ActivePRI.GetRegByAddress(regAddress, _selectedMMD);

                if (_selectedRegister != null)
                {
                    TB_WriteValue.IsEnabled = true;
                    LB_RegisterError.Content = "";
                }
                else
                {
                    TB_WriteValue.IsEnabled = false;
                    LB_RegisterError.Content = "Register not inlcuded in configuration file";
                }
            }
            else
            {
                _selectedRegister = null;
                TB_WriteValue.IsEnabled = false;
                LB_RegisterError.Content = "";
            }
        }

        private void WriteValueEvaluatioCompleted(bool? isValid, List<int> invalidBitfields)
        {
            // With a null result, only the LED turns red, and the add button and the pending
            // command keep their previous state.
            if (isValid == null)
            {
                GiveVisualFeedback(false);
                return;
            }

            if (isValid == true)
            {

                // UI updates in this callback go through the dispatcher, just as they do in the
                // other answer and error paths.
                Btn_AddCommand.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Btn_AddCommand.IsEnabled = true;
                }));

                // The register, MMD and write value are read when the callback runs, not when the
                // check was requested. The message joins the three hex texts with single spaces,
                // so the texts A, B and C give "A B C".
                USBTransmissionFormat transformat = _activeMSP.Api.GiveSupportedUSBTransmissionFormat(_activePHYID, _selectedMMD, _selectedRegister.RegisterFormat, _writeValue);
                string message = _selectedMMD.HexVal + " " + _selectedRegister.RegisterFormat.HexVal + " " + _writeValue.HexVal;
                _activeRecipeCommand = new RecipeFormatCommand(transformat, message, "");
            }
            else
            {

                Btn_AddCommand.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Btn_AddCommand.IsEnabled = false;
                }));

                LB_WriteValueError.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LB_WriteValueError.Content = "Accesstype error";
                }));
            }
        }

        /// <summary>
        /// Sends every command of the active recipe in one batch; the answer arrives later through
        /// MSPAnswerReceived, not on return. If building or sending throws, no answer will come, so
        /// a running start-up chain ends here.
        /// </summary>
        private void ExecuteActiveRecipe()
        {
            try
            {
                // Commands are collected in recipe order, which is the order in which they are
                // handed to the communication server.
                List<USBTransmissionFormat> commandList = new List<USBTransmissionFormat>();
                _activeRecipe.RecipeFormatCommands.ForEach(recipeCom =>
                {
                    commandList.Add(recipeCom.Command);
                });
                _comServer.InvokeSendMessages(commandList, MSPAnswerReceived);
            }
            catch (Exception e)
            {
                _initializeRecipePointer = null;
                Logger.LogMessage(logLevel.Error, "While executing a recipe and sending the message " + _activeRecipe.RecipeFormatCommands.FirstOrDefault()?.Command.TransmissionMessage +
                    " and error occured " + e.Message);

                LB_WriteValueError.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LB_WriteValueError.Content = "Error while recipe execution";
                }));
            }
        }

        private void MSPAnswerReceived(bool success, List<string> answers)
        {
            try
            { 

                // The LED shows the batch result, but the start-up chain below advances whether
                // the batch succeeded or failed.
                GiveVisualFeedback(success);
                
                if(_initializeRecipePointer != null)
                {
                    // Example with three start-up recipes: the answer for index 0 moves the
                    // pointer to 1 and loads recipe 1. The answer for index 2 moves it to 3, which
                    // is not below 3, so the chain ends with null.
                    _initializeRecipePointer++;
                    if (_initializeRecipePointer < _initialRecipes.Count)
                        ActivateNextInitialRecipe();
                    else
                        _initializeRecipePointer = null;
                }
            }
            catch(Exception e)
            {
                Logger.LogMessage(logLevel.Error, "While a recipe execution an error orrucerd while handling the received messages. " + e.Message);

                LB_WriteValueError.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LB_WriteValueError.Content = "Error while recipe execution";
                }));
            }
        }

        /// <summary>
        /// Loads the start-up recipe at the current pointer into the shared _activeRecipe and sends
        /// it; this replaces whatever recipe was being edited. A failure here is logged and ends the
        /// chain, so a later manual run does not advance it.
        /// </summary>
        private void ActivateNextInitialRecipe()
        {
            try
            {
                // The cast relies on the caller having just set a non-null pointer below
                // _initialRecipes.Count.
                string recipepath = _initialRecipes[(int)_initializeRecipePointer];
                _activeRecipe.LoadRecipe(recipepath);
                ExecuteActiveRecipe();
            }
            catch (Exception e)
            {
                Logger.LogMessage(logLevel.Error, "While switching to the next initial recipe " + _initialRecipes[(int)_initializeRecipePointer] + 
                    " an error occured: " + e.Message);
                _initializeRecipePointer = null;
            }
        }

        private void GetAllInitializeRecipes()
        {
            // A missing dictionary or a missing entry for this PHY type gives an empty list, so
            // callers can test Count without a null check.
            if (_currentGUISeting.InitializeRecipes != null && _currentGUISeting.InitializeRecipes.ContainsKey(_activePHY.PhyType))
                _initialRecipes = _currentGUISeting.InitializeRecipes[_activePHY.PhyType];
            else _initialRecipes = new List<string>();
        }

        private void ExecuteAllInitializeRecipes()
        {
            try
            {
                // This runs the lookup a second time, after ShowInitializeRecipes already did it
                // in the constructor, so the chain uses the list as it is at this moment.
                GetAllInitializeRecipes();
                if (_initialRecipes.Count > 0)
                {
                    // Only the first recipe is sent here. Each later one is started by the answer
                    // to the one before it.
                    _initializeRecipePointer = 0;
                    string recipepath = _initialRecipes[(int)_initializeRecipePointer];
                    _activeRecipe.LoadRecipe(recipepath);
                    ExecuteActiveRecipe();
                }
            }
            catch (Exception e)
            {
                _initializeRecipePointer = null;
                Logger.LogMessage(logLevel.Error, "While starting the initial recipes an error occured: " + e.Message);
            }            
        }

        private void ShowInitializeRecipes()
        {
            try
            {
                GetAllInitializeRecipes();
                if (_initialRecipes.Count > 0)
                    foreach (string recipe in _initialRecipes)
                    {
                        Label recipeLabel = new Label();
                        // Only the file name after the last backslash is shown, so "dir\init.txt"
                        // is listed as "init.txt". The full path stays in _initialRecipes at the
                        // same index.
                        recipeLabel.Content = recipe.Split('\\').Last();
                        LBox_InitializeRecipes.Items.Add(recipeLabel);
                    }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured while initialize recipes were about to visualized: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured while initialize recipes were about to visualized. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void ShowRecipe()
        {
            // The list is cleared and rebuilt so that each list box index matches a command index,
            // which delete and the annotation buttons depend on.
            LBox_Recipe.Items.Clear();
            foreach (RecipeFormatCommand recipeCommand in _activeRecipe.RecipeFormatCommands)
            {
                Label recipeCommandLabel = new Label();
                recipeCommandLabel.Content = recipeCommand.SerializeAbleMessage;
                LBox_Recipe.Items.Add(recipeCommandLabel);
            }
        }

        private void GiveVisualFeedback(bool success)
        {
            // Each call starts its own one-second reset, so after several quick calls the LED
            // turns grey one second after the latest colour was set by the earlier timer that
            // fires.
            Status_LED.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (success)
                {
                    Status_LED.Fill = new SolidColorBrush(Colors.Green);
                }
                else
                {
                    Status_LED.Fill = new SolidColorBrush(Colors.Red);
                }

                // The wait runs on a task rather than in the dispatcher action, so the UI thread
                // is not blocked while the LED stays lit.
                Task timer = new Task(LED_Timer);
                timer.Start();
            }));
        }

        private void LED_Timer()
        {
            // The wait takes place off the UI thread, so the colour reset has to be sent back
            // through the dispatcher.
            Thread.Sleep(1000);
            Status_LED.Dispatcher.BeginInvoke(new Action(() =>
            {
                Status_LED.Fill = new SolidColorBrush(Colors.LightGray);
            }));
        }

        private void TB_RegNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The command built for the previous register no longer matches the inputs.
                Btn_AddCommand.IsEnabled = false;
                if (TB_RegNumber.Text.Length == 4)
                {
                    TextBox txtBox = (TextBox)sender;
                    HexVal_2Byte regAddress = new HexVal_2Byte(txtBox.Text);
                    txtBox.Text = regAddress.HexVal; // Trim number

                    // The lookup uses the currently selected MMD, so both the MMD and the address
                    // must be set for a register to be found.
                    _selectedRegister = _activePHY.ActivePRI.GetRegByAddress(regAddress, _selectedMMD);

                    // The write box and the error label follow the register just looked up.
                    TB_WriteValue.IsEnabled = _selectedRegister != null;
                    LB_RegisterError.Content = _selectedRegister != null ? "" : "Register not inlcuded in configuration file";
                }
                else
                {
                    // Any length other than four clears the register, so a partial address never
                    // leaves the previous register selected.
                    _selectedRegister = null;
                    TB_WriteValue.IsEnabled = false;
                    LB_RegisterError.Content = "";
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occurred while trying to change the RegNumb value: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occurred while trying to change the RegNumb value. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void TB_WriteValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only a complete four-character value is evaluated. Until the evaluation callback
                // runs, the add button keeps its current state.
                if (TB_WriteValue.Text.Length == 4)
                {
                    TextBox txtBox = (TextBox)sender;
                    _writeValue = new HexVal_2Byte(txtBox.Text);
                    // A transmission format built with a null write value serves as the reference
                    // for the check. If no register is selected, the access throws and the general
                    // handler turns the LED red.
                    USBTransmissionFormat transMsg = _activeMSP.Api.GiveSupportedUSBTransmissionFormat(_activePHYID, _selectedMMD, _selectedRegister.RegisterFormat, null);
                    // The result does not come back from this call. It arrives at
                    // WriteValueEvaluatioCompleted through the EvaluationCompleted event.
                    _validityRevisor.CheckWriteValueValidity(_selectedRegister, transMsg, _writeValue);
                }
                else
                {
                    _writeValue = null;
                    // The command built for the previous value no longer matches the inputs.
                    Btn_AddCommand.IsEnabled = false;
                    LB_WriteValueError.Content = "";
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occurred while trying to change the write value: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occurred while trying to change the write value. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void CommandDetails_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The add-details button is enabled only for non-empty text. Clearing an annotation
            // goes through the separate delete-details button.
            if (this.commandDetails.Text.Length == 0)
            {
                Btn_AddDetails.IsEnabled = false;
                return;
            }
            Btn_AddDetails.IsEnabled = true;
        }

        private void Btn_AddCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same _activeRecipeCommand object is appended on each click until a new
                // evaluation replaces it.
                _activeRecipe.AddNewRecipeCommand(_activeRecipeCommand);

                Label recipeCommandLabel = new Label();
                recipeCommandLabel.Content = _activeRecipeCommand.SerializeAbleMessage;
                // The new label is appended at the end, which matches the position where the
                // recipe adds the command, so the indexes stay in step.
                LBox_Recipe.Items.Add(recipeCommandLabel);

                Btn_SaveRecipe.IsEnabled = true;
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during AddCommand execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during AddCommand execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_SaveRecipe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing on screen changes on success. Only a thrown exception produces feedback,
                // as a red LED.
                _activeRecipe.SaveRecipe();
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during save recipe execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during save recipe execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_DeleteCommandon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex != -1)
                {
                    // The recipe is changed first and the list box second. The list box is still
                    // unchanged at that point, so SelectedIndex refers to the same row in both
                    // calls.
                    _activeRecipe.RemoveRecipeCommand(LBox_Recipe.SelectedIndex);
                    LBox_Recipe.Items.RemoveAt(LBox_Recipe.SelectedIndex);
                }

                // With the last command removed, there is nothing left to save.
                if (_activeRecipe.RecipeFormatCommands.Count == 0)
                    Btn_SaveRecipe.IsEnabled = false;
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during delete command execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during delete command execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_LoadRecipe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Because of short-circuit evaluation, the dialog appears only when the recipe
                // list has capacity and there are unsaved changes. Any answer other than Yes
                // discards those changes.
                if (_activeRecipe.RecipeFormatCommands.Capacity != 0 && _activeRecipe.UnsavedChanges == true &&
                MessageBox.Show("The current recipe will be overwritten with the loaded one. \nDo you want to save it before?",
                "Unsafed changes in current recipe", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    _activeRecipe.SaveRecipe();
                }
                // Loading replaces the shared recipe, so a running start-up chain and the editor
                // both work on whatever is loaded last.
                _activeRecipe.LoadRecipe();
                ShowRecipe();

                // Saving is only enabled when the loaded recipe has commands.
                if (_activeRecipe.RecipeFormatCommands.Count != 0)
                {
                    Btn_SaveRecipe.IsEnabled = true;
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during load recipe execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during load recipe execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_AddInitializeRecipes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Text files (*.txt)|*.txt";
                openFileDialog.InitialDirectory = MainWindowViewModel._recipeDirectoryPath;
                if (openFileDialog.ShowDialog() == true)
                {
                    string recipePath = openFileDialog.FileName;

                    Label recipeLabel = new Label();
                    // Duplicates are detected by the file name shown, not by the full path, so two
                    // files with the same name in different folders count as one and the second
                    // one is rejected.
                    recipeLabel.Content = recipePath.Split('\\').Last();
                    if (!LBox_InitializeRecipes.Items.OfType<Label>().Any(item => Equals(item.Content, recipeLabel.Content)))
                    {
                        // The dictionary and the per-PHY list are created lazily, so the first
                        // start-up recipe for a PHY type also creates its entry.
                        if (_currentGUISeting.InitializeRecipes == null) _currentGUISeting.InitializeRecipes = new Dictionary<string, List<string>>();
                        if (!_currentGUISeting.InitializeRecipes.ContainsKey(_activePHY.PhyType))
                            _currentGUISeting.InitializeRecipes[_activePHY.PhyType] = new List<string>();

                        // The path goes at the end of the list, so it will run last in the next
                        // start-up chain. The configuration is saved before the label is added.
                        _currentGUISeting.InitializeRecipes[_activePHY.PhyType].Add(recipePath);
                        _currentGUISeting.SaveConfig();

                        LBox_InitializeRecipes.Items.Add(recipeLabel);
                    }
                    else throw new ArgumentException("Recipe is already in initialize list.");
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during add initialize recipes execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during add initialize recipes execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_DeleteInitializeRecipes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_InitializeRecipes.SelectedIndex != -1)
                {
                    // This removes by list box index, which relies on the labels being in the same
                    // order as the paths stored in the configuration.
                    _currentGUISeting.InitializeRecipes[_activePHY.PhyType].RemoveAt(LBox_InitializeRecipes.SelectedIndex);
                    _currentGUISeting.SaveConfig();

                    LBox_InitializeRecipes.Items.RemoveAt(LBox_InitializeRecipes.SelectedIndex);
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during delete initialize recipes execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during delete initialize recipes execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_Execute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Its answer would advance the start-up chain while that still runs.
                if (_initializeRecipePointer != null)
                    throw new ArgumentException("The start-up recipes are still running.");
                // The whole current recipe is sent, whether it was loaded, edited or left behind
                // by the last start-up recipe.
                ExecuteActiveRecipe();
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during recipe execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during recipe execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_AddDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex != -1)
                {
                    string annotation = commandDetails.Text;
                    // The index is kept in a local so that the recipe and the list box entry are
                    // updated at the same position.
                    int index = LBox_Recipe.SelectedIndex;
                    _activeRecipe.ChangeAnnotation(index, annotation);
                    // The Label at this index is replaced by the plain message string, which now
                    // includes the annotation.
                    LBox_Recipe.Items[index] = _activeRecipe.RecipeFormatCommands[index].SerializeAbleMessage;
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during add details execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during add details execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }

        private void Btn_DeleteDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex != -1)
                {
                    // An empty annotation removes the details. Unlike adding details, this action
                    // does not depend on the text box.
                    string annotation = "";
                    int index = LBox_Recipe.SelectedIndex;
                    _activeRecipe.ChangeAnnotation(index, annotation);
                    LBox_Recipe.Items[index] = _activeRecipe.RecipeFormatCommands[index].SerializeAbleMessage;
                }
            }
            catch (ArgumentException except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Error occured during delete details execution: {except.ToString()}");
            }
            catch (Exception except)
            {
                GiveVisualFeedback(false);
                Logger.LogMessage(logLevel.Error, $@"Unknown error occured during delete details execution. Errortype: {except.GetType().ToString()} Errormessage: {except.Message}");
            }
        }
    }
}
