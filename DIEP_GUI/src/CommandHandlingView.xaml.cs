/*
 * Lets the user pick a PHY register by hex address, acronym and MMD prefix, draws its bitfields
 * into a grid, and reads and writes the register's 16-bit value through the communication server.
 * Finding a register triggers an immediate read, and the MSP answer is written into the hex box.
 * The hex box and the per-bitfield binary boxes update each other, and each complete hex value
 * goes to WriteValueValidityCheck, whose EvaluationCompleted result enables the Write button or
 * marks bitfields red. Every write is followed by a read-back, and device answers update controls
 * through dispatchers while a status LED shows green or red for one second. Drawn bitfield
 * controls are appended after the grid's designer children and removed by index, so childrenCount
 * must be taken before any are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CoreLibrary;
using CoreLibrary.NumberFormats;
using DIEP_GUI.ApplicationMenu;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using PHYRegisterImageLibrary;
using USBTransmissionFormats = InterfaceToMSP430Library.USBTransmissionFormats;

namespace DIEP_GUI
{
    /// <summary>
    /// Interaction logic for CommandHandlingView.xaml
    /// </summary>
    public partial class CommandHandlingView : UserControl, IViewModels
    {
        #region Constructor

        /// <summary>
        /// Runs the write-value check on a complete hex value; its EvaluationCompleted event is the
        /// only place in this class that sets Btn_Write.IsEnabled to true.
        /// </summary>
        private WriteValueValidityCheck _validityRevisor;
        public CommandHandlingView()
        {
            // Logger setup comes first so the messages that follow are logged under this manager
            // name.
            Logger.SetLogManager("CommandHandler");
            Logger.LogMessage(logLevel.Info, "CommandHandler is going to be initialized");
            bitfieldCounter = 0;
            // The fields and handlers below all work on the PHY selected in the application menu,
            // so the view refuses to be built without one.
            if (ApplicationMenuViewModel.SelectedPHY == null)
                throw new ArgumentException("Chosen Phy is empty. Location: CommandHandlingView");

            _validityRevisor = new WriteValueValidityCheck();
            _validityRevisor.EvaluationCompleted += ValidityCheckComplete;
            // InitializeComponent must run before the two fill methods and before childrenCount is
            // read, because they all use controls defined in XAML.
            InitializeComponent();
            Logger.LogMessage(logLevel.Info, "CommandHandler is innitialized.");
            ShowCustomerAccessType();
            // Fills the MMD combo box and sets _currentlySelectedMMD to the first prefix, which
            // every register lookup and USB command needs.
            ListPossibleMMDs();
            // Number of children defined in XAML; ClearRegisterDescriptionGrid removes everything
            // after this index, so it must be read before any bitfield control is added.
            childrenCount = RegisterOverview_BitOverview.Children.Count;
        }
        #endregion

        #region Fields
        #region Properties

        /// <summary>
        /// RenderWidth and RenderHeight only expose the stored values, 700 and 800 by default; no
        /// code in this class reads them.
        /// </summary>
        public int RenderWidth
        {
            get { return renderWidth; }
            set { renderWidth = value; }
        }
        public int RenderHeight
        {
            get { return renderHeight; }
            set { renderHeight = value; }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// These references are read once when the view is built; changing the menu selection
        /// afterwards does not update them.
        /// </summary>
        private PHY _activePHY = ApplicationMenuViewModel.SelectedPHY;
        private DeciVal_2Bit _currentPHYID = ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat;
        /// <summary>
        /// Used by the register lookup, hex change and MMD handlers; the Read and Write buttons and
        /// the write callback read ApplicationMenuViewModel.SelectedMSPDev on each call instead.
        /// </summary>
        private MSPDevice _currentMSP = ApplicationMenuViewModel.SelectedMSPDev;
        private ICommunicationServer _communicationServer = CommunicationServer.GetServerInstance();
        /// <summary>
        /// Bit n is drawn in grid column 15 - n, so bit 15 sits leftmost and bit 0 rightmost.
        /// </summary>
        private int gridColumnOffset = 15;
        private int renderWidth = 700;
        private int renderHeight = 800;
        /// <summary>
        /// Shown in the description area each time TB_RegNumber_TextChanged draws a register, until
        /// a bit label is clicked.
        /// </summary>
        private string _bitdescriptionDefault = "To display details about a bitfield, left-click on its bitfield number";
        /// <summary>
        /// Prefix used for address lookups and USB commands; set to the first prefix by
        /// ListPossibleMMDs and replaced on each MMD selection.
        /// </summary>
        private HexVal_1Byte _currentlySelectedMMD;
        /// <summary>
        /// Null whenever no valid register address is entered; the read, write and validity code
        /// dereference it.
        /// </summary>
        private Register _currentlySelectedRegister;
        /// <summary>
        /// Last value parsed from a successful MSP read; set to null when the register number stops
        /// being a valid entry.
        /// </summary>
        private HexVal_2Byte _currentRegisterValue;

        #endregion
        #endregion

        #region Readout Valildity check

        /// <summary>
        /// Handler for EvaluationCompleted: success null means the check itself failed, false means
        /// some bitfields are invalid, true means the value may be written. Every control access
        /// here goes through a dispatcher, so it can be called from any thread.
        /// </summary>
        private void ValidityCheckComplete(bool? success, List<int> invalidBitfields)
        {
            //marked fields are black again
            MainWindowViewModel._mainthread.BeginInvoke(new Action(() =>
            {
                // Clears the red marks of the previous check; because it is queued before the
                // marking below, it runs first when both go to the same dispatcher at equal
                // priority.
                foreach (UIElement bitfeld in RegisterOverview_BitOverview.Children)
                {
                    if (bitfeld.GetType() == typeof(myTextBox))
                    {
                        myTextBox mbitfeld = (myTextBox)bitfeld;
                        mbitfeld.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }
            }));
            //evalutation failed because of an unexpected error --> write operation not allowed
            if (success == null)
            {
                // ErrorOccurred is called directly on the current thread, and Btn_Write keeps
                // whatever state it had.
                ErrorOccurred();
                return;
            }
            //write operation not allowed because of invalid registerd bitfields
            if (!(bool)success)
            {
                Btn_Write.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // An empty invalid list makes MarkInvalidBitfields return true, so a failed
                    // check that names no bitfield still enables writing.
                    bool IsWriteAllowed = MarkInvalidBitfields(invalidBitfields);
                    Btn_Write.IsEnabled = IsWriteAllowed;
                }));
            }
            //write operation allowed
            else
            {
                Btn_Write.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Btn_Write.IsEnabled = true;
                }));
            }
        }

        #endregion

        #region Delegates

        /* This Callback is executed if the msp has posted a message to the middleware layer */
        private void MSPReadResponseRecieved(bool success, string mspAnswer)
        {
            // A reported success whose answer text is "Timeout" counts as a failure: the answer is
            // logged and the LED turns red.
            bool everythingIsFine = mspAnswer != "Timeout";
            if (success && everythingIsFine)
            {
                //parse the string to a new register value
                _currentRegisterValue = new HexVal_2Byte(mspAnswer);
                // Setting the text raises TB_hexVal's TextChanged event, just as a typed value
                // would.
                TB_hexVal.Dispatcher.BeginInvoke(
                    new Action(() => { TB_hexVal.Text = _currentRegisterValue.HexVal; }));
                ScrollViewer.Dispatcher.BeginInvoke(new Action(() => { ScrollViewer.UpdateLayout(); }));
            }

            else
            {
                Logger.LogMessage(logLevel.Error, mspAnswer);
            }

            // The LED reflects both outcomes, including the timeout case above.
            GiveVisualFeedback(success && everythingIsFine);

        }

        /* Callback is executed if msp has posted a write message to the middleware */
        private void MSPWriteResponseReceived(bool success, string answer)
        {
            // Whatever the write answer, the register is read back so the display is refreshed
            // from the device; the read uses the MMD and register selected when the answer
            // arrives.
            GiveVisualFeedback(success);
            USBTransmissionFormats.USBTransmissionFormat readCommand =
                ApplicationMenuViewModel.SelectedMSPDev.Api.GiveSupportedUSBTransmissionFormat(
                    _currentPHYID,
                    _currentlySelectedMMD, _currentlySelectedRegister.RegisterFormat);
            _communicationServer.InvokeSendMessages(readCommand, MSPReadResponseRecieved);

        }

        /* Error event to be executed*/
        public Action ErrorOccurred;
        #endregion

        #region Mystic and flashing stuff

        /* Give visual feedback to the user regarding action success */
        private void GiveVisualFeedback(bool success)
        {
            // The LED may be set from a callback thread, so the brush change is marshalled to the
            // LED's own dispatcher.
            Status_LED.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    if (success)
                    {
                        Status_LED.Fill = new SolidColorBrush(Colors.Green);
                    }
                    else
                    {
                        Status_LED.Fill = new SolidColorBrush(Colors.Red);
                    }
                    // A separate task waits one second and then greys the LED, keeping the UI
                    // thread free; each feedback call starts its own timer.
                    Task threads = new Task(LED_Timer);
                    threads.Start();
                }));
        }

        private void LED_Timer()
        {
            // Blocks only the task's thread, not the UI thread.
            Thread.Sleep(1000);
            Status_LED.Dispatcher.BeginInvoke(
                new Action(() => { Status_LED.Fill = new SolidColorBrush(Colors.LightGray); }));
        }


        private void ListPossibleMMDs()
        {
            // Marks the first prefix so exactly one item starts selected and _currentlySelectedMMD
            // matches it; with no prefixes the combo stays empty and the MMD stays null.
            bool erster = true;
            foreach (HexVal_1Byte prefix in _activePHY.ActivePRI.Metadata.MMDPrefixes)
            {
                ComboBoxItem currentlySelectedPMD = new ComboBoxItem { Content = prefix.HexVal };
                if (erster)
                {
                    currentlySelectedPMD.IsSelected = true;
                    _currentlySelectedMMD = prefix;
                    erster = false;
                }
                MMDs.Items.Add(currentlySelectedPMD);
            }
            // Subscribed only after filling, so the initial selection does not run the register
            // lookup in MMDs_SelectionChanged.
            MMDs.SelectionChanged += MMDs_SelectionChanged;

        }

        #endregion

        #region Initialization

        private void ShowCustomerAccessType()
        {
            try
            {
                Logger.LogMessage(logLevel.Info,
                    String.Format($"The following Custom Accesstypes were detected: "));
                // Each customer access type appends one line made of its acronym, its description
                // and either "Write Access" or "No Write Access".
                foreach (string customAccestypeAcro in _activePHY.ActivePRI.GetListOfCustomerAccesstypes())
                {
                    AccessDescription customAccesstype = _activePHY.ActivePRI.GetAccessDescriptionByAcronym(customAccestypeAcro);
                    string writeAccesstype = ((customAccesstype.Writeable) ? "Write Access" : "No Write Access");
                    TB_CustomAccessTypes.Text += String.Format($"{customAccestypeAcro} " +
                                       $"{customAccesstype.AccestypeDescription}: " +
                                       $"{writeAccesstype}" + Environment.NewLine);
                }

                Logger.LogMessage(logLevel.Info, String.Format($"{TB_CustomAccessTypes.Text}"));
            }
            catch (Exception e)
            {
                // Any failure replaces the partly built list with a notice and is logged as fatal;
                // the view keeps running.
                TB_CustomAccessTypes.Text = "An error occurred during loding the Custom Accesstypes. \n" +
                                           "The application switches to reduced function view. \n" +
                                           "For more information look into the log file.";
                Logger.LogMessage(logLevel.Fatal, String.Format($"Unknown exception. Exceptiontype: {e.GetType().ToString()}; " +
                                                                $"Exception Message: {e.Message}"));
            }

        }

        #endregion

        #region Between valid views changing

        /* Bidirectional changing between hex and bin values */

        /* write bin values in their corresponding textboxes */
        private void ShowBinValues(HexVal_2Byte hexValue)
        {
            // The binary string has 16 characters with bit 15 at index 0, which the position
            // arithmetic below relies on.
            try
            {
                //calculate the binary value for the updated hex value
                BinVal_2Byte newBinVal = hexValue.ToBin();

                /*fill the bitfields with their corresponding values */
                foreach (UIElement textBox in RegisterOverview_BitOverview.Children)
                {
                    if (textBox.GetType() == typeof(myTextBox))
                    {
                        myTextBox myTextbox = (myTextBox)textBox;
                        // The start index is 15 minus the field's MSB: for bits 7..4, pos is 8 and
                        // anz is 7 - 4 + 1 = 4, so Substring(8, 4) holds bits 7, 6, 5 and 4; a
                        // single bit 3 gives pos 12 and anz 1.
                        int pos = (15 - myTextbox.intBitfield[0]);
                        int anz;
                        if (myTextbox.intBitfield.Length == 1) anz = 1;
                        else
                        {
                            anz = (myTextbox.intBitfield[0] - myTextbox.intBitfield[1]) + 1;
                        }
                        string ausgabeString;

                        ausgabeString = newBinVal.BinVal.Substring(pos, anz);
                        // Only changed boxes are written, so unchanged fields raise no TextChanged
                        // and do not re-enter TB_BinValue_TextChanged.
                        if (myTextbox.Text != ausgabeString)
                        {
                            myTextbox.Text = ausgabeString;
                        }
                    }
                }
            }
            catch (ArgumentException e)
            {
                // Both catch blocks call ErrorOccurred without a null check, so a handler must be
                // assigned before any value is shown.
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during calculation of bin value: {e}"));
            }
            catch (Exception e)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $" Unknown error during calculation of bin value. Errortype: {e.GetType().ToString()} Errormessage: {e.Message}"));
            }

        }

        /* write hex values in corresponding textbox */
        private void ShowHexValue(HexVal_2Byte newVal)
        {
            // The equality check ends the mutual updating of the hex and binary boxes: once the
            // hex text already matches, nothing more happens.
            try
            {
                /* Update and check only if the value has changed.*/
                if (TB_hexVal.Text != newVal.HexVal)
                {
                    TB_hexVal.Text = newVal.HexVal;

                    /* Check for invalid bitfields entered in hexbox */

                    USBTransmissionFormats.USBTransmissionFormat readcommandtosent =
                        _currentMSP.Api.GiveSupportedUSBTransmissionFormat(_currentPHYID, _currentlySelectedMMD,
                            _currentlySelectedRegister.RegisterFormat);
                    // The value built from the bitfield boxes is checked against the register, and
                    // the result arrives later through ValidityCheckComplete.
                    _validityRevisor.CheckWriteValueValidity(_currentlySelectedRegister, readcommandtosent, newVal);
                }
            }
            catch (ArgumentException e)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during calculation of hex value: {e}"));
            }
            catch (Exception e)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $" Unknown error during calculation of hex value. Errortype: {e.GetType().ToString()} Errormessage: {e.Message}"));
            }
        }

        /* Synthesize complete binary number from different sub strings */
        private BinVal_2Byte GetCompleteBinValue()
        {
            // Positions not covered by any bitfield box keep the default char '\0' and are passed
            // to BinVal_2Byte that way.
            char[] complete = new char[16];
            /*collect the bits of all bitfield textboxes*/
            foreach (UIElement textBox in RegisterOverview_BitOverview.Children)
            {
                if (textBox.GetType() == typeof(myTextBox))
                {
                    myTextBox myTextbox = (myTextBox)textBox;
                    if (myTextbox.intBitfield.Length == 1)
                    {
                        // Index 15 - bit puts bit 15 in the first character, matching the layout
                        // read in ShowBinValues.
                        complete[15 - myTextbox.intBitfield[0]] = myTextbox.Text[0];
                    }
                    else
                    {
                        for (int i = myTextbox.intBitfield[1];
                            i <= myTextbox.intBitfield[0];
                            i++)
                        {
                            // Walks from LSB to MSB. For bits 7..4, i = 4 writes complete[11] from
                            // Text[3] and i = 7 writes complete[8] from Text[0], so a box's first
                            // character is its MSB. Every box must be full, which
                            // TB_BinValue_TextChanged checks before calling here.
                            complete[15 - i] = myTextbox.Text[myTextbox.intBitfield[0] - i];
                        }
                    }
                }
            }

            return new BinVal_2Byte(new string(complete));
        }

        private bool MarkInvalidBitfields(List<int> invalidBitfields)
        {
            // An empty list means there is nothing to mark, and writing is reported as allowed.
            if (invalidBitfields.Count==0)
                return true;

            foreach (UIElement textBox in RegisterOverview_BitOverview.Children)
            {
                if (textBox.GetType() == typeof(myTextBox))
                {
                    myTextBox myTextbox = (myTextBox)textBox;
                    // bitFieldNb is 1-based because bitfieldCounter is incremented before each
                    // AddTextBox, so the list is compared as 0-based indices: the box for
                    // Bitfields[0] has number 1 and matches index 0.
                    if (invalidBitfields.Contains(myTextbox.bitFieldNb - 1))
                    {
                        myTextbox.Foreground = new SolidColorBrush(Colors.Red);
                    }
                }
            }
            // Returns false whenever the list is non-empty, even if no box matched.
            return false;
        }

        #endregion

        #region Add controls programmatically

        /* add a label widget at a specified position */
        private void AddLabel(string labelContent, int row, int column, int columnSpan, Grid target )
        {
            Border bitFieldBorder = new Border();
            Label bitFieldLabel = new Label();
            bitFieldLabel.HorizontalAlignment = HorizontalAlignment.Center;
            bitFieldLabel.Content = labelContent;
            bitFieldBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            // Fields labelled RESERVED get a grey background.
            if(labelContent=="RESERVED")
                bitFieldLabel.Background = new SolidColorBrush(Colors.Gray);
            bitFieldBorder.BorderThickness = new Thickness(1);
            // Turns the MSB passed in into a grid column; a field of bits 7..4 with span 4 lands
            // in columns 8 to 11.
            column = gridColumnOffset - column;

            bitFieldLabel.SetValue(Grid.ColumnSpanProperty, columnSpan);
            bitFieldLabel.SetValue(Grid.ColumnProperty, column);
            bitFieldLabel.SetValue(Grid.RowProperty, row);

            bitFieldBorder.SetValue(Grid.ColumnSpanProperty, columnSpan);
            bitFieldBorder.SetValue(Grid.ColumnProperty, column);
            bitFieldBorder.SetValue(Grid.RowProperty, row);

            // The border is added after the label, so the grid draws it on top; with no background
            // it only outlines the cell.
            target.Children.Add(bitFieldLabel);
            target.Children.Add(bitFieldBorder);
        }

        /* add a textbox at a specified position */
        private void AddTextBox(int row, int column, int columnSpan, int maxCharacters, Int32[] intBf, Grid target)
        {
            // MaxLength equals the bit count, so TB_BinValue_TextChanged can treat a box as
            // complete when its text reaches that length.
            myTextBox bitFieldTextbox = new myTextBox()
            {
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(1),
                MaxLength = maxCharacters,
                TextAlignment = TextAlignment.Center,
            };
            // intBitfield holds {MSB} or {MSB, LSB}, and ShowBinValues and GetCompleteBinValue
            // rely on that order.
            bitFieldTextbox.intBitfield = intBf;
            // A new box starts unfilled, which blocks hex recalculation until every box is
            // complete.
            bitFieldTextbox.isFilled = false;
            // Takes the current counter value, so callers increment bitfieldCounter first to get
            // 1-based numbering.
            bitFieldTextbox.bitFieldNb = bitfieldCounter;
            bitFieldTextbox.TextChanged += this.TB_BinValue_TextChanged;

            column = gridColumnOffset- column;
            bitFieldTextbox.SetValue(Grid.ColumnSpanProperty, columnSpan);
            bitFieldTextbox.SetValue(Grid.ColumnProperty, column);
            bitFieldTextbox.SetValue(Grid.RowProperty, row);
            target.Children.Add(bitFieldTextbox);
        }
        #endregion

        #region events

        /* Textbox in which binary value is entered or changed has changed */
        private void TB_BinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                myTextBox textBox = (myTextBox)sender;
                //recalculate only if the textbox is filled fully
                if (textBox.Text.Length == textBox.MaxLength)
                {
                    // A box counts as complete only at full length, and editing it clears any red
                    // mark from an earlier check.
                    textBox.isFilled = true;
                    textBox.Foreground = new SolidColorBrush(Colors.Black);

                    //Are all textboxes filled with valid (binary) values?
                    foreach (UIElement mysTextbox in RegisterOverview_BitOverview.Children)
                    {
                        if (mysTextbox.GetType() == typeof(myTextBox))
                        {
                            if (((myTextBox)mysTextbox).isFilled == false)
                            {
                                // Stops while any bitfield box is incomplete; each later
                                // completion rechecks the whole set.
                                return;
                            }
                        }
                    }
                    //calculate the hex values from the corresponding binary strings
                    BinVal_2Byte newBinVal = GetCompleteBinValue();
                    //update the hex values
                    ShowHexValue(newBinVal.ToHex());
                }
                else
                {
                    // An incomplete box disables Write until a later validity check enables it
                    // again.
                    Btn_Write.IsEnabled = false;
                    textBox.isFilled = false;
                }

            }
            catch (ArgumentException e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during bin value change: {e1}"));
            }
            catch (Exception e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $"Unknown error during bin value change. Errortype: {e1.GetType().ToString()} Errormessage: {e1.Message}"));
            }
        }

        /* Textbox in which hex value is entered or changed has changed */
        private void TB_HexValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textBox = (TextBox)sender;
                //recalculate only if the textbox is filled with valid hex characters
                if (textBox.Text.Length == textBox.MaxLength)
                {
                    // Parsing happens only at full length, and any exception from it lands in the
                    // catch blocks below.
                    HexVal_2Byte newHexVal = new HexVal_2Byte(textBox.Text);
                    //update the binary values, recalculate the corresponding hex value
                    ShowBinValues(newHexVal);

                    /* check for invalid entered write values*/
                    USBTransmissionFormats.USBTransmissionFormat readcommandtosent =
                        _currentMSP.Api.GiveSupportedUSBTransmissionFormat(_currentPHYID, _currentlySelectedMMD,
                            _currentlySelectedRegister.RegisterFormat);
                    // The Write button's state is decided by ValidityCheckComplete once this check
                    // answers.
                    _validityRevisor.CheckWriteValueValidity(_currentlySelectedRegister, readcommandtosent, newHexVal);
                }
                else
                {
                    // A partial hex value disables Write.
                    Btn_Write.IsEnabled = false;
                }
            }
            catch (ArgumentException e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during hex value change: {e1}"));
            }
            catch (Exception e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $"Unknown error during hex value change. Errortype: {e1.GetType().ToString()} Errormessage: {e1.Message}"));
            }
        }

        /* Textbox in which the register number is typed has changed*/
        private void TB_RegNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lookups run only for exactly four characters with the hex radio button checked;
            // anything else takes the reset branch below.
            try
            {
                //only check if register adress is valid if its 4 digits long and entered in hex.
                if (TB_RegNumber.Text.Length == 4 && RB_RegNb_in_hex.IsChecked == true)
                {
                    /*clear the old grid representation */
                    ClearRegisterDescriptionGrid();
                    //get the register by address
                    HexVal_2Byte regNb = new HexVal_2Byte(TB_RegNumber.Text);
                    // Null means the address is not in the register image for the current MMD.
                    _currentlySelectedRegister =
                        _activePHY.ActivePRI.GetRegByAddress(regNb, _currentlySelectedMMD);
                    if (_currentlySelectedRegister != null)
                    {
                        Btn_Read.IsEnabled = true;
                        LB_ErrorMEssage.Content = "";
                        // Guarded so that unchanged acronym text raises no TextChanged and
                        // TB_RegAcro_TextChanged does not refill the register combo.
                        if (_currentlySelectedRegister.Acronym != TB_RegAcro.Text)
                        {
                            TB_RegAcro.Text = _currentlySelectedRegister.Acronym;
                        }
                        /*draw the corresponding bitfield widgets */
                        for (int i = 0; i < _currentlySelectedRegister.Bitfields.Count; i++)
                        {
                            // Incremented before AddTextBox so boxes are numbered from 1;
                            // ClearRegisterDescriptionGrid resets it to 0.
                            bitfieldCounter++;
                            Int32[] bitRange;
                            // Multi-bit fields get {MSB, LSB} and single bits get {MSB}; the MSB
                            // also chooses the grid column.
                            if (_currentlySelectedRegister.Bitfields[i].BitAmount > 1)
                            {
                                bitRange = new int[2];
                                bitRange[1] = _currentlySelectedRegister.Bitfields[i].Lsb;
                            }
                            else
                            {
                                bitRange = new int[1];
                            }
                            bitRange[0] = _currentlySelectedRegister.Bitfields[i].Msb;
                            int bitAmount = _currentlySelectedRegister.Bitfields[i].BitAmount;
                            // Each bitfield fills rows 1 to 3 with labels for its name, access
                            // type and reset value, and row 4 with its input box, all spanning
                            // BitAmount columns.
                            this.AddLabel(_currentlySelectedRegister.Bitfields[i].BitfieldName,
                                1, bitRange[0], bitAmount, RegisterOverview_BitOverview);
                            this.AddLabel(_currentlySelectedRegister.Bitfields[i].CustomerAccesstype, 2,
                                bitRange[0], bitAmount, RegisterOverview_BitOverview);
                            this.AddLabel(_currentlySelectedRegister.Bitfields[i].ResetValue, 3, bitRange[0],
                                bitAmount, RegisterOverview_BitOverview);
                            this.AddTextBox(4, bitRange[0], bitAmount, bitAmount, bitRange, RegisterOverview_BitOverview);
                        }
                        TBL_BitDescribtion.Text = _bitdescriptionDefault;
                        // Records that dynamic controls exist, so the next
                        // ClearRegisterDescriptionGrid removes them.
                        this.gridFilled = true;

                        /*read out the selected register*/
                        USBTransmissionFormats.USBTransmissionFormat readcommandtosent =
                            _currentMSP.Api.GiveSupportedUSBTransmissionFormat(_currentPHYID,
                                _currentlySelectedMMD,
                                _currentlySelectedRegister.RegisterFormat);
                        // The register is read at once, and MSPReadResponseRecieved puts the
                        // answer into the hex box.
                        _communicationServer.InvokeSendMessages(readcommandtosent, MSPReadResponseRecieved);
                    }
                    //register address does not belong to PHY register image
                    else
                    {
                        Btn_Read.IsEnabled = false;
                        LB_ErrorMEssage.Content = "Register not found in PHY register image";
                    }
                }
                //invalid adress entered
                else
                {
                    // Any other input clears the register, its value, the drawn bitfields and the
                    // acronym selection.
                    Btn_Read.IsEnabled = false;
                    LB_ErrorMEssage.Content = "";
                    TurnRegisterComboBoxOff();
                    ClearRegisterDescriptionGrid();
                    _currentRegisterValue = null;
                    _currentlySelectedRegister = null;
                }
            }
            catch (ArgumentException e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during RegNumb value change: {e1}"));
            }
            catch (Exception e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $"Unknown error during RegNumb value change. Errortype: {e1.GetType().ToString()} Errormessage: {e1.Message}"));
            }
        }

        /// <summary>
        /// Count of the grid's designer children, taken in the constructor.
        /// </summary>
        private int childrenCount;
        /// <summary>
        /// True while bitfield controls are drawn; otherwise ClearRegisterDescriptionGrid does
        /// nothing.
        /// </summary>
        private bool gridFilled = false;
        /// <summary>
        /// Last number given to a bitfield box.
        /// </summary>
        private int bitfieldCounter = 0;

        /* Wipe out all frames of the old register representation */
        private void ClearRegisterDescriptionGrid()
        {
            if (gridFilled)
            {
                bitfieldCounter = 0;
                // Removes every child from index childrenCount to the end, which is every control
                // added by AddLabel and AddTextBox.
                RegisterOverview_BitOverview.Children.RemoveRange(childrenCount,
                    RegisterOverview_BitOverview.Children.Count - childrenCount);
                TBL_BitDescribtion.Text = "";
                // Empties the hex box as well, so the previous register's value is not shown.
                TB_hexVal.Text = "";
                gridFilled = false;
            }
        }

        /* bitfield label handling */

        /* label of bitfield number at top of GUI has been clicked*/
        private void LB_Bit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicks with no register selected are ignored.
                if (_currentlySelectedRegister != null)
                {
                    // The bit number is the third '_'-separated part of the clicked label's name,
                    // so a name of the form X_Y_7 selects bit 7; other names fail the split or the
                    // conversion and end in the catch blocks.
                    string bitNumber = ((Label)sender).Name.Split('_')[2];
                    Bitfield reg = _currentlySelectedRegister.GetBitfieldByNumber(Convert.ToInt32(bitNumber));
                    TBL_BitDescribtion.Text = reg.BitDescription +
                                        Environment.NewLine +
                                        "Bitfield enumeration:\n" +
                                        reg.BitEnumeration + Environment.NewLine;
                }
            }
            catch (ArgumentException e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during selecting bit details: {e1}"));
            }
            catch (Exception e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $"Unknown error during selecting bit details. Errortype: {e1.GetType().ToString()} Errormessage: {e1.Message}"));
            }
        }

        /*Read button siging click */
        private void Btn_Read_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Re-reads the current register; Btn_Read is enabled only after a successful
                // lookup.
                USBTransmissionFormats.USBTransmissionFormat readcommandtosent =
                    ApplicationMenuViewModel.SelectedMSPDev.Api.GiveSupportedUSBTransmissionFormat(_currentPHYID,
                        _currentlySelectedMMD,
                        _currentlySelectedRegister.RegisterFormat);
                _communicationServer.InvokeSendMessages(readcommandtosent, MSPReadResponseRecieved);
            }
            catch (ArgumentException e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during read execution: {e1}"));
            }
            catch (Exception e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $"Unknown error during read execution. Errortype: {e1.GetType().ToString()} Errormessage: {e1.Message}"));
            }
        }

        /*Write button siging click */
        private void Btn_Write_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The value written is whatever the hex box holds, parsed again here.
                HexVal_2Byte hexval2Write = new HexVal_2Byte(TB_hexVal.Text);
                USBTransmissionFormats.USBTransmissionFormat writecommandtosent =
                    ApplicationMenuViewModel.SelectedMSPDev.Api.GiveSupportedUSBTransmissionFormat(_currentPHYID,
                        _currentlySelectedMMD, _currentlySelectedRegister.RegisterFormat, hexval2Write);
                // Answered by MSPWriteResponseReceived, which then reads the register back.
                _communicationServer.InvokeSendMessages(writecommandtosent, MSPWriteResponseReceived);
            }
            catch (ArgumentException e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, String.Format($"Error during write execution: {e1}"));
            }
            catch (Exception e1)
            {
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error,
                    String.Format(
                        $"Unknown error during write execution. Errortype: {e1.GetType().ToString()} Errormessage: {e1.Message}"));
            }
        }

        /* The MMD where the selected register should be read out from has changed*/
        private void MMDs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = (ComboBoxItem)((ComboBox)sender).SelectedItem;
            // Unlike TB_RegNumber_TextChanged, this path skips the hex radio button check, leaves
            // the bit description text alone, and reports errors in LB_ErrorMEssage instead of
            // calling ErrorOccurred.
            try
            {
                // The lookup takes the MMD as a key, so changing it redoes the lookup, the drawing
                // and the read for the address already entered.
                _currentlySelectedMMD = new HexVal_1Byte((string)selectedItem.Content);
                //only check if register adress is valid if its 4 digits long.
                if (TB_RegNumber.Text.Length == 4)
                {
                    /*clear the old grid representation */
                    ClearRegisterDescriptionGrid();
                    //get the register by address
                    _currentlySelectedRegister =
                        _activePHY.ActivePRI.GetRegByAddress(new HexVal_2Byte(TB_RegNumber.Text), _currentlySelectedMMD);

                    if (_currentlySelectedRegister != null)
                    {
                        //display the name of the register
                        Btn_Read.IsEnabled = true;
                        LB_ErrorMEssage.Content = "";
                        if (_currentlySelectedRegister.Acronym != TB_RegAcro.Text)
                        {
                            TB_RegAcro.Text = _currentlySelectedRegister.Acronym;
                        }
                        /*draw the corresponding bitfield widgets */
                        for (int i = 0; i < _currentlySelectedRegister.Bitfields.Count; i++)
                        {
                            bitfieldCounter++;
                            Int32[] bitRange;
                            if (_currentlySelectedRegister.Bitfields[i].BitAmount > 1)
                            {
                                bitRange = new int[2];
                                bitRange[1] = _currentlySelectedRegister.Bitfields[i].Lsb;
                            }
                            else
                            {
                                bitRange = new int[1];
                            }
                            bitRange[0] = _currentlySelectedRegister.Bitfields[i].Msb;
                            int bitAmount = _currentlySelectedRegister.Bitfields[i].BitAmount;
                            this.AddLabel(_currentlySelectedRegister.Bitfields[i].BitfieldName,
                                1, bitRange[0], bitAmount, RegisterOverview_BitOverview);
                            this.AddLabel(_currentlySelectedRegister.Bitfields[i].CustomerAccesstype,
                                2, bitRange[0], bitAmount, RegisterOverview_BitOverview);
                            this.AddLabel(_currentlySelectedRegister.Bitfields[i].ResetValue,
                                3, bitRange[0], bitAmount, RegisterOverview_BitOverview);
                            this.AddTextBox(4, bitRange[0], bitAmount, bitAmount, bitRange, RegisterOverview_BitOverview);
                        }
                        this.gridFilled = true;
                        USBTransmissionFormats.USBTransmissionFormat readcommandtosent =
                            _currentMSP.Api.GiveSupportedUSBTransmissionFormat(_currentPHYID, _currentlySelectedMMD,
                                _currentlySelectedRegister.RegisterFormat);
                        _communicationServer.InvokeSendMessages(readcommandtosent, MSPReadResponseRecieved);
                    }
                    //register address does not belong to PHY register image
                    else
                    {
                        Btn_Read.IsEnabled = false;
                        LB_ErrorMEssage.Content = "Register not found in PHY register image";
                    }

                }
            }
            catch (Exception e1)
            {
                Logger.LogMessage(logLevel.Error, e1.Message);
                LB_ErrorMEssage.Content = "Error occured. Details in logfile";
            }

        }
        /// <summary>
        /// Registers whose name matches the acronym box; replaced on every acronym change.
        /// </summary>
        private List<Register> _possibleRegisterByAcronym;

        /*The register acronym textbox text has changed*/
        private void TB_RegAcro_TextChanged(object sender, TextChangedEventArgs e)
        {
            string regName = ((TextBox)sender).Text;
            //Search PRI for possible register names
            _possibleRegisterByAcronym = _activePHY.ActivePRI.GetRegByName(regName);

            //has the PRI file registers by the name the user assumes
            if (_possibleRegisterByAcronym.Count != 0)
            {
                //check if currently selected register is already found (of the other MMDs)
                bool alreadyContained = false;
                // If the current register's acronym is among the matches, the combo is left as it
                // is, so the acronym sync done by the address handlers does not refill it.
                foreach (Register reg in _possibleRegisterByAcronym)
                {
                    if (_currentlySelectedRegister != null)
                    {
                        if (reg.Acronym == _currentlySelectedRegister.Acronym)
                        {
                            alreadyContained = true;
                        }
                    }
                }
                //add possible registers by acronym to list if they are not currently selected
                if (!alreadyContained)
                {
                    // The first match becomes selected and its address goes into TB_RegNumber,
                    // whose TextChanged event starts the address lookup; other matches only appear
                    // in the combo.
                    bool erster = true;
                    foreach (Register reg in _possibleRegisterByAcronym)
                    {
                        ComboBoxItem currentlySelectedRegister =
                            new ComboBoxItem { Content = reg.RegisterFormat.HexVal };
                        if (erster)
                        {
                            currentlySelectedRegister.IsSelected = true;
                            TB_RegNumber.Text = reg.RegisterFormat.HexVal;
                            erster = false;
                        }

                        CB_PossibleRegisterNb.Items.Add(currentlySelectedRegister);
                    }
                    CB_PossibleRegisterNb.IsEnabled = true;
                }
            }
            else
            {
                // With no match and both boxes non-empty, the register number is cleared, which
                // sends the address handling into its reset branch.
                if (TB_RegAcro.Text != "" && TB_RegNumber.Text != "")
                {
                    TB_RegNumber.Text = "";
                }
            }
        }

        /* turn register selection dropdown off */
        private void TurnRegisterComboBoxOff()
        {
            TB_RegAcro.Text = "";
            if (CB_PossibleRegisterNb.Items != null)
            {
                // Deselects before clearing; with no selected item,
                // CB_PossibleRegisterNb_SelectionChanged empties TB_RegNumber.
                CB_PossibleRegisterNb.SelectedIndex = -1;
                CB_PossibleRegisterNb.Items.Clear();
            }
            CB_PossibleRegisterNb.IsEnabled = false;
        }

        /* If user selects a register of the register acronym drop down */
        private void CB_PossibleRegisterNb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem currentlySelected = (ComboBoxItem)((ComboBox)sender).SelectedItem;
            // A cleared combo or no current register empties the address box.
            if (_currentlySelectedRegister == null || currentlySelected == null)
            {
                TB_RegNumber.Text = "";
                return;
            }
            if (currentlySelected != null)
            {
                // Writes the address only when it differs, so picking the register already shown
                // starts no new lookup.
                if (_currentlySelectedRegister.RegisterFormat.HexVal != (string)currentlySelected.Content)
                {
                    TB_RegNumber.Text = (string)currentlySelected.Content;
                }
            }
        }
        #endregion

    }
}
