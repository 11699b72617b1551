using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace DIEP_GUI
{
    /// <summary>
    /// Interaktionslogik für InitializationView.xaml
    /// </summary>
    public partial class InitializationView : UserControl
    {
        /// <summary>
        /// initVM is the resource instance declared in the XAML, and the Grid uses the same
        /// instance as its DataContext.
        /// </summary>
        public InitializationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model declared as the resource "initVM"; WPF makes no field for a resource.
        /// </summary>
        internal InitializationViewModel initVM => (InitializationViewModel)Resources["initVM"];

        private void RetryConnection_Click(object sender, RoutedEventArgs e)
        {
            initVM.RetryConnection();
        }

        private void Btn_ContinueWithNextUI_Click(object sender, RoutedEventArgs e)
        {
            initVM.ContinueWithNextUI();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the file with the program Windows associates with it.
            Process.Start(MainWindowViewModel._whatsNewFilePath);
        }

        private void Btn_ManualConnect_Click(object sender, RoutedEventArgs e)
        {
            initVM.ConnectManual();
        }
    }
}
