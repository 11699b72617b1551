/*
 * Builds the application menu's tabs for one chosen MSP device and PHY, as either a full set or a
 * reduced one. The constructor stores the device and PHY in static properties of
 * ApplicationMenuViewModel, which SetTabContent and CreateMacroScriptView then read, so both must
 * be set before those methods run. In full mode, the tabs bound to EnableAllTabs are disabled
 * while register polling runs. Each macro script of the active global script becomes a tab of
 * checkboxes that write its on or off macros through the communication server. Macro results and
 * tab errors go to the MacroExecutionSucceded and MacroExecutionFailed actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CoreLibrary;
using CoreLibrary.Serialization;
using DIEP_GUI.RegisterPolling;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using PHYRegisterImageLibrary;
using PHYRegisterImageLibrary.Macros;

namespace DIEP_GUI.ApplicationMenu
{
    /// <summary>
    /// Interaction logic for ApplicationMenuView.xaml.
    /// </summary>
    public partial class ApplicationMenuView : UserControl
    {
        /// <summary>
        /// Global script of the selected PHY, read once in the constructor; its MacroScripts supply
        /// the macro tabs.
        /// </summary>
        private GlobalScript _activeGlobalScript;
        /// <summary>
        /// Register image of the selected PHY, refreshed on every SetTabContent call and serialized
        /// to XML in full mode.
        /// </summary>
        private PHYRegisterImage _activePRI;
        /// <summary>
        /// Holds only the handler created last in CreateMacroScriptView; each checkbox keeps the
        /// delegate its own handler returned.
        /// </summary>
        private MSPMacroHandler _macroHandler;
        /// <summary>
        /// Shared communication server instance, passed to every macro delegate when a checkbox
        /// changes.
        /// </summary>
        private ICommunicationServer _comServer;
        /// <summary>
        /// Lowest software revision of the device for which the register polling tab is built.
        /// </summary>
        private const double swWithPollingImplementation = 2.93;

        /// <summary>
        /// Called when a macro write reports failure and when a tab raises ErrorOccurred.
        /// </summary>
        public Action MacroExecutionFailed { get; internal set; }

        /// <summary>
        /// Called when a macro write reports success.
        /// </summary>
        public Action MacroExecutionSucceded { get; internal set; }

        public ApplicationMenuView(MSPDevice chosenMSPDev, PHY selectedPHY, bool reducedMode)
        {
            // Taken from the PHY argument rather than the static view-model, so the script matches
            // the PHY given to this view.
            _activeGlobalScript = selectedPHY.ActiveGlobalScript;

            _comServer = CommunicationServer.GetServerInstance();
            // These static properties must be set before SetTabContent, which reads the PHY's
            // ActivePRI and the device's Api from them.
            ApplicationMenuViewModel.SelectedMSPDev = chosenMSPDev;
            ApplicationMenuViewModel.SelectedPHY = selectedPHY;

            InitializeComponent();

            SetTabContent(reducedMode);
        }

        private void SetTabContent(bool reducedMode)
        {
            // Clears existing tabs so a repeated call rebuilds the set instead of appending to it.
            TC_ApplicationMenu.Items.Clear();
            _activePRI = ApplicationMenuViewModel.SelectedPHY.ActivePRI;

            if (!reducedMode)
            {
                // Path-only binding, resolved against the DataContext; the same instance is
                // applied to every tab that polling must lock.
                Binding disableInRunningMode = new Binding("EnableAllTabs");

                CommandHandlingView commandView = new CommandHandlingView();
                commandView.ErrorOccurred += ReportError;
                TabItem commandTab = new TabItem
                {
                    Content = commandView,
                    Header = "Register access",
                };
                // The binding replaces any fixed IsEnabled value, so the initial EnableAllTabs
                // assignment on the other tabs is only a starting value.
                commandTab.SetBinding(IsEnabledProperty, disableInRunningMode);
                TC_ApplicationMenu.Items.Add(commandTab);

                TabItem recipeTab = new TabItem
                {
                    Content = new RecipeHandlingView(),
                    Header = "Script handling",
                    IsEnabled = _applicationMenu.EnableAllTabs
                };
                recipeTab.SetBinding(IsEnabledProperty, disableInRunningMode);
                TC_ApplicationMenu.Items.Add(recipeTab);

                RegisterDumpView registerDumpView = new RegisterDumpView();
                registerDumpView.ErrorOccurred += ReportError;
                TabItem registerDumpTab = new TabItem
                {
                    Content = registerDumpView,
                    Header = "Register dump",
                    IsEnabled = _applicationMenu.EnableAllTabs
                };
                registerDumpTab.SetBinding(IsEnabledProperty, disableInRunningMode);
                TC_ApplicationMenu.Items.Add(registerDumpTab);

                // If the revision cannot be parsed or is below the threshold, an explanatory label
                // stands in for the polling view. The board writes a dot as decimal separator.
                if (double.TryParse(ApplicationMenuViewModel.SelectedMSPDev.Api.SoftwareRev, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var swVersion) && swVersion >= swWithPollingImplementation)
                {
                    // The polling tab gets no EnableAllTabs binding, so it stays usable while it
                    // disables the others and can still stop polling.
                    RegisterPollingView pollingView = new RegisterPollingView();
                    // Polling start and stop toggle EnableAllTabs through PollingIsRunning and
                    // PollingIsStopped.
                    pollingView._regPollVM.DeactivateOtherTabs += PollingIsRunning;
                    pollingView._regPollVM.ActivateOtherTabs += PollingIsStopped;
                    TC_ApplicationMenu.Items.Add(new TabItem
                    {
                        Content = pollingView,
                        Header = "Register polling",
                    });
                }
                else
                {
                    TC_ApplicationMenu.Items.Add(new TabItem
                    {
                        Header = "Register polling",
                        Content = new Label
                        {
                            Content = $"The device does not support register polling. The software version has to be at least {swWithPollingImplementation}.",
                            Margin = new Thickness(0, 20, 0, 20),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    });
                }

                // Writes the active register image as XML to test.xml under the configuration file
                // path each time the full tab set is built.
                XMLSerialize xmlSerialize = new XMLSerialize();
                string xmlFilePath = MainWindowViewModel._configurationFilePath + "test.xml";
                xmlSerialize.SetPath(xmlFilePath);
                xmlSerialize.SaveObjectgraph<PHYRegisterImage>(_activePRI);

                // Without a global script or macro list, no macro tabs are added and the full set
                // ends with the polling tab.
                if (!(_activeGlobalScript is null) && !(_activeGlobalScript.MacroScripts is null))
                {
                    for (int i = 0; i < _activeGlobalScript.MacroScripts.Count; i++)
                    {
                        // The index is passed as well because CreateMacroScriptView reads the on
                        // and off macros through _activeGlobalScript.MacroScripts[index].
                        var macroTabItem = CreateMacroScriptView(_activeGlobalScript.MacroScripts[i], i);
                        macroTabItem.SetBinding(IsEnabledProperty, disableInRunningMode);
                        TC_ApplicationMenu.Items.Add(macroTabItem);
                    }
                }
            }
            else
            {
                // Reduced mode builds only these two tabs, with no EnableAllTabs binding, no
                // polling, no XML output and no macro tabs.
                Reduced_RecipeHandlingView reducedRecipeView = new Reduced_RecipeHandlingView();
                reducedRecipeView.ErrorOccurred += ReportError;
                TC_ApplicationMenu.Items.Add(new TabItem
                {
                    Content = reducedRecipeView,
                    Header = "Script Handling"
                });

                Reduced_CommandHandlingView reducedCommandView = new Reduced_CommandHandlingView();
                reducedCommandView.ErrorOccurred += ReportError;
                TC_ApplicationMenu.Items.Add(new TabItem
                {
                    Content = reducedCommandView,
                    Header = "Register access"
                });
            }
        }

        /// <summary>
        /// Builds a tab with one row per on macro: the macro name, a checkbox and the description.
        /// Checking the box writes OnMacros[i] and clearing it writes OffMacros[i], so OffMacros
        /// and Description need at least as many entries as OnMacros.
        /// </summary>
        private TabItem CreateMacroScriptView(MacroScript macroScript, int index)
        {
            Grid tableContent = new Grid()
            { Width = double.NaN, Height = double.NaN, Background = new SolidColorBrush(Colors.LightGray), Margin = new Thickness(5) };

            // Name and checkbox columns size to their content, and the description takes the
            // remaining width.
            tableContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            tableContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            tableContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            for (int i = 0; i < macroScript.OnMacros.Count; i++)
            {
                // A separate handler is created for each delegate, and each delegate is held in a
                // local before _macroHandler is reassigned.
                _macroHandler = new MSPMacroHandler(ApplicationMenuViewModel.SelectedMSPDev.Api, ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat);

                tableContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Label scriptLabel = new Label { Content = macroScript.OnMacros[i].MacroName, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(scriptLabel, i);
                tableContent.Children.Add(scriptLabel);

                CheckBox execCheckBox = new CheckBox() { Margin = new Thickness(15, 0, 15, 0), VerticalAlignment = VerticalAlignment.Center };
                var onAction = _macroHandler.GetWriteMacroDelegate(_activeGlobalScript.MacroScripts[index].OnMacros[i]);
                // The lambda captures onAction, so later loop passes do not change which macro
                // this checkbox writes; ShowSuccess receives the result.
                execCheckBox.Checked += (sender, e) => onAction.Invoke(_comServer, ShowSuccess);

                _macroHandler = new MSPMacroHandler(ApplicationMenuViewModel.SelectedMSPDev.Api, ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat);
                var offAction = _macroHandler.GetWriteMacroDelegate(_activeGlobalScript.MacroScripts[index].OffMacros[i]);
                execCheckBox.Unchecked += (sender, e) => offAction.Invoke(_comServer, ShowSuccess);

                Grid.SetColumn(execCheckBox, 1);
                Grid.SetRow(execCheckBox, i);
                tableContent.Children.Add(execCheckBox);

                TextBlock descriptionLabel = new TextBlock { Text = macroScript.Description[i], Margin = new Thickness(0, 8, 0, 8), TextWrapping = TextWrapping.Wrap, MaxWidth = 600, HorizontalAlignment = HorizontalAlignment.Left };
                Grid.SetColumn(descriptionLabel, 2);
                Grid.SetRow(descriptionLabel, i);

                // The border spans all three columns of row i with a 5-unit bottom margin and
                // frames the row.
                Border lineBorder = new Border { BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.Black), Margin = new Thickness(0, 0, 0, 5) };
                Grid.SetRow(lineBorder, i);
                Grid.SetColumnSpan(lineBorder, 3);
                tableContent.Children.Add(lineBorder);
                // The description is added after the border so it is drawn above it in the same
                // cell.
                tableContent.Children.Add(descriptionLabel);
            }

            // The vertical scrollbar is always shown, so long macro lists scroll inside the tab.
            ScrollViewer parent = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                Content = tableContent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            Grid centeringContainer = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            centeringContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            centeringContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            centeringContainer.Children.Add(parent);

            // Keeps the tab content at least 500 by 500 units, however few rows there are.
            UserControl tabContent = new UserControl { Content = centeringContainer, MinHeight = 500, MinWidth = 500 };

            TabItem macroView = new TabItem
            {
                Header = macroScript.ScripName,
                Content = tabContent,
                IsEnabled = _applicationMenu.EnableAllTabs,
            };

            return macroView;
        }

        /// <summary>
        /// Passes the macro result to the success or failure action, where that one is set. If
        /// neither action is set, only a warning is logged.
        /// </summary>
        private void ShowSuccess(bool success, List<string> answers)
        {
            if (!(MacroExecutionSucceded is null) || !(MacroExecutionFailed is null))
            {
                // If only one action is set, a result of the other kind is dropped without a
                // warning, because the null-conditional call skips it. For example, a failure with
                // only MacroExecutionSucceded set does nothing.
                if (success)
                {
                    MacroExecutionSucceded?.Invoke();
                }
                else
                {
                    MacroExecutionFailed?.Invoke();
                }
            }
            else
            {
                Logger.LogMessage(logLevel.Warning, "The user feedback actions are not set for the macro script execution");
            }
        }

        /// <summary>
        /// The tabs' error reports go to the same feedback as a failed macro.
        /// </summary>
        private void ReportError()
        {
            MacroExecutionFailed?.Invoke();
        }

        /// <summary>
        /// Handles the polling view's DeactivateOtherTabs event and clears EnableAllTabs, the
        /// property the other tabs bind IsEnabled to.
        /// </summary>
        private void PollingIsRunning()
        {
            _applicationMenu.EnableAllTabs = false;
        }

        /// <summary>
        /// Handles ActivateOtherTabs and sets EnableAllTabs again, which re-enables the bound tabs.
        /// </summary>
        private void PollingIsStopped()
        {
            _applicationMenu.EnableAllTabs = true;
        }

        private void TabControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _ = (TabControl)sender;
        }
    }
}
