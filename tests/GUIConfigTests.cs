/*
 * Loads a temporary copy of the shipped configuration and checks its serial settings and timings.
 * It then saves a change and restores the defaults, reloading each time to see what reached the
 * file. CurrentSettings is the USBSettings singleton, so the baud rate set on the singleton is
 * what SaveConfig writes.
 */
using System;
using System.IO;
using System.IO.Ports;
using DIEP_GUI;
using InterfaceToMSP430Library.SerialportInteraction;
using Xunit;

namespace Tests
{
    public class GUIConfigTests
    {
        [Fact]
        public void ShippedConfigurationLoadsSavesAndRestoresDefaults()
        {
            // A copy under a fresh name keeps the shipped file unchanged and lets the test write
            // freely.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(RegisterImageTests.DataPath("DIEP_Config.xml"), path);

            var config = GUIConfig.LoadInstance(path);
            Assert.Same(USBSettings.GetInstance(), config.CurrentSettings);
            Assert.Equal((115200, 8, true, Handshake.None, Parity.None, StopBits.One),
                (config.CurrentSettings.BoudRate, config.CurrentSettings.DataBits, config.CurrentSettings.DiscardNull,
                 config.CurrentSettings.Handshake, config.CurrentSettings.Parity, config.CurrentSettings.StopBits));
            Assert.Equal((500, 200, 0), (config.Timeout, config.RoutineIntervall, config.CriticalRegionHandling));
            Assert.Null(config.InitializeRecipes);

            config.Timeout = 1000;
            USBSettings.GetInstance().BoudRate = 9600;
            config.SaveConfig();
            var changed = GUIConfig.LoadInstance(path);
            Assert.Equal((1000, 9600), (changed.Timeout, USBSettings.GetInstance().BoudRate));

            changed.SetToDefault();
            var restored = GUIConfig.LoadInstance(path);
            Assert.Equal((500, 115200), (restored.Timeout, USBSettings.GetInstance().BoudRate));
            File.Delete(path);
        }
    }
}
