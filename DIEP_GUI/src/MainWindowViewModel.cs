/*
 * Prepares the application at startup. It works out the installation and per-user data folders,
 * sets up logging, creates the user folders and copies default files on first use. It then loads
 * the configuration and starts the communication server. Paths, dispatcher and version are static
 * fields that other view models read, so they hold their values only after this constructor has
 * run. Any exception during setup shows a message box pointing to the data folder and shuts the
 * application down.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CoreLibrary;
using System.Threading;
using System.Collections;
using InterfaceToMSP430Library.PhysicalDevices;
using System.Collections.Generic;
using System.IO;
using InterfaceToMSP430Library;
using System.Windows.Threading;

namespace DIEP_GUI
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Dispatcher of the thread that constructed this view model; other classes use it to run
        /// UI updates on that thread.
        /// </summary>
        public static Dispatcher _mainthread;
        public static string _softwareVersion = "1.7.2";
        public GUIConfig _configuration;
        private static string _executablePath;
        public static string _installationRootDirectory;
        public static string _deviceDescriptionFilePath;
        public static string _whatsNewFilePath;
        public static string _recipeDirectoryPath;
        public static string _globalScriptsPath;
        public static string _localAppFolder;
        public static string _configurationFilePath;
        private string connectionInfos;
        public string ConnectionInfos
        {
            get { return connectionInfos; }
            set { connectionInfos = value; OnPropertyChanged("ConnectionInfos"); }
        }
        private List<PHY> availablePhys;
        
        public string BannerPath { get; set; }
        public string IconPath { get; set; }
        private InterfaceToMSP430Library.ICommunicationServer _communicationServer;
        /// <summary>
        /// Order matters: SetAllPaths fills the static paths, the data folder exists before the log
        /// file points into it, and the local configuration exists before GUIConfig.LoadInstance
        /// reads it.
        /// </summary>
        public MainWindowViewModel()
        {
            SetAllPaths();

            #region create AppData directory

            if ( !Directory.Exists(_localAppFolder))
                Directory.CreateDirectory(_localAppFolder);

            #endregion

            _mainthread = Dispatcher.CurrentDispatcher;
            // Stores the log file location inside the data folder as a log4net global context
            // property before the first message is logged.
            log4net.GlobalContext.Properties["LogFilePath"] = _localAppFolder + "Logfile.txt";
            Logger.SetLogManager("MainWindowVM");
            Logger.LogMessage(logLevel.Warning, "DIEP " + _softwareVersion + " started");
            Logger.LogMessage(logLevel.Info, string.Format("Application root directory {0}", _installationRootDirectory));
            availablePhys = new List<PHY>();

            try
            {
                // The folders the views read and, on a first start, the installation's default
                // configuration and list of updates.
                Directory.CreateDirectory(_recipeDirectoryPath);
                Directory.CreateDirectory(_globalScriptsPath);
                Directory.CreateDirectory(_deviceDescriptionFilePath);
                // Copies only missing files, so edits to the local copies survive later starts; a
                // missing source file makes File.Copy throw, which ends in the shutdown handler
                // below.
                foreach (string file in new[] { "DIEP_Config.xml", "ListOfUpdates.txt" })
                {
                    if (!File.Exists(_localAppFolder + file))
                        File.Copy(_installationRootDirectory + file, _localAppFolder + file);
                }

                _configuration = GUIConfig.LoadInstance(_configurationFilePath);
                // InitializationViewModel obtains this shared server through GetServerInstance
                // instead of creating its own.
                _communicationServer = CommunicationServer.InitiateServer(_configuration.CurrentSettings, _configuration.Timeout, _configuration.RoutineIntervall);

                Logger.LogMessage(logLevel.Info, "Configuration file loaded: " + _configurationFilePath);

                BannerPath = _installationRootDirectory + "Images\\TI_Banner.png";
                IconPath = _installationRootDirectory + "Images\\TI_Icon.ico";

                // Missing images are only logged; startup continues.
                if (!File.Exists(BannerPath) || !File.Exists(IconPath))
                    Logger.LogMessage(logLevel.Fatal, string.Format("One of these image files does not exist: \n{0}\n{1}\n", BannerPath, IconPath));
                else
                    Logger.LogMessage(logLevel.Info, string.Format("Both images were loaded: \n{0}\n{1}\n", BannerPath, IconPath));

            }
            catch (ArgumentException ae)
            {
                // ArgumentException logs only its message; any other exception also logs its type
                // and stack trace. Both paths show a message box and call Shutdown.
                System.Windows.Forms.MessageBox.Show("MainWindow initialization failed. Detailed information can be found in the Logfile in " + _localAppFolder + "\n\n");

                Logger.LogMessage(logLevel.Error, ae.Message);
                Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                Logger.LogMessage(logLevel.Error, string.Format("Unknown exception. Exceptiontype: {0}; Exception Message: {1}\n\n", e.GetType().ToString(), e.Message));
                Logger.LogMessage(logLevel.Error, "Stack trace:" + e.StackTrace);
                System.Windows.Forms.MessageBox.Show("MainWindow initialization failed. Detailed information can be found in the Logfile in " + _localAppFolder);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Must run before anything uses the static paths; the installation root ends with a
        /// backslash, so file names can be appended directly.
        /// </summary>
        private void SetAllPaths()
        {
            _executablePath = System.Windows.Forms.Application.ExecutablePath;
            // Example: "C:\App\bin\DIEP.exe" becomes "C:\App\bin" here, then "C:\App\" on the next
            // line, the parent of the executable's folder.
            _installationRootDirectory = _executablePath.Remove(_executablePath.LastIndexOf('\\'));
            _installationRootDirectory = _installationRootDirectory.Remove(_installationRootDirectory.LastIndexOf('\\') + 1);

            // Device description files lie under the installation root, while configuration,
            // update list and scripts live in the per-user folder under LocalApplicationData.
            _deviceDescriptionFilePath = _installationRootDirectory + "DeviceDescriptionFiles\\";


            _localAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CalteZa\DIEP\";
            _configurationFilePath = _localAppFolder + @"DIEP_Config.xml";

            _whatsNewFilePath = _localAppFolder + @"ListOfUpdates.txt";
            _recipeDirectoryPath = _localAppFolder + @"Scripts\";
            _globalScriptsPath = _localAppFolder + @"GlobalScripts\";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given; the setters here
        /// pass the name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
