/*
 * Runs each of the communication server's jobs against board processes started per test, and
 * checks the values and texts its callbacks hand back. Each test starts its boards through Start
 * or a using block and drives the server from the shared fixture. It blocks on Wait until a
 * callback delivers a result, so the server's asynchronous calls read as sequential steps. Dispose
 * closes the server's connection before it stops the boards. The Board collection keeps these
 * tests from running in parallel with other tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.MSPAPIs;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using InterfaceToMSP430Library.USBTransmissionFormats;
using PHYRegisterImageLibrary;
using SerializableMSPCommandoLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The communication jobs, run through the communication server against the board stand-in.
    /// </summary>
    [Collection("Board")]
    public class CommunicationTests : IDisposable
    {
        /// <summary>
        /// PHY number 1 is the one that the messages in this class address, and each EvalBoard
        /// lists a PHY under that number.
        /// </summary>
        private static readonly DeciVal_2Bit phy1 = new DeciVal_2Bit(1);
        private readonly ICommunicationServer _server;
        /// <summary>
        /// Boards handed to Start are stopped in Dispose after each test, while boards in using
        /// blocks stop themselves.
        /// </summary>
        private readonly List<BoardProcess> _boards = new List<BoardProcess>();

        public CommunicationTests(ServerFixture fixture)
        {
            _server = fixture.Server;
        }

        /// <summary>
        /// Closes the connection while the boards still run, then stops them.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
            _boards.ForEach(board => board.Dispose());
        }

        private void CloseConnection()
        {
            _server.InvokeCloseDeviceConnection();
            // InvokeCloseDeviceConnection gives no callback, so this polls the serial port
            // singleton for up to 30 seconds until it reports closed, before the caller goes on.
            Wait.Until(() => !SerialportCommunication.GetInstance(USBSettings.GetInstance()).IsOpened());
        }

        private BoardProcess Start(BoardProcess board)
        {
            _boards.Add(board);
            return board;
        }

        private static BoardProcess EvalBoard(string port = "COM5", params string[] registers)
        {
            return BoardProcess.Board(port, new[] { "EvalBoard", "2.6", "1/DP83TG720/4", "2/DP83TC812/CS2.0" }.Concat(registers).ToArray());
        }

        private MSPDevice Identify(string port)
        {
            // The initialization callback yields the identified device, or null for a board the
            // server refuses, as the too-old board shows below. The assert turns that null into a
            // failure here.
            var answer = Wait.For<MSPDevice>(done => _server.InvokeInitializationMessage(new ComPort(port, ""), (success, text, device) => done.SetResult(device)));
            Assert.NotNull(answer);
            return answer;
        }

        private MSPDevice Connect(string port)
        {
            var device = Identify(port);
            // Connecting needs the ComPort that identification found, and the callback's bool, the
            // connect result, must be true.
            Assert.True(Wait.For<bool>(done => _server.InvokeConnectToDevice(device.ComPort, done.SetResult)));
            return device;
        }

        private string Send(USBTransmissionFormat message)
        {
            // The answer text is the register value in hex, or "Timeout" when the board stays
            // silent; the success flag is dropped.
            return Wait.For<string>(done => _server.InvokeSendMessages(message, (success, answer) => done.SetResult(answer)));
        }

        private List<string> Send(List<USBTransmissionFormat> messages)
        {
            // Several messages go as one job, with one answer per message in sending order.
            return Wait.For<List<string>>(done => _server.InvokeSendMessages(messages, (success, answers) => done.SetResult(answers)));
        }

        private static USBTransmissionFormat Message(MSPDevice device, string mmd, string register, string value = null)
        {
            // With value null this builds a read of the register, otherwise a write of that value,
            // and the tests expect a write to answer with the value written.
            return device.Api.GiveSupportedUSBTransmissionFormat(phy1, new HexVal_1Byte(mmd), new HexVal_2Byte(register), value == null ? null : new HexVal_2Byte(value));
        }

        [Fact]
        public void DeviceSearchFindsBoardsAndNamesTooOldOnes()
        {
            using (EvalBoard())
            using (BoardProcess.Board("COM6", "OldBoard", "2.4", "1/DP83TG720/4"))
            {
                // The board writes its version with a dot, also where a comma is the decimal separator.
                var culture = CultureInfo.DefaultThreadCurrentCulture;
                // German culture makes the comma the decimal separator, and finally puts the old
                // setting back so no later test runs under it.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                try
                {
                    // OldBoard, with version 2.4, is identified as null, because the board is
                    // refused.
                    Assert.Null(Wait.For<MSPDevice>(done => _server.InvokeInitializationMessage(new ComPort("COM6", ""), (success, text, device) => done.SetResult(device))));
                    // Under this culture too, the search over both ports keeps only COM5.
                    Assert.Single(Wait.For<List<MSPDevice>>(done => _server.InvokeGetAllMSPDevices((s, d, f) => done.SetResult(d), false)));
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                }
                // Both values of the manufacturer switch must give the same single board and the
                // same feedback.
                foreach (var allowAllManufacturer in new[] { false, true })
                {
                    var (success, devices, feedback) = Wait.For<(bool, List<MSPDevice>, string)>(done =>
                        _server.InvokeGetAllMSPDevices((s, d, f) => done.SetResult((s, d, f)), allowAllManufacturer));

                    Assert.True(success);
                    var device = Assert.Single(devices);
                    Assert.Equal("COM5", device.ComPort.PortName);
                    Assert.Equal("EvalBoard", device.BoardType.Trim());
                    Assert.Equal(new[] { 1, 2 }, device.Phys.Select(p => p.PhyID));
                    Assert.Equal("DP83TG720", device.Phys[0].PhyType);
                    Assert.Equal("CS1.1", device.Phys[0].PhyRevision);
                    // The feedback names the refused port and carries the word lower, about its
                    // version.
                    Assert.Contains("COM6", feedback);
                    Assert.Contains("lower", feedback);
                }
            }

            // Both using blocks have ended by this point, so no port is left: the search fails,
            // gives a null list and the fixed message.
            var (found, none, message) = Wait.For<(bool, List<MSPDevice>, string)>(done =>
                _server.InvokeGetAllMSPDevices((s, d, f) => done.SetResult((s, d, f)), false));
            Assert.False(found);
            Assert.Null(none);
            Assert.Equal("No COM port was detected", message);
        }

        [Fact]
        public void ManualConnectionListsPortsAndIdentifiesTheBoard()
        {
            Start(EvalBoard());
            // Only the COM5 board runs, so exactly one port is listed, and its description carries
            // the port name in parentheses.
            var ports = Wait.For<List<ComPort>>(done => _server.InvokeGetAllPossibleComports((success, list) => done.SetResult(list)));
            var port = Assert.Single(ports);
            Assert.Equal("COM5", port.PortName);
            Assert.Contains("(COM5)", port.Description);

            var device = Identify(port.PortName);
            Assert.Equal("EvalBoard", device.BoardType.Trim());
            Assert.Contains(device.DeviceInfos, info => info.StartsWith("Mode:") && info.Contains("Managed"));
            Assert.Equal(4, device.DeviceInfos.Count);
            Assert.Equal(new[] { "DP83TG720", "DP83TC812" }, device.Phys.Select(p => p.PhyType));
        }

        [Fact]
        public void RegisterWriteIsReadBackSingleAndAsList()
        {
            // The preset makes register 0010 of MMD 1F start at 0005, so the first read has a
            // known value.
            Start(EvalBoard("COM5", "011F0010=0005"));
            var device = Connect("COM5");
            Assert.Equal("0005", Send(Message(device, "1F", "0010")));
            // The write answers with 0007, and the read after it shows the value stuck.
            Assert.Equal("0007", Send(Message(device, "1F", "0010", "0007")));
            Assert.Equal("0007", Send(Message(device, "1F", "0010")));

            // In a list the messages run in order, so the write of 00AB to 0011 comes before its
            // read. The last read uses MMD 00, a different address from the one written, and gives
            // 0000.
            var answers = Send(new List<USBTransmissionFormat> { Message(device, "1F", "0011", "00AB"), Message(device, "1F", "0011"), Message(device, "1F", "0010"), Message(device, "00", "0011") });
            Assert.Equal(new[] { "00AB", "00AB", "0007", "0000" }, answers);
        }

        [Fact]
        public void CloseFollowedAtOnceByConnectReachesTheOtherBoard()
        {
            Start(EvalBoard("COM5", "011F0010=0005"));
            Start(EvalBoard("COM6", "011F0010=0006"));
            // COM6 is identified without connecting, then COM5 is connected, so both devices are
            // at hand and COM5 is open first.
            var boards = new[] { Identify("COM6"), Connect("COM5") };
            // The close may still be queued when the connect comes: it must run first either way.
            for (int step = 0; step < 4; step++)
            {
                _server.InvokeCloseDeviceConnection();
                Assert.True(Wait.For<bool>(done => _server.InvokeConnectToDevice(boards[step % 2].ComPort, done.SetResult)));
                // Even steps reach boards[0], COM6, which answers its preset 0006, and odd steps
                // reach COM5 with 0005. Step 0 closes COM5 and opens COM6, and step 1 goes back. A
                // wrong value means the read went to the board of the earlier connection.
                Assert.Equal(step % 2 == 0 ? "0006" : "0005", Send(Message(boards[step % 2], "1F", "0010")));
            }
        }

        [Fact]
        public void BoardThatDoesNotAnswerGivesTimeout()
        {
            // The port exists, but the process behind it is sleep, so no answer ever comes.
            Start(new BoardProcess("COM7", "sleep 60"));
            // Connecting succeeds without any answer, and with no identified device the message is
            // built from the minimum API.
            Assert.True(Wait.For<bool>(done => _server.InvokeConnectToDevice(new ComPort("COM7", ""), done.SetResult)));
            var message = MSPAPIFactory.CreateMinimumMSPAPI().GiveSupportedUSBTransmissionFormat(phy1, new HexVal_1Byte("1F"), new HexVal_2Byte("0010"));
            Assert.Equal("Timeout", Send(message));
            // Each message of a list gets its own Timeout text.
            Assert.Equal(new[] { "Timeout", "Timeout" }, Send(new List<USBTransmissionFormat> { message, message }));
            var image = PHYRegisterImageFactory.LoadRegisterImage(RegisterImageTests.DataPath("PRI_Test.xml"));
            var loopOn = new MSPMacroHandler(MSPAPIFactory.CreateMinimumMSPAPI(), phy1).GetWriteMacroDelegate(image.Metadata.WriteMacros[0]);
            // A write macro against the silent board reports failure in its callback.
            Assert.False(Wait.For<bool>(done => loopOn(_server, (success, answers) => done.SetResult(success))));
        }

        [Fact]
        public void MacrosReadStatusAndWriteOnlyTheirBitfields()
        {
            var image = PHYRegisterImageFactory.LoadRegisterImage(RegisterImageTests.DataPath("PRI_Test.xml"));
            // FFF4 has 01 in bits 3-2, which the first read macro of the test image names Up.
            Start(EvalBoard("COM5", "011F0010=FFF4"));
            var device = Connect("COM5");
            var handler = new MSPMacroHandler(device.Api, phy1);
            var readLinkStatus = handler.GetReadMacroDelegate(image.Metadata.ReadMacros[0]);

            Assert.Equal((true, "Up"), Wait.For<(bool, string)>(done => readLinkStatus(_server, (s, text) => done.SetResult((s, text)))));
            Send(Message(device, "1F", "0010", "FFF8"));
            // After FFF8, bits 3-2 hold 10, a value the macro has no name for, so it fails and
            // gives the raw bits.
            Assert.Equal((false, "10"), Wait.For<(bool, string)>(done => readLinkStatus(_server, (s, text) => done.SetResult((s, text)))));

            var loopOn = handler.GetWriteMacroDelegate(image.Metadata.WriteMacros.Single(m => m.MacroName == "Loop_on"));
            var written = Wait.For<List<string>>(done => loopOn(_server, (s, answers) => done.SetResult(answers)));
            // Loop_on sends one write, answered FFFD. The upper FFF of FFF8 stays, and only the
            // low four bits change from 1000 to 1101.
            Assert.Equal(new[] { "FFFD" }, written);
            Assert.Equal("FFFD", Send(Message(device, "1F", "0010")));
        }

        [Fact]
        public void RoutineRunsWhileConnectedAndStopsWhenClosed()
        {
            var image = PHYRegisterImageFactory.LoadRegisterImage(RegisterImageTests.DataPath("PRI_Test.xml"));
            // Preset 0004 puts 01 in bits 3-2, so each routine run gives Up.
            Start(EvalBoard("COM5", "011F0010=0004"));
            var device = Identify("COM5");
            var results = new List<string>();
            // Set from the connection's callback, the way the control bar sets its signal-quality routine.
            Assert.True(Wait.For<bool>(done => _server.InvokeConnectToDevice(device.ComPort, connected =>
            {
                // The routine's callback runs off the test thread, so results is only touched
                // under its lock.
                _server.SetRoutine(new MSPMacroHandler(device.Api, phy1).GetReadMacroDelegate(image.Metadata.ReadMacros[0]),
                    (success, text) => { lock (results) results.Add(text); });
                done.SetResult(connected);
            })));
            Wait.Until(() => { lock (results) return results.Count >= 3; });
            lock (results) Assert.All(results, text => Assert.Equal("Up", text));

            CloseConnection();
            // The pause lets a run already under way finish, and after it the count must not grow
            // for a full second.
            Thread.Sleep(500);
            int count;
            lock (results) count = results.Count;
            Thread.Sleep(1000);
            lock (results) Assert.Equal(count, results.Count);
        }

        [Fact]
        public void PollingSendsLinesUntilEnded()
        {
            var image = PHYRegisterImageFactory.LoadRegisterImage(RegisterImageTests.DataPath("PRI_Test.xml"));
            Start(EvalBoard("COM5", "011F0010=0005"));
            var device = Connect("COM5");
            var received = "";
            var gate = new object();
            var routineRuns = 0;
            // Counting routine runs lets the end of the test check that the routine runs again
            // after polling ends.
            _server.SetRoutine(new MSPMacroHandler(device.Api, phy1).GetReadMacroDelegate(image.Metadata.ReadMacros[0]), (success, text) => Interlocked.Increment(ref routineRuns));
            // Polls registers 0010 and 0011 of MMD 1F on PHY 1 with interval argument 100, after
            // first sending the write of ABCD to 0011. Each pass arrives as a line such as 0005
            // ABCD, holding the register values in list order.
            void StartPolling(Action<string> callback) => _server.InvokeRegisterPolling(phy1.DeciVal, 100, new List<HexVal_2Byte> { new HexVal_2Byte("0010"), new HexVal_2Byte("0011") },
                new List<HexVal_1Byte> { new HexVal_1Byte("1F"), new HexVal_1Byte("1F") },
                new List<string> { Message(device, "1F", "0011", "ABCD").TransmissionMessage }, callback);
            var earlier = 0;
            // Started again while it runs, as a second press on Start does: only the later callback gets the lines.
            StartPolling(chunk => Interlocked.Increment(ref earlier));
            Wait.Until(() => Volatile.Read(ref earlier) > 0);
            StartPolling(chunk => { lock (gate) received += chunk; });
            // More than four pieces after splitting means at least four complete lines, since the
            // last piece may be cut off.
            Wait.Until(() => { lock (gate) return received.Split('\n').Length > 4; });
            var earlierChunks = Volatile.Read(ref earlier);
            // The last piece is skipped because a chunk can end mid-line.
            lock (gate) Assert.All(received.Split('\n').SkipLast(1), line => Assert.Equal("0005 ABCD", line));

            _server.EndPolling();
            // A chunk already in flight may still land in the first second. The second second must
            // add nothing, and the replaced first callback must not have run since.
            Thread.Sleep(1000);
            string stopped;
            lock (gate) stopped = received;
            Thread.Sleep(1000);
            lock (gate) Assert.Equal(stopped, received);
            Assert.Equal(earlierChunks, Volatile.Read(ref earlier));
            // The routine resumes after polling without another command to wake the server.
            var runs = Volatile.Read(ref routineRuns);
            // More than two further runs show that the routine resumed by itself.
            Wait.Until(() => Volatile.Read(ref routineRuns) > runs + 2);
            // ABCD is still in 0011, written by the polling's start message.
            Assert.Equal("ABCD", Send(Message(device, "1F", "0011")));
        }

        [Fact]
        public void SerialSettingsChangeKeepsTheConnection()
        {
            Start(EvalBoard("COM5", "011F0010=0005"));
            var device = Connect("COM5");
            var settings = USBSettings.GetInstance();
            // This changes the settings singleton that the server and fixture share, so finally
            // puts the defaults back for the other tests.
            settings.BoudRate = 9600;
            try
            {
                Assert.True(Wait.For<bool>(done => _server.InvokeChangeUSBSettings(settings, done.SetResult)));
                // The board still answers after the change, without a new connect.
                Assert.Equal("0005", Send(Message(device, "1F", "0010")));
            }
            finally
            {
                USBSettings.SetToDefault();
            }
        }

        [Fact]
        public void RecipeCommandsReachTheBoard()
        {
            // The recipe has one command in each of the spaced, simple and MMD forms, and the
            // simple write sets 0014 to 0042.
            var recipe = RecipeTests.LoadRecipe("1F 0012 1234|set", "00140042=/", "1F0012^/");
            Start(EvalBoard());
            var device = Connect("COM5");
            // The spaced write answers 1234, the simple write answers 0042, and the MMD read finds
            // 1234 again.
            Assert.Equal(new[] { "1234", "0042", "1234" }, Send(recipe.RecipeFormatCommands.ConvertAll(c => c.Command)));
            Assert.Equal("1234", Send(Message(device, "1F", "0012")));
            // A SimpleTransmission without a value reads 0014 back, as the recipe set it.
            Assert.Equal("0042", Send(new SimpleTransmission(phy1, new HexVal_2Byte("0014"))));
        }
    }
}
