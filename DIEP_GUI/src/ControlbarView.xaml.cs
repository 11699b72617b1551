/*
 * Code-behind for a control bar where the user picks serial port and polling settings from menus,
 * chooses a MAC interface, switches between master and slave mode and triggers resets; each choice
 * is passed on to the view model held in _controlbarVM. At construction it subscribes to the view
 * model's events and fills the settings submenus with one checkable item per allowed value. Every
 * generated item uses one click handler, which works out the setting and its new value from the
 * headers of the item and its parent menu. Changed settings are saved and then handed to the
 * communication server, whose callback reports success or failure. One indicator, Error_LED, turns
 * green or red for two seconds to show the outcome, then returns to light gray.
 */
using CoreLibrary;
using InterfaceToMSP430Library.SerialportInteraction;
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DIEP_GUI
{
    /// <summary>
    /// Interaction logic for ControlbarView.xaml
    /// </summary>
    public partial class ControlbarView : UserControl
    {
        public ControlbarView()
        {
            // InitializeComponent must run first because it creates the MI_* menus,
            // Men_macInterfMenue and Error_LED. Until it has run, the handlers and
            // ShowUSBSettingsOptions below would find those fields null.
            InitializeComponent();

            // These subscriptions let the view model drive the LED and the MAC interface menu.
            // They are made before the menus are filled, so any event raised from this point on
            // reaches the view.
            _controlbarVM.ErrorOccurred += ErrorLEDControle;
            _controlbarVM.ChangeSucceeded += SuccessLEDControle;
            _controlbarVM.CreateMACInterfaceSelection += SetMACInterfaceChoices;
            _controlbarVM.ClearMACInterfaceMenu += ClearMACMenu;

            ShowUSBSettingsOptions();

        }
        /// <summary>
        /// Fills each settings submenu with one checkable item per allowed value, using the value's
        /// ToString() as the header, and checks the item equal to the current value. Because the
        /// headers come from ToString(), the click and restore handlers can parse them back or
        /// compare them as strings. Items are appended, so a second call would list every value
        /// twice.
        /// </summary>
        private void ShowUSBSettingsOptions()
        {
        // The settings object is stored in the view model first, because every comparison below
        // and every later click reads and writes through this field.
        _controlbarVM._currentUSBSettings = USBSettings.GetInstance();

            //Boudrate
            foreach (var item in USBSettings.GetPossibleBoudRates())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);

                // If no listed value equals the current setting, no item in that submenu ends up
                // checked.
                if (item == _controlbarVM._currentUSBSettings.BoudRate)
                {
                    menuItem.IsChecked = true;
                }
                MI_BoudRate.Items.Add(menuItem);
            }

            //Databits
            foreach (var item in USBSettings.GetPossibleDataBitLength())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);

                if (item == _controlbarVM._currentUSBSettings.DataBits)
                {
                    menuItem.IsChecked = true;
                }
                MI_Databits.Items.Add(menuItem);
            }

            foreach (var item in USBSettings.GetPossibleHandshakes())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);

                if (item == _controlbarVM._currentUSBSettings.Handshake)
                {
                    menuItem.IsChecked = true;
                }
                MI_Handshake.Items.Add(menuItem);
            }

            //Parity
            foreach (var item in USBSettings.GetPossibleParity())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);
                if (item == _controlbarVM._currentUSBSettings.Parity)
                {
                    menuItem.IsChecked = true;
                }
                MI_Parity.Items.Add(menuItem);
            }

            //StopBits
            foreach (var item in USBSettings.GetPossibleStopBits())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);
                if (item == _controlbarVM._currentUSBSettings.StopBits)
                {
                    menuItem.IsChecked = true;
                }
                MI_StopBits.Items.Add(menuItem);
            }

            //DiscardNull
            if (_controlbarVM._currentUSBSettings.DiscardNull == true)
                {
                // The DiscardNull items come from the markup rather than being generated here.
                // Only the true item is checked, and the false item keeps whatever state the
                // markup gives it.
                MI_DiscardNull_true.IsChecked = true;
            }

            //Timeout
            foreach (var item in GUIConfig.GetPossibleTimeouts())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);
                // Timeout and polling rate come from _currentGUIConfig, which this view never
                // assigns; it must be set by the view model before the constructor runs.
                if (item == _controlbarVM._currentGUIConfig.Timeout)
                {
                    menuItem.IsChecked = true;
                }
                MI_TimeOut.Items.Add(menuItem);
            }

            //Abfragefequenz
            foreach (var item in GUIConfig.GetPossibleRoutinePollingFrequ())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = item.ToString()
                };
                menuItem.Click += new RoutedEventHandler(MI_USBSettingsChanged_Click);
                if (item == _controlbarVM._currentGUIConfig.RoutineIntervall)
                {
                    menuItem.IsChecked = true;
                }
                MI_RoutinePollFrequ.Items.Add(menuItem);
            }

        }

        /// <summary>
        /// Shared click handler for every generated setting item. The parent menu's header,
        /// compared with the view model's Header* strings, tells which setting changed. The clicked
        /// item's header is turned into the new value with Int32.Parse or Enum.Parse. Any exception
        /// is logged and turns the LED red, for example a header that does not parse or a parent
        /// that is not a MenuItem.
        /// </summary>
        private void MI_USBSettingsChanged_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;//selected value
                MenuItem OptionMenu = (MenuItem)menuItem.Parent;//setting

                // Walks all siblings: the clicked item is found by its header, and every other
                // item is unchecked, so the submenu keeps a single check mark.
                foreach (MenuItem item in OptionMenu.Items)
                {
                    if (item.Header == menuItem.Header)
                    {
                        // Only an unchecked item leads to a new value. Clicking the item that is
                        // already checked skips the assignment, but the save and hand-on below
                        // still run.
                        if (menuItem.IsChecked == false)
                        {
                        menuItem.IsChecked = true;
                            // Example: clicking "9600" in the baud rate menu makes
                            // OptionMenu.Header equal HeaderBoudRate, so BoudRate becomes 9600 and
                            // no other branch runs.
                            if ((string)OptionMenu.Header == _controlbarVM.HeaderTimeout)
                            {
                            _controlbarVM._currentGUIConfig.Timeout = Int32.Parse((string)menuItem.Header);
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderRoutinePollFrequ)
                            {
                            _controlbarVM._currentGUIConfig.RoutineIntervall = Int32.Parse((string)menuItem.Header);
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderDatabits)
                            {
                            _controlbarVM._currentUSBSettings.DataBits = Int32.Parse((string)menuItem.Header);
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderBoudRate)
                            {
                            _controlbarVM._currentUSBSettings.BoudRate = Int32.Parse((string)menuItem.Header);
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderHandshake)
                            {
                                string handshake = (string)menuItem.Header;
                            // Enum.Parse reverses the ToString() used to build the header, so
                            // "RequestToSend" becomes Handshake.RequestToSend again.
                            _controlbarVM._currentUSBSettings.Handshake = (Handshake)Enum.Parse(typeof(Handshake), handshake);
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderDiscardNull)
                            {
                                // Matches bool.ToString(), which yields "True" or "False"; any
                                // other header sets DiscardNull to false.
                                if ((string)menuItem.Header == "True")
                                {
                                _controlbarVM._currentUSBSettings.DiscardNull = true;
                                }
                                else
                                {
                                _controlbarVM._currentUSBSettings.DiscardNull = false;
                                }
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderParity)
                            {
                                string parity = (string)menuItem.Header;
                            _controlbarVM._currentUSBSettings.Parity = (Parity)Enum.Parse(typeof(Parity), parity);
                            }

                            else if ((string)OptionMenu.Header == _controlbarVM.HeaderStopBits)
                            {
                                string stopBits = (string)menuItem.Header;
                            _controlbarVM._currentUSBSettings.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBits);
                            }
                        }

                    //save changed USBsettings
                    _controlbarVM._currentGUIConfig.SaveConfig();
                    // Runs after the config is saved, so the port receives values that already
                    // include the change.
                    HandOnUSBSettings();

                    }
                    else
                        item.IsChecked = false;
                }

                // The LED turns green as soon as the menu handling finishes. The callback in
                // HandOnUSBSettings sets it again once the server reports its result.
                SuccessLEDControle();
        }
        catch (Exception ex)
            {
                Logger.LogMessage(logLevel.Error, "Error while changing the USB-Settings: " + ex.Message);
                ErrorLEDControle();
            }
    }

    /// <summary>
    /// Calls SetToDefault and then re-syncs the check marks. In each sibling submenu whose header
    /// matches one of the view model's Header* strings, the item whose header equals the current
    /// value's ToString() is checked and all others are unchecked. Items with any other header,
    /// such as the clicked restore item itself, are left alone.
    /// </summary>
    private void USBSettingsToDefault_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Defaults are applied before the walk so that the comparisons below read the restored
            // values.
            _controlbarVM._currentGUIConfig.SetToDefault();

            MenuItem menuItem = (MenuItem)sender;//Restore to Default
            MenuItem settingsMenu = (MenuItem)menuItem.Parent;//Settings
            foreach (MenuItem item in settingsMenu.Items)
            {
                if ((string)item.Header == _controlbarVM.HeaderTimeout)
                    {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentGUIConfig.Timeout.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderRoutinePollFrequ)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentGUIConfig.RoutineIntervall.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderDatabits)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentUSBSettings.DataBits.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderDiscardNull)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        // bool.ToString() gives "True" or "False", so only DiscardNull headers
                        // spelled exactly that way can be matched.
                        if ((string)settingItem.Header == _controlbarVM._currentUSBSettings.DiscardNull.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderBoudRate)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentUSBSettings.BoudRate.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderHandshake)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentUSBSettings.Handshake.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderStopBits)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentUSBSettings.StopBits.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
                else if ((string)item.Header == _controlbarVM.HeaderParity)
                {
                    foreach (MenuItem settingItem in item.Items)
                    {
                        if ((string)settingItem.Header == _controlbarVM._currentUSBSettings.Parity.ToString())
                        {
                            settingItem.IsChecked = true;
                        }
                        else
                        {
                            settingItem.IsChecked = false;
                        }
                    }
                }
            }

            // Pushes the restored values to the port, the same way a single change does.
            HandOnUSBSettings();
            SuccessLEDControle();
        }
        catch (Exception ex)
        {
            Logger.LogMessage(logLevel.Error, "Error while changing the USB-Settings back to default: " + ex.Message);
            ErrorLEDControle();
        }
    }

    /// <summary>
    /// Hands the shared serial settings on to the connection, which reopens an open port with
    /// them; the LED tells whether that worked.
    /// </summary>
    private void HandOnUSBSettings()
    {
        // Passes whatever USBSettings.GetInstance() returns, the same call ShowUSBSettingsOptions
        // used to fill _currentUSBSettings. The lambda runs when the server reports, with success
        // choosing the LED colour.
        InterfaceToMSP430Library.CommunicationServer.GetServerInstance().InvokeChangeUSBSettings(USBSettings.GetInstance(), success =>
        {
            if (success)
                SuccessLEDControle();
            else
                ErrorLEDControle();
        });
    }
    /// <summary>
    /// The three navigation handlers below only forward to the view model.
    /// </summary>
    private void BackToPHYChoice_Click(object sender, RoutedEventArgs e)
    {
        _controlbarVM.BacktoPHYChoice();
    }

    private void BacktoManualConnect_Click(object sender, RoutedEventArgs e)
    {
        _controlbarVM.ChangetoManualConnect();
    }

    private void BacktoInitialView_Click(object sender, RoutedEventArgs e)
    {
        _controlbarVM.BackToInitialView();
    }
    /// <summary>
    /// Runs when the view model raises CreateMACInterfaceSelection. Adds one item per key of
    /// ActivePHY.SetMACMode and checks the key equal to activeMACInterface; a null SetMACMode adds
    /// nothing. Because Items.Add appends, the menu has to be cleared through ClearMACInterfaceMenu
    /// between rebuilds, or the entries repeat.
    /// </summary>
    private void SetMACInterfaceChoices()
    {
        if (_controlbarVM.ActivePHY.SetMACMode != null)
            {
            foreach (string MACInterface in _controlbarVM.ActivePHY.SetMACMode.Keys)
            {
                MenuItem implementation = new MenuItem
                {
                    Header = MACInterface
                };
                implementation.Click += new RoutedEventHandler(Men_MacInterface_Click);

                if (MACInterface == _controlbarVM.ActivePHY.activeMACInterface)
                {
                    implementation.IsChecked = true;
                }
                Men_macInterfMenue.Items.Add(implementation);
            }
        }
    }

    private void ClearMACMenu()
        {
        Men_macInterfMenue.Items.Clear();
    }

    /// <summary>
    /// The reset and restart buttons only forward to the view model.
    /// </summary>
    private void Btn_SWReset_Click(object sender, RoutedEventArgs e)
    {
        _controlbarVM.ExecuteSWReset();
    }

    private void Btn_HWReset_Click(object sender, RoutedEventArgs e)
    {
        _controlbarVM.ExecuteHWReset();
    }

    private void Btn_SWRestart_Click(object sender, RoutedEventArgs e)
    {
        _controlbarVM.ExecuteSWRestart();
    }

    /// <summary>
    /// Any header other than "Master" is treated as slave. The flags and the ConnectionMode text
    /// are set before the switch call, so the view model already shows the new mode while
    /// SwitchToMasterMode or SwitchToSlaveMode runs.
    /// </summary>
    private void Men_MasterSlaveSelect_Click(object sender, RoutedEventArgs e)
    {
        if (((MenuItem)sender).Header.ToString() == "Master")
        {
            _controlbarVM.MasterMode = true;
            _controlbarVM.SlaveMode = false;
            _controlbarVM.ConnectionMode = "Connection Mode: Master";

            _controlbarVM.SwitchToMasterMode();
        }

        else
        {
            _controlbarVM.MasterMode = false;
            _controlbarVM.SlaveMode = true;
            _controlbarVM.ConnectionMode = "Connection Mode: Slave";

            _controlbarVM.SwitchToSlaveMode();
        }
    }

    /// <summary>
    /// Gives radio-style selection: every item is unchecked, then the one with the clicked header
    /// is checked before the view model switches. The header is passed on unchanged, so it is one
    /// of the SetMACMode keys that SetMACInterfaceChoices turned into items.
    /// </summary>
    private void Men_MacInterface_Click(object sender, RoutedEventArgs e)
        {
        string HeaderMACInterfaceMenuItem = ((MenuItem)sender).Header.ToString();

        //Only activate the clicked menu item
        foreach (MenuItem MACInterfaceMenuItem in Men_macInterfMenue.Items)
        {
            MACInterfaceMenuItem.IsChecked = false;

            if (MACInterfaceMenuItem.Header.ToString() == HeaderMACInterfaceMenuItem)
            {
                MACInterfaceMenuItem.IsChecked = true;
            }
        }

        _controlbarVM.SwitchMACInterface(HeaderMACInterfaceMenuItem);
        }

    /// <summary>
    /// Can be called from any thread, such as the server callback, because BeginInvoke queues the
    /// work on the dispatcher in MainWindowViewModel._mainthread, where Error_LED may be changed.
    /// The outer await completes once the async lambda reaches its first await, not after the two
    /// seconds.
    /// </summary>
    private async void ErrorLEDControle()
    {
        await MainWindowViewModel._mainthread.BeginInvoke(new Action(async () =>
        {
            Error_LED.Fill = new SolidColorBrush(Colors.Red);

            // The two-second wait runs on a pool thread through LED_Timer, so the UI thread stays
            // responsive. The lambda then resumes on the dispatcher to reset the colour.
            Task led_timer = new Task(LED_Timer);
            led_timer.Start();
            await led_timer;
            led_timer.Dispose();

            // Calls overlap: an error at 0 s followed by a success at 1 s shows red, then green at
            // 1 s, then gray at 2 s from the first call's reset, cutting the green short.
            Error_LED.Fill = new SolidColorBrush(Colors.LightGray);
        }));

    }

    /// <summary>
    /// Works like ErrorLEDControle but shows green; both write the same Error_LED, so whichever
    /// call runs last sets the colour.
    /// </summary>
    private async void SuccessLEDControle()
    {
        await MainWindowViewModel._mainthread.BeginInvoke(new Action(async () =>
        {
            Error_LED.Fill = new SolidColorBrush(Colors.Green);
            Task led_timer = new Task(LED_Timer);
            led_timer.Start();

            await led_timer;
            led_timer.Dispose();

            Error_LED.Fill = new SolidColorBrush(Colors.LightGray);
        }));

    }
    /// <summary>
    /// Blocks its thread for 2000 ms. The callers start it as a Task so the UI thread is not
    /// blocked and the window does not freeze.
    /// </summary>
    private void LED_Timer()
    {
        System.Threading.Thread.Sleep(2000);
    }
}
}
