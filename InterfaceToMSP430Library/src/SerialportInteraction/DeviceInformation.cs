/*
 * Lists the local machine's serial ports through WMI and keeps each one as a ComPort holding a
 * port name and its full caption. GenerateComPortInfos empties the list and sets the machine name
 * and namespace path. ConnectionInitialize then applies the impersonation options and connects the
 * scope, and the query runs over that scope. Only Plug and Play entities that report no
 * configuration error and whose caption contains "(COM" become entries.
 */
using InterfaceToMSP430Library.PhysicalDevices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace InterfaceToMSP430Library.SerialportInteraction
{
    public class DeviceInformation
    {

        /// <summary>
        /// Options copied onto the scope at each connect, filled by SetConnectionSettings just
        /// before.
        /// </summary>
        private ConnectionOptions processConnectionOption;
        private ManagementScope connectionscope;
        private string machineName;
        private List<ComPort> comPortInfo;


        /// <summary>
        /// WMI namespace appended to the machine name; ConnectionInitialize reads both, so they
        /// must be set before it runs, as GenerateComPortInfos does.
        /// </summary>
        private string path;


        public List<ComPort> ComPortInfo
        {
            get { return comPortInfo; }
            set { comPortInfo = value; }
        }

        public DeviceInformation()
        {
            processConnectionOption = new ConnectionOptions();
            connectionscope = new ManagementScope();
            ComPortInfo = new List<ComPort>();
        }

        public void ConnectionInitialize()
        {
            SetConnectionSettings();

            // With machine name MYPC and path \root\CIMV2 this gives \\MYPC\root\CIMV2.
            connectionscope.Path = new ManagementPath(@"\\" + machineName + path);
            connectionscope.Options = processConnectionOption;         
            connectionscope.Connect();
        }

        private void SetConnectionSettings()
        {
            processConnectionOption.Impersonation = ImpersonationLevel.Impersonate;
            processConnectionOption.Authentication = AuthenticationLevel.Default;
            processConnectionOption.EnablePrivileges = true;
        }


        public void GenerateComPortInfos()
        {
            // Cleared first so a repeated scan replaces the ports instead of adding duplicates.
            ComPortInfo.Clear();

            machineName = Environment.MachineName;

            path= @"\root\CIMV2";
            ConnectionInitialize();

            // ConfigManagerErrorCode 0 keeps only devices that work without a configuration error.
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            ManagementObjectSearcher comPortSearcher = new ManagementObjectSearcher(connectionscope, objectQuery);

            using (comPortSearcher)
            {
                string caption = null;


                foreach (ManagementObject obj in comPortSearcher.Get())
                {
                    if (obj != null)
                    {
                        object captionObj = obj["Caption"];   // Default USB Serial COM Captions: Caption = "USB Serial Port (COM4)" | "Bluetooth Serial Port" (COM5) 
                        if (captionObj != null)
                        {
                            caption = captionObj.ToString();    // eg. USB Serial Port (COM4) | Standard Serial Port over Bluetooth link (COM5)
                            if (caption.Contains("(COM"))       // Bypass "Bluetooth Serial Port (COM8)",other like "Bluetooth Incoming Serial Port" (with No (COM)), but both have same Name = "Standard Serial Port over Bluetooth link"
                            {
                                // Example: "USB Serial Port (COM4)" gives "(COM4)" from the last
                                // "(COM", then "COM4" once the brackets are removed; the whole
                                // caption becomes the description.
                                string portNum = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty); 
                                ComPort universalPort = new ComPort(portNum, caption);
                                ComPortInfo.Add(universalPort);
                            }
                        }
                    }
                }
            }
        }
    }
}
