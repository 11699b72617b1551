/*
 * Forwards the view's button clicks to its view model: refresh lists the serial ports again,
 * connect asks the board on the selected port to identify itself, and each PHY button picks the
 * PHY it is bound to.
 */
using System.Windows;
using System.Windows.Controls;
using InterfaceToMSP430Library.PhysicalDevices;

namespace DIEP_GUI.ManualConnection
{
    /// <summary>
    /// Connection to a board on a port the user chooses, without the device search.
    /// </summary>
    public partial class ManualConnectionView : UserControl
    {
        public ManualConnectionView()
        {
            InitializeComponent();
        }

        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            manualConnectionVM.ListPorts();
        }

        private void Btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // With no port selected, a connect click does nothing.
            if (Cb_Ports.SelectedItem != null)
                manualConnectionVM.Connect((ComPort)Cb_Ports.SelectedItem);
        }

        private void Btn_PHY_Click(object sender, RoutedEventArgs e)
        {
            manualConnectionVM.ChoosePHY((PHY)((Button)sender).DataContext);
        }
    }
}
