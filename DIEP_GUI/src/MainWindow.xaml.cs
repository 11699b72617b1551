/*
 * Code-behind of the main window, which only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DIEP_GUI
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
