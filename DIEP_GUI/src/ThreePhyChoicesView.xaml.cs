/*
 * A WPF user control that lets the user pick a COM-port device and then shows one column per PHY
 * of that device. VisualizeComSelection fills the port combo box and sets _chosenMSPDevice, so it
 * must run before anything else here. Every other method reads that field. For each PHY,
 * AddPhysToView stacks an information button, a register-image combo box and a global-script combo
 * box. Changes in those combo boxes write ActivePRI or ActiveGlobalScript on the matching PHY,
 * which is found by the combo box name. Clicking a button raises phyIsChosen with the button name
 * and the current device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PHYRegisterImageLibrary;

using InterfaceToMSP430Library.PhysicalDevices;

namespace DIEP_GUI {
   /// <summary>
   /// Interaction logic for ThreePhyChoicesView.xaml
   /// </summary>
   public partial class ThreePhyChoicesView : UserControl {
      private log4net.ILog log;
      /// <summary>
      /// These texts are both the displayed "nothing selected" items and the sentinels the
      /// selection handlers compare against, so an image or script with the same name counts as no
      /// selection.
      /// </summary>
      const string noDDFSelectedContent = "No DDF";
      const string noGSSelectedContent = "No global script";

      /// <summary>
      /// Raised by ChangeToExecutionView with the clicked button's name ("PHY_" plus the PHY ID)
      /// and the current device; a click throws if nothing has subscribed.
      /// </summary>
      public event Action<string, MSPDevice> phyIsChosen;

      private int renderWidth = 450;
      public int RenderWidth {
         get { return this.renderWidth; }
         set { this.renderWidth = value; }
      }

      private int renderHeight = 500;
      public int RenderHeight {
         get { return this.renderHeight; }
         set { this.renderHeight = value; }
      }

      /// <summary>
      /// Starts as the first device from VisualizeComSelection and is replaced only by
      /// ComSelectionChanged; the combo handlers search this device's Phys.
      /// </summary>
      private MSPDevice _chosenMSPDevice;
      public MSPDevice MspDevice {
         get { return this._chosenMSPDevice; }
      }
      private List<MSPDevice> _availableDevices;

      public ThreePhyChoicesView() {
         this.log = log4net.LogManager.GetLogger("ThreePhyChoicesView");
         this.InitializeComponent();
      }
      /// <summary>
      /// The list must hold at least one device, because index 0 is read unconditionally. The
      /// preselected first item is added before any handler is subscribed, so that initial
      /// selection does not trigger a rebuild. With a single device no handler is attached at all.
      /// </summary>
      public void VisualizeComSelection(List<MSPDevice> availableDevices) {
         this._availableDevices = availableDevices;
         this._chosenMSPDevice = availableDevices[0];
         ComboBoxItem firstEntry = new ComboBoxItem {
            Content = _chosenMSPDevice.ComPort.PortName,
            IsSelected = true
         };
         this.SelectedCOM.Items.Add(firstEntry);
         if (availableDevices.Count > 1) {
            this.SelectedCOM.SelectionChanged += this.ComSelectionChanged;
            for (int i = 1; i < availableDevices.Count; i++) {
               ComboBoxItem name = new ComboBoxItem {
                  Content = availableDevices[i].ComPort.PortName
               };
               this.SelectedCOM.Items.Add(name);
            }
         }

         this.AddPhysToView();
      }

      /// <summary>
      /// Maps the selected port name back to a device. Example: with COM3 shown, picking COM5
      /// clears COM3's columns and builds COM5's; re-picking the current port does nothing. The
      /// RoutedEventArgs parameter is accepted for SelectionChangedEventArgs through delegate
      /// contravariance.
      /// </summary>
      private void ComSelectionChanged(object sender, RoutedEventArgs e) {
         ComboBox comboBox = (ComboBox)sender;
         string newChosenMSPDeviceName = (string)((ComboBoxItem)comboBox.SelectedItem).Content;
         if (newChosenMSPDeviceName != this._chosenMSPDevice.ComPort.PortName) {
            foreach (var device in _availableDevices) {
               //search for chosen MSPDevice
               if (device.ComPort.PortName == newChosenMSPDeviceName) {
                  //clear stackpanel
                  this.Background.Children.Clear();
                  this._chosenMSPDevice = device;
                  this.AddPhysToView();
                  return;
               }
            }
         }
      }

      /// <summary>
      /// Builds one vertical panel per PHY and appends it to the Background panel. The button's
      /// register-image label is "none found" for zero candidates, the single image's name for one,
      /// and "Multiple choices detected" otherwise. In every case the combo box below preselects
      /// the first candidate, if there is one.
      /// </summary>
      private void AddPhysToView() {
         foreach (PHY phy in this._chosenMSPDevice.Phys) {
            string hasRegisterImageLoaded;
            if (phy.AllPossiblePRI.Count == 0) {
               this.log.Info($"No phy register image file found for: {phy.PhyType}");
               hasRegisterImageLoaded = "none found";
            }
            else if (phy.AllPossiblePRI.Count == 1) {
               this.log.Info($"Found phy register image file for: {phy.PhyType}");
               hasRegisterImageLoaded = phy.AllPossiblePRI[0].PriName;
            }
            else {
               hasRegisterImageLoaded = "Multiple choices detected";
            }
            // Children are added in this order: the button on top, then the register-image choice,
            // then the global-script choice.
            Button phyButton = this.AssemblingButton(hasRegisterImageLoaded, phy);
            StackPanel phyChoicesCombos = new StackPanel { Orientation = Orientation.Vertical };
            ComboBox priChoiceCombo = this.AssemblePRIChoiceComboBox(phy);
            ComboBox gsChoiceCombo = this.AssembleGlobalScriptComboBox(phy);
            phyChoicesCombos.Children.Add(phyButton);
            phyChoicesCombos.Children.Add(priChoiceCombo);
            phyChoicesCombos.Children.Add(gsChoiceCombo);

            this.Background.Children.Add(phyChoicesCombos);
         }
      }

      /// <summary>
      /// 
      /// Assembling Button
      /// 
      /// </summary>
      private Button AssemblingButton(string hasConfig, PHY phy) {
         // Content holds a string, so the += steps below concatenate text. The debug log records
         // only the PHY part, because the board lines are appended after it.
         Button phyContentButton = new Button {
            Background = new SolidColorBrush(Colors.LightYellow)
         };
         phyContentButton.Content = "PHY Information:\n\n" +
                                               $"Type: {phy.PhyType}\n" +
                                               $"Revision: {phy.PhyRevision}\n" +
                                               $"ID: {phy.PhyID.ToString()}\n" +
                                               $"PHY Register Image Loaded: {hasConfig}\n"+
                                               $"PHY Master/Slave mode: {phy.masterSlaveStatus}\n" +
                                               $"PHY Autonomous mode: {phy.autonomousStatus}\n" +
                                               $"PHY MAC Interface: {phy.activeMACInterface}\n\n" +
                                               $"Board Information:\n\n";
         //It doesn't matter if content is null
         this.log.Debug($"The selected PHY information: {phyContentButton.Content}");
         phyContentButton.Content += $"Board: {this._chosenMSPDevice.BoardType}\n" +
                                                $"MSP Software Revision: {this._chosenMSPDevice.Api.SoftwareRev}\n";
         //adding MSP430 values
         StringBuilder mspDeviceInfoBuilder = new StringBuilder();

         // Extra device lines are added one per line, and only when the list exists.
         if (this._chosenMSPDevice.DeviceInfos != null) {
            foreach (string entry in this._chosenMSPDevice.DeviceInfos) {
               mspDeviceInfoBuilder.AppendLine(entry);
            }
            phyContentButton.Content += mspDeviceInfoBuilder.ToString();
         }

         phyContentButton.BorderBrush = new SolidColorBrush(Colors.Black);
         phyContentButton.BorderThickness = new Thickness(1);
         phyContentButton.Margin = new Thickness(10, 10, 10, 10);
         // This name is what phyIsChosen passes on, so it identifies which PHY was clicked.
         phyContentButton.Name = $"PHY_{phy.PhyID.ToString()}";
         phyContentButton.Click += this.ChangeToExecutionView;
         return phyContentButton;
      }

      /// <summary>
      /// 
      /// Global Script
      /// 
      /// </summary>
      private ComboBox AssembleGlobalScriptComboBox(PHY phy ) {
         ComboBox gsChoiceCombo = new ComboBox();
         gsChoiceCombo.SelectionChanged += this.ActiveGSChanged;
         // ActiveGSChanged recovers the PHY type by splitting this name at '_' and taking the
         // first part, e.g. "X1_gs" gives "X1". The lookup therefore only matches when PhyType has
         // no underscore.
         gsChoiceCombo.Name = phy.PhyType + "_gs";

         ComboBoxItem firstEntry = new ComboBoxItem {
            Content = noGSSelectedContent,
            IsSelected = true
         };
         gsChoiceCombo.Items.Add(firstEntry);

         // Script items exist only when the list is non-null, so ActiveGSChanged iterates it only
         // after a real script item was chosen.
         if (phy.AllGlobalScripts != null) {
            foreach (GlobalScript gs in phy.AllGlobalScripts) {
               ComboBoxItem newItem = new ComboBoxItem {
                  Content = gs.ScriptName
               };
               gsChoiceCombo.Items.Add(newItem);
            }
         }

         gsChoiceCombo.Margin = new Thickness(10, 10, 10, 10);
         return gsChoiceCombo;
      }

      /// <summary>
      /// chainging the active Global Script (changes things in launcher)
      /// </summary>
      private void ActiveGSChanged(object sender, SelectionChangedEventArgs e) {
         ComboBox currentComboBox = (ComboBox)sender;
         // Every PHY whose type matches is updated, so PHYs sharing a type share the choice. If
         // two scripts share a name, the last match wins. Choosing the sentinel clears the active
         // script.
         foreach (PHY phy in this._chosenMSPDevice.Phys) {
            //search for chosen PHY
            if (phy.PhyType == currentComboBox.Name.Split('_')[0]) {
               ComboBoxItem selectedGS = (ComboBoxItem)currentComboBox.SelectedItem;
               //search for chosen global script
               if ((string)selectedGS.Content != noGSSelectedContent) {
                  foreach (GlobalScript gs in phy.AllGlobalScripts) {
                     if (gs.ScriptName == (string)selectedGS.Content) {
                        phy.ActiveGlobalScript = gs;
                     }
                  }
               }
               else {
                  phy.ActiveGlobalScript = null;
               }
            }
         }
      }

      /// <summary>
      /// 
      /// PRI
      /// 
      /// </summary>
      private ComboBox AssemblePRIChoiceComboBox( PHY phy) {
         // Unlike the script combo box, the name is the bare PhyType, and ActivePRIChanged
         // compares it exactly.
         ComboBox priChoiceCombo = new ComboBox {
            Name = phy.PhyType
         };
         priChoiceCombo.SelectionChanged += this.ActivePRIChanged;
         // Only the first register image is preselected. With no images the list holds just the
         // "No DDF" item, and nothing starts selected.
         bool first = true;  //to check if we are on the first entry
         //add entry for every possible register image
         foreach (PHYRegisterImage pri in phy.AllPossiblePRI) {
            //every entry must be a new object
            ComboBoxItem name = new ComboBoxItem {
               Content = pri.PriName
            };
            //The first register image is selected
            if (first) {
               name.IsSelected = true;
               first = false;
            }

            priChoiceCombo.Items.Add(name);
         }
         //adding no register image entry
         ComboBoxItem noDDFEntry = new ComboBoxItem {
            Content = noDDFSelectedContent
         };

         //hinzufügen
         priChoiceCombo.Items.Add(noDDFEntry);

         // The "No DDF" item is always last, after all real images.
         priChoiceCombo.Margin = new Thickness(10, 10, 10, 10);
         return priChoiceCombo;
      }
      /// <summary>
      /// chainging the active register image (changes things in launcher)
      /// </summary>
      private void ActivePRIChanged(object sender, SelectionChangedEventArgs e) {
         ComboBox currentComboBox = (ComboBox)sender;
         // Same lookup as ActiveGSChanged: every PHY with this type gets the image whose name
         // matches, the last match winning, or null when "No DDF" is picked.
         foreach (PHY phy in this._chosenMSPDevice.Phys) {
            //search for chosen PHY
            if (phy.PhyType == currentComboBox.Name) {
               ComboBoxItem selectedDDF = (ComboBoxItem)currentComboBox.SelectedItem;
               //search for chosen PRI
               if ((string)selectedDDF.Content != noDDFSelectedContent) {
                  foreach (PHYRegisterImage pri in phy.AllPossiblePRI) {
                     if (pri.PriName == (string)selectedDDF.Content) {
                        phy.ActivePRI = pri;
                     }
                  }
               }
               //no pri selected
               else {
                  phy.ActivePRI = null;
               }
            }
         }
      }
      /// <summary>
      /// switch to the actual programm
      /// this is done by invoking the event "phyIsChosen" with the button name and the chosen device
      /// </summary>
      private void ChangeToExecutionView(Object sender, RoutedEventArgs e) {
         Button currentButton = (Button)sender;
         // The parent must subscribe to phyIsChosen before a button can be clicked; otherwise the
         // click ends in an ArgumentException.
         if (this.phyIsChosen != null) {
            this.phyIsChosen.Invoke(currentButton.Name, this._chosenMSPDevice);
         }
         else {
            throw new ArgumentException("PHYisChosen Event not logged.");
         }
      }

   }
}
