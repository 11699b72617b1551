/*
 * Lets the user build, load, save and send register-write recipes for the PHY selected in the
 * application menu, and runs a per-PHY-type list of start-up recipes when the view is created.
 * Text box handlers parse a one-byte MMD and a two-byte register address and value into fields.
 * The add-command button turns those fields into a USB transmission format and appends it to the
 * active recipe. Sending goes through the shared communication server, which calls
 * MSPAnswerReceived with the outcome; that callback flashes the status LED and, while
 * _initializeRecipePointer is set, loads and sends the next start-up recipe. The start-up list
 * lives in the shared GUI config keyed by PHY type, and adding or removing entries saves the
 * config and keeps the list box in the same order.
 */
using CoreLibrary;
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using DIEP_GUI;
using SerializableMSPCommandoLibrary;
using Microsoft.Win32;
using DIEP_GUI.ApplicationMenu;
using System.Windows.Markup;

namespace DIEP_GUI
{
    /// <summary>
    /// Interaktionslogik für Reduced_RecipeHandlingView.xaml
    /// </summary>
    public partial class Reduced_RecipeHandlingView : UserControl
    {

        #region Fields

        /// <summary>
        /// Field initializers read the menu's static selections before the constructor body runs,
        /// so a missing PHY selection throws outside the constructor's try blocks.
        /// </summary>
        private MSPDevice _activeMSP = ApplicationMenuViewModel.SelectedMSPDev;
        private PHY _activePHY = ApplicationMenuViewModel.SelectedPHY;

        /// <summary>
        /// Identifies the PHY both to the Recipe built in the constructor and to every command
        /// assembled in Btn_AddCommand_Click.
        /// </summary>
        private DeciVal_2Bit _activePHYID = ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat;
        /// <summary>
        /// One shared server instance; ExecuteActiveRecipe hands it whole recipes and gets results
        /// back through MSPAnswerReceived.
        /// </summary>
        private ICommunicationServer _comServer = CommunicationServer.GetServerInstance();

        /// <summary>
        /// Directory handed to the Recipe constructor.
        /// </summary>
        private readonly string _defaultPath = MainWindowViewModel._recipeDirectoryPath;

        private Recipe _activeRecipe;
        private int _recipePointer;
        /// <summary>
        /// Null while no start-up chain runs; otherwise the index into _initialRecipes of the
        /// recipe whose answer is awaited. MSPAnswerReceived advances it, and Btn_Execute_Click
        /// refuses to send while it is set.
        /// </summary>
        private int? _initializeRecipePointer;
        /// <summary>
        /// Shared config instance. Its InitializeRecipes map from PHY type to recipe file paths is
        /// read at start-up and rewritten by the add and delete initialize-recipe buttons.
        /// </summary>
        private GUIConfig _currentGUISeting = GUIConfig.GetInstance();
        /// <summary>
        /// File paths of the start-up recipes for the active PHY type, in execution order and in
        /// the same order as the rows of LBox_InitializeRecipes.
        /// </summary>
        private List<string> _initialRecipes;
        private RecipeFormatCommand _activeRecipeCommand;

        /// <summary>
        /// Parsed values from the three text boxes; Btn_AddCommand_Click combines them into one
        /// command.
        /// </summary>
        private HexVal_1Byte _selectedMMD;
        private HexVal_2Byte _selectedRegisterAddress;
        private HexVal_2Byte _writeValue;


        #endregion

        /// <summary>
        /// Invoked by the handlers after they log a failure; the constructor and
        /// ShowInitializeRecipes use a null-conditional call, the other handlers call it directly.
        /// </summary>
        public Action ErrorOccurred;

