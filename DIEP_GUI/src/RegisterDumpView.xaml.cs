using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CoreLibrary;
using CoreLibrary.NumberFormats;

namespace DIEP_GUI
{
    //--------------------------------------------------------
    //-Language: C#
    //-Description: This is the GUI class of the Registerdump
    //--------------------------------------------------------
    public partial class RegisterDumpView : UserControl
    {
        // This is the only method that an outside viewModel of the ViewModel has to subscribe to
        // so that an error that occured can be logged in the console of the calling view
        public Action ErrorOccurred;

        public RegisterDumpView()
        {
            // Set before InitializeComponent so the log lines from this view use this name.
            Logger.SetLogManager("RegisterDumpView");
            InitializeComponent();
            Logger.LogMessage(logLevel.Info, "Initialized Register dump view");
            try
            {
                ListPossibleMMDs();
                // Subscribed only if listing succeeds; ErrorOccurred is still unset while the
                // constructor runs, so the invoke there never reaches a subscriber.
                RegisterDumpVM.ShowRecipe += ShowRecipe;
            }
            catch (Exception e)
            {
                Logger.LogMessage(logLevel.Fatal, e.Message);
                ErrorOccurred?.Invoke();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch so its indexes match the recipe indexes used by
        /// Btn_DeleteCommand_Click.
        /// </summary>
        private void ShowRecipe(List<String> recipe)
        {
            LBox_Recipe.Items.Clear();
            foreach (string recipeitem in recipe)
            {
                Label item = new Label();
                item.Content = recipeitem;
                LBox_Recipe.Items.Add(item);
            }
        }

        /**
         * @brief This method is used to update the combobox with the corresponding entries
         */
        private void ListPossibleMMDs()
        {

            List<String> mmds = RegisterDumpVM.CollectPossibleMMD();
            // init ComboBox
            bool isFirstItem = true;
            foreach (String mmd in mmds)
            {
                ComboBoxItem cBoxItem =
                    new ComboBoxItem() { Content = mmd };

                // The first entry is selected before the SelectionChanged handler is attached, so
                // the initial selection does not call SelectMMD.
                if (isFirstItem)
                {
                    cBoxItem.IsSelected = true;
                    isFirstItem = false;
                }

                Cb_MMDs.Items.Add(cBoxItem);
            }
            Cb_MMDs.SelectionChanged += MMDs_SelectionChanged;

        }


        /**
         * @brief This method loads the chosen recipe file
         */
        private void Btn_loadRecipe_Click(object sender, RoutedEventArgs e)
        {
            RegisterDumpVM.ExecuteLoadRecipe();
        }

        /**
         * @brief This method executes the recipe
         */
        private void Btn_ExecuteRecipe_Click(object sender, RoutedEventArgs e)
        {
            RegisterDumpVM.ExecuteRecipe();
        }

        /**
         * @brief This method performs a complete register dump
         */
        private void Btn_CompleteRegisterDump_Click(object sender, RoutedEventArgs e)
        {
            RegisterDumpVM.ExecuteCompleteRegisterDump();

            ScrollViewer.UpdateLayout();
        }

        /**
         * @brief This method writes the textfield content into a .txt file
         */
        private void Btn_SaveAsTextfile_Click(object sender, RoutedEventArgs e)
        {
            RegisterDumpVM.SaveDumpAsTextFile();
        }

        /**
         * @brief This method clears the textfield that shows the output
         */
        private void Btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            RegisterDumpVM.Clear();
        }

        /**
         * @brief This method adds a new command (MMD and RegNumber) to the recipe
         */
        private void Btn_AddCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string recipeitem = RegisterDumpVM.AddNewReadCommand();
                Label btnRecipeitem = new Label();
                btnRecipeitem.Content = recipeitem;
                LBox_Recipe.Items.Add(btnRecipeitem);
                Btn_saveRecipe.IsEnabled = true;
            }
            catch (ArgumentException argex)
            {
                // ErrorOccurred is called without a null check and throws if nobody subscribed.
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, string.Format("Error occured during AddCommand execution: {0}",
                                                              argex.ToString()));
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                                  string.Format(
                                      "Unknown error occured during AddCommand execution. Errortype: {0} Errormessage: {1}",
                                      ex.GetType().ToString(), ex.Message));
            }
        }
        /**
         * @brief This method is called when the btn_saveRecipe button in the gui is pressed. 
         */
        private void Btn_saveRecipe_Click(object sender, RoutedEventArgs e)
        {
            RegisterDumpVM.SaveRecipe();
        }

        /**
         * @brief this event is called when a new MMD is chosen to be read
         */
        private void MMDs_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedMMD = (ComboBoxItem)((ComboBox)sender).SelectedItem;

            RegisterDumpVM.SelectMMD((String)selectedMMD.Content);

            // Only a full four-digit entry is passed as a register; anything shorter clears the
            // register and the error label.
            if (TB_RegNumber.Text.Length == 4)
            {
                HexVal_2Byte regNumber = new HexVal_2Byte(TB_RegNumber.Text);
                RegisterDumpVM.SetRegister(TB_RegNumber.Text);
                // Setting Text raises TextChanged again; that second pass sees four characters and
                // sets the register once more.
                TB_RegNumber.Text = regNumber.HexVal;
            }
            else
            {
                RegisterDumpVM.SetRegister("");
                LB_RegisterError.Content = "";
            }
        }

        /**
         * @brief This event is called when the text in the TB_RegNumber textbox has changed
         */
        private void TB_RegNumber_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                if (TB_RegNumber.Text.Length == 4)
                {
                    TextBox TBActive = (TextBox)sender;
                    HexVal_2Byte regNumber = new HexVal_2Byte(TBActive.Text);
                    RegisterDumpVM.SetRegister(TBActive.Text);
                    TBActive.Text = regNumber.HexVal;

                }
                else
                {
                    RegisterDumpVM.SetRegister("");
                    LB_RegisterError.Content = "";
                }

            }
            catch (ArgumentException argex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                                  string.Format(
                                      "Error occurred while trying to change the RegNumb value: {0}",
                                      argex.ToString()));
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                                  string.Format(
                                      "Unknown error occurred while trying to change the RegNumb value. Errortype: {0} Errormessage: {1}",
                                      ex.GetType().ToString(), ex.Message));
            }

        }

        private void Btn_DeleteCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LBox_Recipe.SelectedIndex != -1)
                {
                    // The model entry is removed first, then the list item at the same index,
                    // keeping both in step.
                    RegisterDumpVM.RemoveRecipeCommand(LBox_Recipe.SelectedIndex);
                    LBox_Recipe.Items.RemoveAt(LBox_Recipe.SelectedIndex);
                }
            }
            catch (ArgumentException argex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                                  string.Format(
                                      "Error occured during delete command execution: {0}",
                                      argex.ToString()));
            }
            catch (Exception ex)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                                  string.Format(
                                      "Unknown error occured during delete command execution. Errortype: {0} Errormessage: {1}",
                                      ex.GetType().ToString(), ex.Message));
            }
        }

    }
}
