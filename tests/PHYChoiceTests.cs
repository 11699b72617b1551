/*
 * Builds a throwaway installation with one register image and two global scripts, then runs two
 * boards on COM5 and COM6 with different register presets. It checks what the collector fills into
 * each PHY of the found devices. GetCorrespondingPRIFiles attaches the image and the script, and
 * sets each PHY's master/slave and autonomous states from its own board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DIEP_GUI;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PHY choice's collector, run over the boards a device search found.
    /// </summary>
    [Collection("Board")]
    public class PHYChoiceTests
    {
        private readonly ICommunicationServer _server;

        public PHYChoiceTests(ServerFixture fixture)
        {
            _server = fixture.Server;
        }

        /// <summary>
        /// A register image for the PHY type whose read macros give master/slave from bits 3-2 and
        /// autonomous/managed from bits 1-0 of register 1F 0010, and a global script for that type.
        /// </summary>
        private static (string images, string scripts) InstallationFolders()
        {
            var root = Path.Combine(Path.GetTempPath(), "diep-" + Guid.NewGuid());
            var images = Directory.CreateDirectory(Path.Combine(root, "DeviceDescriptionFiles")).FullName;
            var scripts = Directory.CreateDirectory(Path.Combine(root, "GlobalScripts")).FullName;
            var image = File.ReadAllText(RegisterImageTests.DataPath("PRI_Test.xml"));
            // The greedy match with Singleline spans from the first opening ReadMacro tag to the
            // last closing one. The whole span is replaced by two renamed copies of itself.
            var readMacro = Regex.Match(image, "<d3p1:ReadMacro>.*</d3p1:ReadMacro>", RegexOptions.Singleline).Value;
            image = image.Replace(readMacro, readMacro.Replace("LinkStatus", "GetMasterSlave").Replace("Down", "Slave").Replace(" Up", "Master")
                + readMacro.Replace("LinkStatus", "BootstrapAutonomous").Replace("3-2", "1-0").Replace("Down", "Managed").Replace(" Up", "Autonomous"));
            File.WriteAllText(Path.Combine(images, "DP83TG720_Test.xml"), image);
            var script = File.ReadAllText(RegisterImageTests.DataPath("GlobalScript_Test.xml"));
            File.WriteAllText(Path.Combine(scripts, "Other.xml"), script);
            // Other.xml keeps the GS data type. Only the copy typed DP83TG720_1 ends up on a PHY,
            // as the test checks.
            File.WriteAllText(Path.Combine(scripts, "DP83TG720.xml"), script.Replace("<DataType>GS<", "<DataType>DP83TG720_1<"));
            return (images, scripts);
        }

        [Fact]
        public void EachPHYGetsItsImageScriptsAndTheStatesOfItsOwnBoard()
        {
            var (images, scripts) = InstallationFolders();
            // COM5's 0004 has 01 in bits 3-2 and 00 in bits 1-0, giving Master and Managed. COM6's
            // 0001 has 00 and 01, giving Slave and Autonomous. The two boards use PHY numbers 1
            // and 2.
            using (BoardProcess.Board("COM5", "EvalBoard", "2.6", "1/DP83TG720/4", "011F0010=0004"))
            using (BoardProcess.Board("COM6", "EvalBoard", "2.6", "2/DP83TG720/4", "021F0010=0001"))
            {
                var devices = Wait.For<List<MSPDevice>>(done => _server.InvokeGetAllMSPDevices((success, found, feedback) => done.SetResult(found), false));
                var collector = new InitialDeviceProperiesCollector(devices, images, scripts);
                for (int run = 0; run < 2; run++)
                {
                    // States are cleared before each run, so the second run must set them again
                    // rather than keep the first run's values.
                    devices.SelectMany(device => device.Phys).ToList().ForEach(phy => phy.masterSlaveStatus = phy.autonomousStatus = null);
                    collector.GetCorrespondingPRIFiles();
                    foreach (var (port, masterSlave, autonomous) in new[] { ("COM5", "Master", "Managed"), ("COM6", "Slave", "Autonomous") })
                    {
                        var phy = devices.Single(device => device.ComPort.PortName == port).Phys.Single();
                        // The single image found for the PHY must also be its active one.
                        Assert.Same(Assert.Single(phy.AllPossiblePRI), phy.ActivePRI);
                        Assert.Equal("DP83TG720_1", Assert.Single(phy.AllGlobalScripts).DataType);
                        Assert.Equal((masterSlave, autonomous), (phy.masterSlaveStatus, phy.autonomousStatus));
                    }
                }
                // Waits until the serial port is closed before the using blocks stop the boards.
                Wait.Until(() => !SerialportCommunication.GetInstance(USBSettings.GetInstance()).IsOpened());
            }
        }
    }
}