        public Reduced_RecipeHandlingView()
        {
            Logger.SetLogManager("Reduced_RecipeHandler");
            Logger.LogMessage(logLevel.Info, "Reduced_RecipeHandler is going to be initialized");
            InitializeComponent();
            Logger.LogMessage(logLevel.Info, "Reduced_RecipeHandler is initialized");

            try
            {
                // The list box is filled before _activeRecipe exists, since showing only reads the
                // config; execution has to come after the Recipe is created because it loads files
                // into it.
                ShowInitializeRecipes();
                _activeRecipe = new Recipe(_defaultPath, _activePHYID);
                // Only starts the chain: it sends the first start-up recipe and returns, and the
                // rest follow from MSPAnswerReceived. The debug message below therefore means the
                // chain began, not that every recipe finished.
                ExecuteAllInitializeRecipes();
                Logger.LogMessage(logLevel.Debug, "Initialize recipes are successfully executed.");
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred?.Invoke();
                Logger.LogMessage(logLevel.Error, String.Format("Error occurred during initialization of recipe handling view: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occurred during initialization of recipe handling view. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }


        #region Main Functions

        /// <summary>
        /// Sends every command of _activeRecipe as one batch, in recipe order, and names
        /// MSPAnswerReceived as the callback for the result.
        /// </summary>
        private void ExecuteActiveRecipe()
        {
            try
            {
                List<USBTransmissionFormat> commandList = new List<USBTransmissionFormat>();

                // Only the prepared transmission format of each entry is sent; display text and
                // annotation stay in the recipe.
                _activeRecipe.RecipeFormatCommands.ForEach(recipeCom =>
                {
                    commandList.Add(recipeCom.Command);
                });



                // Does not wait for answers. The callback does its UI work through dispatchers, so
                // it does not depend on the thread it is called on.
                _comServer.InvokeSendMessages(commandList, MSPAnswerReceived);


            }
            catch (Exception ex)
            {
                // No answer will come, so a running start-up chain ends here. The first command,
                // if any, names the failing run.
                _initializeRecipePointer = null;
                // The null-conditional access makes an empty recipe log an empty message text
                // instead of throwing inside the catch.
                Logger.LogMessage(logLevel.Error, "While executing a recipe and sending the message " + _activeRecipe.RecipeFormatCommands.FirstOrDefault()?.Command.TransmissionMessage + " and error occured " + ex.Message);
                // Goes through the label's dispatcher because this method also runs inside the
                // answer callback while the start-up chain sends its next recipe.
                LB_WriteValueError.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LB_WriteValueError.Content = "Error while recipe execution";

                }));
            }
        }


        /// <summary>
        /// Callback for every send. The success flag only drives the LED, and the answers list is
        /// not read here.
        /// </summary>
        private void MSPAnswerReceived(bool success, List<String> answers)
        {
            try
            {
                // The LED is updated for every answer, whether or not a start-up chain runs.
                GiveVisualFeedback(success);

                //execute initialization recipes

                if (_initializeRecipePointer != null)
                {
                    // The initialize chain is driven by the answers. Each finished run moves the
                    // pointer one step and starts the next recipe, so the startup recipes run
                    // strictly one after another, never all at once. Execute is refused while the
                    // chain is active, so no other answer advances the pointer.
                    ++_initializeRecipePointer;
                    // With three start-up recipes: the pointer starts at 0, the first answer makes
                    // it 1 and sends the second, the second makes it 2 and sends the third, the
                    // third makes it 3, which is not below 3, so it becomes null. A failed answer
                    // advances the chain just as a successful one does.
                    if (_initializeRecipePointer < _initialRecipes.Count)
                    {
                        ActivateNextInitialRecipe();
                    }
                    else
                    {
                        _initializeRecipePointer = null;
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught here so none propagate back into the communication server
                // that called this method.
                Logger.LogMessage(logLevel.Error, "While a recipe execution an error orrucerd while handling the received messages. " + ex.Message);
                LB_WriteValueError.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LB_WriteValueError.Content = "Error while recipe execution";

                }));
            }

        }
        #region Feedback
        /// <summary>
        /// Sets the LED green or red on its dispatcher and starts a task that greys it after one
        /// second. Each call starts its own timer, so when answers come less than a second apart an
        /// earlier timer can grey the LED before the later colour has shown for a full second.
        /// </summary>
        private void GiveVisualFeedback(bool success)
        {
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
                Task t = new Task(LED_Timer);
                t.Start();

            }));

        }

        private void LED_Timer()
        {
            // Runs inside a started Task rather than on the dispatcher, so the one-second sleep
            // does not block the UI.
            Thread.Sleep(1000);
            Status_LED.Dispatcher.BeginInvoke(new Action(() =>
            {
                Status_LED.Fill = new SolidColorBrush(Colors.LightGray);

            }));
        }
        #endregion

        #region setUpRecipe
        /// <summary>
        /// Loads and sends the start-up recipe at the current pointer; MSPAnswerReceived calls it
        /// only after advancing the pointer and checking it against the list length.
        /// </summary>
        private void ActivateNextInitialRecipe()
        {
            try
            {
                string nextRecipe = _initialRecipes[(int)_initializeRecipePointer];
                _activeRecipe.LoadRecipe(nextRecipe);
                ExecuteActiveRecipe();
            }
            catch (Exception ex)
            {
                // The index and list are read again here. If the pointer or list caused the
                // failure, this line throws out of the catch block as well. The chain ends here.
                Logger.LogMessage(logLevel.Error, "While switching to the next initial recipe " + _initialRecipes[(int)_initializeRecipePointer] + " an error occured: " + ex.Message);
                _initializeRecipePointer = null;
            }



        }

        /// <summary>
        /// Picks the start-up list for the active PHY type, or a new empty list when the config has
        /// no map or no entry for that type. The list assigned is the one held in the config, not a
        /// copy, so later changes made through the config show through _initialRecipes too when the
        /// entry existed at lookup.
        /// </summary>
        private void GetAllInitializeRecipes()
        {
            if (_currentGUISeting.InitializeRecipes != null && _currentGUISeting.InitializeRecipes.ContainsKey(_activePHY.PhyType))
            {
                _initialRecipes = _currentGUISeting.InitializeRecipes[_activePHY.PhyType];
            }
            else
            {
                _initialRecipes = new List<string>();
            }
        }

        /// <summary>
        /// Re-reads the config, then with at least one entry sets the pointer to 0 and sends the
        /// first recipe; with none the pointer stays null and no chain runs.
        /// </summary>
        private void ExecuteAllInitializeRecipes()
        {
            try
            {
                GetAllInitializeRecipes();
                if (_initialRecipes.Count > 0)
                {
                    _initializeRecipePointer = 0;
                    string nextRecipe = _initialRecipes[(int)_initializeRecipePointer];
                    _activeRecipe.LoadRecipe(nextRecipe);
                    ExecuteActiveRecipe();
                }

            }
            catch (Exception ex)
            {
                // Clearing the pointer keeps Btn_Execute_Click usable after a failed start.
                _initializeRecipePointer = null;
                Logger.LogMessage(logLevel.Error, "While starting the initial recipes an error occured: " + ex.Message);
            }
        }
        #endregion
        #region Recipe
        /// <summary>
        /// Fills the start-up list box with one row per configured path, in config order, showing
        /// file names only.
        /// </summary>
        private void ShowInitializeRecipes()
        {
            try
            {
                GetAllInitializeRecipes();
                if (_initialRecipes.Count > 0)
                {
                    foreach (string recipe in _initialRecipes)
                    {
                        Label newLabel = new Label();
                        // Keeps the text after the last backslash, so a path such as
                        // C:\Recipes\init.txt shows as init.txt.
                        newLabel.Content = recipe.Split('\\').Last();
                        LBox_InitializeRecipes.Items.Add(newLabel);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred?.Invoke();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured while initialize recipes were about to visualized: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured while initialize recipes were about to visualized. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        /// <summary>
        /// Rebuilds the recipe list box from _activeRecipe so each row index matches a command
        /// index, which the delete and details handlers rely on.
        /// </summary>
        private void ShowRecipe()
        {
            LBox_Recipe.Items.Clear();
            _activeRecipe.RecipeFormatCommands.ForEach(recipeCommand =>
            {
                Label newLabel = new Label();
                newLabel.Content = recipeCommand.SerializeAbleMessage;
                LBox_Recipe.Items.Add(newLabel);

            });
        }
        #endregion

        #endregion

        #region GUI Functions

        #region Handle User Input
        /// <summary>
        /// Enables the register box once two characters parse as a one-byte hex value. A parse
        /// failure shows a message but leaves _selectedMMD with its previous value and the register
        /// box as it was; any other length clears the message and disables the register box without
        /// clearing _selectedMMD.
        /// </summary>
        private void TB_MMDs_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Text.Length == 2)
            {
                try
                {
                    _selectedMMD = new HexVal_1Byte(tb.Text);
                    TB_RegNumber.IsEnabled = true;
                }
                catch (Exception)
                {
                    Lb_ErrorMessages.Content = "MMD is not a one Byte Hex Value";

                }

            }
            else
            {
                Lb_ErrorMessages.Content = "";
                TB_RegNumber.IsEnabled = false;
            }
        }

        /// <summary>
        /// Four characters give a two-byte address and enable the write-value box; any other length
        /// clears the address, disables that box and clears the register error label.
        /// </summary>
        private void TB_RegNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (TB_RegNumber.Text.Length == 4)
                {
                    TextBox tb = (TextBox)sender;
                    _selectedRegisterAddress = new HexVal_2Byte(tb.Text);
                    // Writes the parsed form back into the box; a changed text raises this handler
                    // again, which then parses the rewritten value.
                    tb.Text = _selectedRegisterAddress.HexVal;
                    TB_WriteValue.IsEnabled = true;

                }
                else
                {
                    _selectedRegisterAddress = null;
                    TB_WriteValue.IsEnabled = false;
                    LB_RegisterError.Content = "";
                }
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Lb_ErrorMessages.Content = ex.Message;
                Logger.LogMessage(logLevel.Error, String.Format("Error occurred while trying to change the RegNumb value: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occurred while trying to change the RegNumb value. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        /// <summary>
        /// Same pattern as the register box: four characters parse the value and enable the add
        /// button, other lengths clear the value and disable it.
        /// </summary>
        private void TB_WriteValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (TB_WriteValue.Text.Length == 4)
                {
                    TextBox tb = (TextBox)sender;
                    _writeValue = new HexVal_2Byte(tb.Text);
                    Btn_AddCommand.IsEnabled = true;
                }
                else
                {
                    _writeValue = null;
                    Btn_AddCommand.IsEnabled = false;
                    LB_WriteValueError.Content = "";
                }
            }
            catch (ArgumentException ex)
            {
                Lb_ErrorMessages.Content = ex.Message;
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occurred while trying to change the write value: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occurred while trying to change the write value. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        /// <summary>
        /// Only the add-details button depends on this text; deleting details works with an empty
        /// box.
        /// </summary>
        private void CommandDetails_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (commandDetails.Text.Length > 0)
            {
                Btn_AddDetails.IsEnabled = true;
            }
            else
            {
                Btn_AddDetails.IsEnabled = false;
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Combines PHY ID, MMD, register address and write value into one transmission format and
        /// appends it to the recipe with an empty annotation.
        /// </summary>
        private void Btn_AddCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                USBTransmissionFormat transformat = USBTransmissionFormat.GetGeneralDefaultTransmissionFormat(_activePHYID, _selectedMMD, _selectedRegisterAddress, _writeValue);
                // Display text is the three values in the form HexVal returns, separated by single
                // spaces.
                string transformatWithDataAsString = _selectedMMD.HexVal + " " + _selectedRegisterAddress.HexVal + " " + _writeValue.HexVal;
                _activeRecipeCommand = new RecipeFormatCommand(transformat, transformatWithDataAsString, "");
                _activeRecipe.AddNewRecipeCommand(_activeRecipeCommand);

                Label newLabel = new Label();
                newLabel.Content = _activeRecipeCommand.SerializeAbleMessage;
                LBox_Recipe.Items.Add(newLabel);
                // Saving becomes possible once the recipe holds a command.
                Btn_SaveRecipe.IsEnabled = true;
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during AddCommand execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during AddCommand execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        private void Btn_SaveRecipe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _activeRecipe.SaveRecipe();
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during save recipe execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during save recipe execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        /// <summary>
        /// Removes the selected command from the recipe and its row from the list box with the same
        /// index, which holds because the rows mirror the recipe; the recipe is changed first,
        /// while SelectedIndex still points at the row. Saving is disabled once the recipe is
        /// empty.
        /// </summary>
        private void Btn_DeleteCommandon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex >= 0)
                {
                    _activeRecipe.RemoveRecipeCommand(LBox_Recipe.SelectedIndex);
                    LBox_Recipe.Items.RemoveAt(LBox_Recipe.SelectedIndex);
                }
                if (_activeRecipe.RecipeFormatCommands.Count == 0)
                {
                    Btn_SaveRecipe.IsEnabled = false;
                }
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during delete command execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during delete command execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }


        }


        #endregion

        #region Recipe Handling
        /// <summary>
        /// Offers to save unsaved changes before loading; choosing No lets the load go ahead
        /// without saving them.
        /// </summary>
        private void Btn_LoadRecipe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_activeRecipe.RecipeFormatCommands.Capacity > 0 && _activeRecipe.UnsavedChanges)
                {
                    MessageBoxResult result = MessageBox.Show("The current recipe will be overwritten with the loaded one. \nDo you want to save it before?", "Unsafed changes in current recipe", System.Windows.MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            _activeRecipe.SaveRecipe();
                            break;
                        default:
                            break;
                    }
                }

                // Afterwards the list box is rebuilt to mirror the loaded commands.
                _activeRecipe.LoadRecipe();
                ShowRecipe();
                // Saving is only enabled when the loaded recipe has commands.
                if (_activeRecipe.RecipeFormatCommands.Count > 0)
                {
                    Btn_SaveRecipe.IsEnabled = true;
                }
            }

            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during load recipe execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during load recipe execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }
        }

        /// <summary>
        /// Lets the user pick a .txt recipe, rejects it when a file of the same name is already
        /// listed, then adds the full path to the config entry for the active PHY type, creating
        /// the map and entry as needed, saves the config and appends the row.
        /// </summary>
        private void Btn_AddInitializeRecipes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create OpenFileDialog 
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and initial directory 
                dlg.Filter = "Text files (*.txt)|*.txt";
                dlg.InitialDirectory = MainWindowViewModel._recipeDirectoryPath;

                // Display OpenFileDialog by calling ShowDialog method 
                Nullable<bool> resultDialog = dlg.ShowDialog();


                // Get the selected file name and add it to the initialize list 
                if (resultDialog == true)
                {
                    string filename = dlg.FileName;
                    Label newLabel = new Label();
                    newLabel.Content = filename.Split('\\').Last();

                    // Duplicates are judged by displayed file name, so same-named files in
                    // different folders count as duplicates; the thrown ArgumentException is
                    // handled by the catch below like any other failure.
                    if (LBox_InitializeRecipes.Items.OfType<Label>().Any(item => Equals(item.Content, newLabel.Content)))
                    {
                        throw new ArgumentException("Recipe is already in initialize list.");
                    }
                    if (_currentGUISeting.InitializeRecipes == null)
                    {
                        _currentGUISeting.InitializeRecipes = new Dictionary<string, List<string>>();
                    }
                    if (!_currentGUISeting.InitializeRecipes.ContainsKey(_activePHY.PhyType))
                    {
                        _currentGUISeting.InitializeRecipes[_activePHY.PhyType] = new List<string>();
                    }
                    _currentGUISeting.InitializeRecipes[_activePHY.PhyType].Add(filename);
                    // The config is saved before the row is added, so a failing save leaves the
                    // path in the in-memory config list but adds no row.
                    _currentGUISeting.SaveConfig();

                    LBox_InitializeRecipes.Items.Add(newLabel);

                }

            }

            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during add initialize recipes execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during add initialize recipes execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        /// <summary>
        /// Removes the selected start-up recipe by index from the config entry of the active PHY
        /// type, which works because that list and the list box share the same order. With no map
        /// or no entry for the type, the lookup throws and the general catch handles it.
        /// </summary>
        private void Btn_DeleteInitializeRecipes_Click(object sender, RoutedEventArgs e)
        {
            {
                try
                {
                    if (LBox_InitializeRecipes.SelectedIndex >= 0)
                    {
                        _currentGUISeting.InitializeRecipes[_activePHY.PhyType].RemoveAt(LBox_InitializeRecipes.SelectedIndex);
                        _currentGUISeting.SaveConfig();
                        // The row is removed after the save, so a failing save leaves the row
                        // while the config list has already lost the entry.
                        LBox_InitializeRecipes.Items.RemoveAt(LBox_InitializeRecipes.SelectedIndex);
                    }
                }

                catch (ArgumentException ex)
                {
                    ErrorOccurred();
                    Logger.LogMessage(logLevel.Error, String.Format("Error occured during delete initialize recipes execution: {0}", ex.ToString()));
                    return;
                }
                catch (Exception ex)
                {
                    ErrorOccurred();
                    Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during delete initialize recipes execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                    return;
                }
            }

        }
        #endregion

        #region Execution
        /// <summary>
        /// Sends the commands currently held by _activeRecipe through ExecuteActiveRecipe.
        /// </summary>
        private void Btn_Execute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Its answer would advance the start-up chain while that still runs.
                if (_initializeRecipePointer != null)
                    throw new ArgumentException("The start-up recipes are still running.");
                ExecuteActiveRecipe();
            }
            catch(ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during recipe execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during recipe execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        #endregion

        #region Details
        /// <summary>
        /// Replaces the annotation of the selected command with the details text and refreshes that
        /// row from the command's SerializeAbleMessage.
        /// </summary>
        private void Btn_AddDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex >= 0)
                {
                    string newAnnotation = commandDetails.Text;
                    int selectedIndex = LBox_Recipe.SelectedIndex;
                    _activeRecipe.ChangeAnnotation(selectedIndex, newAnnotation);
                    // The row is replaced with the message string itself, not with a Label as the
                    // rows built elsewhere are.
                    LBox_Recipe.Items[selectedIndex] = _activeRecipe.RecipeFormatCommands[selectedIndex].SerializeAbleMessage;
                }
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during add details execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during add details execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        /// <summary>
        /// Clears the annotation of the selected command by writing an empty string, then refreshes
        /// the row the same way as Btn_AddDetails_Click.
        /// </summary>
        private void Btn_DeleteDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex >= 0)
                {
                    string newAnnotation = "";
                    int selectedIndex = LBox_Recipe.SelectedIndex;
                    _activeRecipe.ChangeAnnotation(selectedIndex, newAnnotation);
                    LBox_Recipe.Items[selectedIndex] = _activeRecipe.RecipeFormatCommands[selectedIndex].SerializeAbleMessage;
                }
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Error occured during delete details execution: {0}", ex.ToString()));
                return;
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format("Unknown error occured during delete details execution. Errortype: {0} Errormessage: {1}", ex.GetType().ToString(), ex.Message));
                return;
            }

        }

        #endregion
        #endregion
    }
}
