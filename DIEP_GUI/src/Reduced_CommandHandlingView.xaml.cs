/*
 * Provides a small register editor for the selected PHY of an MSP430 device. The user enters a
 * one-byte MMD, a two-byte register address and a two-byte value, then reads or writes that
 * register through the shared communication server. The text boxes unlock each other in turn: a
 * valid MMD enables the register box, a complete address enables Read, and a complete hex or
 * binary value enables Write. The hex box and the four 4-bit binary boxes mirror each other.
 * Replies arrive through callbacks that post UI updates to the dispatcher, a write is followed by
 * a read-back of the same register, and a status LED flashes green or red for one second.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.USBTransmissionFormats;
using CoreLibrary;
using CoreLibrary.NumberFormats;
using System.Threading;

namespace DIEP_GUI
{
    /// <summary>
    /// Interaktionslogik für Reduced_CommandHandlingView.xaml
    /// </summary>
    public partial class Reduced_CommandHandlingView : UserControl
    {
        /// <summary>
        /// Captured once from the menu's static selection when the view is created, so later
        /// changes to that selection are not seen by this instance.
        /// </summary>
        PHY _activePHY = ApplicationMenu.ApplicationMenuViewModel.SelectedPHY;
        /// <summary>
        /// The PHY ID, MMD and register address together address every read and write request built
        /// in the click handlers and callbacks.
        /// </summary>
        DeciVal_2Bit _currentPHYID = new DeciVal_2Bit(ApplicationMenu.ApplicationMenuViewModel.SelectedPHY.PhyID);
        MSPDevice _currentMSP = ApplicationMenu.ApplicationMenuViewModel.SelectedMSPDev;
        HexVal_2Byte _currentRegAddress;
        /// <summary>
        /// Set from the hex box and also by a successful read; the read-back after a write is
        /// compared against it.
        /// </summary>
        HexVal_2Byte _currentWriteValue;
        HexVal_1Byte _currentMMD;

        /// <summary>
        /// Obtained through GetServerInstance, so requests go through the instance the server type
        /// hands out rather than one created by this view.
        /// </summary>
        ICommunicationServer _communicationServer = CommunicationServer.GetServerInstance();

        /// <summary>
        /// Raised by the register-address handler and by the hex/binary conversion helpers when
        /// they catch an exception.
        /// </summary>
        public Action ErrorOccurred;
        public Reduced_CommandHandlingView()
        {
            
 
            // Sets the log manager before any message is written, so both debug messages go to the
            // Reduced_CommandHandler log.
            Logger.SetLogManager("Reduced_CommandHandler");
            Logger.LogMessage(logLevel.Debug,"Reduced_CommandHandler is going to be initialized");

            // Field initializers have already run at this point, so this tests the PHY captured at
            // construction. Throwing before InitializeComponent leaves no controls built.
            if (_activePHY == null)
            {
                throw new ArgumentException("Chosen Phy is empty. Location: CommandHandlingView");
            }
            InitializeComponent();

            Logger.LogMessage(logLevel.Debug,"CommandHandler is innitialized.");
                          
        }




        /// <summary>
        /// Parses only when exactly two characters are present. Any other length clears the error
        /// label and disables the register box, but leaves _currentMMD at its last parsed value.
        /// </summary>
        private void TB_MMDs_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox MMDTB = (TextBox)sender;
            if (MMDTB.Text.Length == 2)
            {
                try
                {
                    _currentMMD = new HexVal_1Byte(MMDTB.Text);
                    
                    TB_RegNumber.IsEnabled = true;
                    

                }
                catch (Exception)
                {
                    // On a parse failure the register box keeps whatever enabled state it already
                    // had.
                    LB_ErrorMessage.Content = "MMD is not a one Byte Hex Value";
                }
                

            }
            else
            {
                LB_ErrorMessage.Content = "";
                TB_RegNumber.IsEnabled = false;
            }
                
        }

        private void TB_RegNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only a four-character address with the hex radio button checked is accepted. For
                // example, 001F enables Read, while 01F, or any text with the radio unchecked,
                // clears the address and disables Read.
                if (TB_RegNumber.Text.Length == 4 && RB_RegNb_in_hex.IsChecked.Value)
                {
                    _currentRegAddress = new HexVal_2Byte(TB_RegNumber.Text);
                    LB_ErrorMessage.Content = "";

                    Btn_Read.IsEnabled = true;
                }
                else
                {
                    
                    _currentRegAddress = null;
                    Btn_Read.IsEnabled = false;
                    
                }
            }
            catch (ArgumentException ex)
            {
                
                // The parse error message is shown as it is, and the listeners of ErrorOccurred
                // are notified.
                LB_ErrorMessage.Content = ex.Message;
                ErrorOccurred();
            }
        }

        private void TB_HexValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try {
                TextBox HexTextfield = (TextBox)sender;
                // Only a full box, as long as its MaxLength, is parsed; shorter text clears the
                // write value and disables Write.
                if (HexTextfield.Text.Length == HexTextfield.MaxLength)
                {
                    _currentWriteValue = new HexVal_2Byte(HexTextfield.Text);
                    HexTextfield.Text = _currentWriteValue.HexVal;  //In case the Format of the HexVal was false it is fixed here

                    // Writing the nibble boxes raises TB_BinValue_TextChanged for each box whose
                    // text changes.
                    ShowBinValues(_currentWriteValue);
                    Btn_Write.IsEnabled = true;

                }
                else
                {
                    
                    _currentWriteValue = null;
                    Btn_Write.IsEnabled = false;
                }
            }
            catch (ArgumentException ex)
            {
                
                LB_ErrorMessage.Content = "Error during bin value change.\nMore information in logfile";
                Logger.LogMessage(logLevel.Error, $"Error during hex value change: {ex.ToString()}");
            }
            catch (Exception ex)
            {
                
                LB_ErrorMessage.Content = "Error during bin value change.\nMore information in logfile";
                Logger.LogMessage(logLevel.Error, $"Unknown error during hex value change. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }
        }

        /// <summary>
        /// Splits the 16-character binary text into four groups, leftmost first. If BinVal were
        /// 1010010111110000, the boxes would get 1010, 0101, 1111 and 0000. Each box is written
        /// only when its text differs, so an unchanged nibble raises no further TextChanged.
        /// </summary>
        private void ShowBinValues(HexVal_2Byte hexValue)
        {
            try
            {
                BinVal_2Byte currentBinVal = hexValue.ToBin();
                if (TB_BinVal_Nibbel1.Text != currentBinVal.BinVal.Substring(0, 4))
                    TB_BinVal_Nibbel1.Text = currentBinVal.BinVal.Substring(0, 4);

                if (TB_BinVal_Nibbel2.Text != currentBinVal.BinVal.Substring(4, 4))
                    TB_BinVal_Nibbel2.Text = currentBinVal.BinVal.Substring(4, 4);

                if (TB_BinVal_Nibbel3.Text != currentBinVal.BinVal.Substring(8, 4))
                    TB_BinVal_Nibbel3.Text = currentBinVal.BinVal.Substring(8, 4);

                if (TB_BinVal_Nibbel4.Text != currentBinVal.BinVal.Substring(12, 4))
                    TB_BinVal_Nibbel4.Text = currentBinVal.BinVal.Substring(12, 4);

            }
            catch (ArgumentException ex)
            {
                // Conversion errors are reported to ErrorOccurred and logged, but not shown in the
                // error label.
                ErrorOccurred();
                Logger.LogMessage(logLevel.Error, $"Error during calculation of bin value: {ex.ToString()}");
            }
            catch (Exception ex)
            {
                ErrorOccurred();

                Logger.LogMessage(logLevel.Error, $" Unknown error during calculation of bin value. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }

        }

        private void ShowHexValue()
        {
            try
            {
                var currentHexVal = GetCompleteBinValue().ToHex();
                // The hex box is written only if its text differs, which keeps the hex and binary
                // handlers from retriggering each other without end; an empty or incomplete box
                // differs too.
                if (TB_hexVal.Text != currentHexVal.HexVal)
                    TB_hexVal.Text = currentHexVal.HexVal;
            }
            catch (ArgumentException ex)
            {
                ErrorOccurred();

                Logger.LogMessage(logLevel.Error, $"Error during calculation of hex value: {ex.ToString()}");
            }
            catch (Exception ex)
            {
                ErrorOccurred();

                Logger.LogMessage(logLevel.Error, $" Unknown error during calculation of hex value. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }

        }

        /// <summary>
        /// Joins the four boxes in order: 0001, 0010, 0011 and 0100 give 0001001000110100.
        /// BinVal_2Byte then does the validation.
        /// </summary>
        private BinVal_2Byte GetCompleteBinValue()
        {
            return new BinVal_2Byte(TB_BinVal_Nibbel1.Text + TB_BinVal_Nibbel2.Text + TB_BinVal_Nibbel3.Text + TB_BinVal_Nibbel4.Text);
        }


        private void TB_BinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Binwerte müssen genau 16 Bit lang sein. Somit kann einfach die ShowHexVal funktion aufgerufen werden
            try
            {
                // The hex value is recomputed only when every box holds exactly four characters;
                // otherwise Write stays disabled.
                if (TB_BinVal_Nibbel1.Text.Length == 4 && TB_BinVal_Nibbel2.Text.Length == 4 && TB_BinVal_Nibbel3.Text.Length == 4 && TB_BinVal_Nibbel4.Text.Length == 4)
                {
                    ShowHexValue();

                    Btn_Write.IsEnabled = true;
                }
                else
                {
                    Btn_Write.IsEnabled = false;
                }
            }
            catch (ArgumentException ex)
            {
                LB_ErrorMessage.Content = "Error during bin value change.\nMore information in logfile";
                Logger.LogMessage(logLevel.Error, $"Error during bin value change: {ex.ToString()}");
            }
            catch (Exception ex)
            {
                LB_ErrorMessage.Content = "Error during bin value change.\nMore information in logfile";
                Logger.LogMessage(logLevel.Error, $"Unknown error during bin value change. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }
        }


        private void Btn_Read_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Builds a request from the PHY ID, MMD and register address with no value. The
                // reply comes back in ReadMessageRecievedHandler.
                var format = USBTransmissionFormat.GetGeneralDefaultTransmissionFormat(_currentPHYID, _currentMMD, _currentRegAddress);
                _communicationServer.InvokeSendMessages(format, ReadMessageRecievedHandler);
            }
            catch (ArgumentException ex)
            {
                LB_ErrorMessage.Content = "Error during read execution.\nMore information in logfile";
                Logger.LogMessage(logLevel.Error, $"Error during read execution: {ex.ToString()}");
            }
            catch (Exception ex)
            {
                LB_ErrorMessage.Content = "Error during read execution.\nMore information in logfile";
                Logger.LogMessage(logLevel.Error, $"Unknown error during read execution. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }
        }
        private void Btn_Write_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same request with the write value added; its reply starts the read-back in
                // WriteMessageRecievedHandler.
                var format = USBTransmissionFormat.GetGeneralDefaultTransmissionFormat(_currentPHYID, _currentMMD, _currentRegAddress, _currentWriteValue);
                _communicationServer.InvokeSendMessages(format, WriteMessageRecievedHandler);
            }
            catch (ArgumentException ex)
            {
                // Uses ShowError rather than setting the label directly, so the message goes
                // through the dispatcher like the callback errors do.
                ShowError("Error during write execution.\nMore information in logfile");
                Logger.LogMessage(logLevel.Error, $"Error during write execution: {ex.ToString()}");
            }
            catch (Exception ex)
            {
                ShowError("Error during write execution.\nMore information in logfile");
                Logger.LogMessage(logLevel.Error, $"Unknown error during write execution. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }
        }

        /// <summary>
        /// Callback for a read. On success the answer is parsed into _currentWriteValue and shown
        /// in the hex box, which in turn runs the hex handler and refreshes the binary boxes. A
        /// false success is shown as a timeout.
        /// </summary>
        private void ReadMessageRecievedHandler(bool success, string answer)
        {
            try
            {
                if (success)
                {
                    _currentWriteValue = new HexVal_2Byte(answer);

                    // Controls are touched only through their dispatcher, since this callback may
                    // run on a thread other than the UI thread.
                    TB_hexVal.Dispatcher.BeginInvoke(new Action(() => { TB_hexVal.Text = _currentWriteValue.HexVal; }));
                }
                else
                {
                    ShowError("Timeout");
                }
                // If parsing the answer throws, this feedback is skipped and only the error
                // message appears.
                GiveVisualFeedback(success);
                
            }
            catch (Exception ex)
            {
                ShowError("Error during handling received message.\nMore information in logfile");
                Logger.LogMessage(logLevel.Error, $"Unknown error during write execution. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }
        }

        /// <summary>
        /// The outcome of the write itself is ignored. A read of the same register is sent at once,
        /// and its result decides the feedback.
        /// </summary>
        private void WriteMessageRecievedHandler(bool success, string mspAnswer)
        {
            var format = USBTransmissionFormat.GetGeneralDefaultTransmissionFormat(_currentPHYID, _currentMMD, _currentRegAddress);
            _communicationServer.InvokeSendMessages(format, WriteMessageSuccessCheck);
        }

        private void WriteMessageSuccessCheck(bool success, string mspAnswer)
        {
            try
            {
                // The LED reflects only whether the read-back arrived, not whether the values
                // matched.
                GiveVisualFeedback(success);

                if (!success)
                {
                    ShowError("Timeout");
                    return;
                }

                // The register value read back is compared with _currentWriteValue. If != reports
                // them different, the error is shown and the hex box is set to the value actually
                // found in the register.
                var currentRegisterValue = new HexVal_2Byte(mspAnswer);
                if (currentRegisterValue != _currentWriteValue)
                {
                    ShowError("Value could not be written in the register. Check if the accessrights were sufficient.");
                    TB_hexVal.Dispatcher.BeginInvoke(new Action(() => { TB_hexVal.Text = currentRegisterValue.HexVal; }));
                }
                
            }
            catch (Exception ex)
            {
                ShowError("Error during handling received message.\nMore information in logfile");
                Logger.LogMessage(logLevel.Error, $"Unknown error during write execution. Errortype: {ex.GetType().ToString()} Errormessage: {ex.Message}");
            }
        }

        private void ShowError(string errorMessage)
        {
            // BeginInvoke queues the label update and returns at once, so callers on any thread do
            // not wait for the UI.
            LB_ErrorMessage.Dispatcher.BeginInvoke(new Action(() => { LB_ErrorMessage.Content = errorMessage; }));
        }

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

                // The reset to grey runs in a separate task, so the UI thread is not blocked
                // during the one-second wait; each call starts its own timer.
                var t = new Task(LED_Timer);
                t.Start();
            }));
        }

        private void LED_Timer()
        {
            // Sleeps on the task's thread, then posts the reset back to the dispatcher, giving a
            // flash of about one second.
            Thread.Sleep(1000);
            Status_LED.Dispatcher.BeginInvoke(new Action(() => { Status_LED.Fill  = new SolidColorBrush(Colors.LightGray); }));
        }
    }
}
