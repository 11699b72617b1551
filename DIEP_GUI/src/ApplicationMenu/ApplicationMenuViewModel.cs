using System.ComponentModel;
using System.Runtime.CompilerServices;
using InterfaceToMSP430Library.PhysicalDevices;

namespace DIEP_GUI.ApplicationMenu
{
    /// <summary>
    /// The device and PHY the tabs work on, set before the tabs are created, and whether the tabs
    /// that must not run beside register polling are enabled.
    /// </summary>
    public class ApplicationMenuViewModel : INotifyPropertyChanged
    {
        private bool _enableAllTabs = true;

        public static MSPDevice SelectedMSPDev { get; set; }
        public static PHY SelectedPHY { get; set; }

        public bool EnableAllTabs
        {
            get { return _enableAllTabs; }
            set { _enableAllTabs = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
