using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using InterfaceToMSP430Library;
using InterfaceToMSP430Library.SerialportInteraction;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One communication server for the test process, started the way the GUI starts it, in a
    /// folder of its own where the boards' serial ports appear.
    /// </summary>
    public class ServerFixture
    {
        public ICommunicationServer Server { get; }

        public ServerFixture()
        {
            // Serial answers and the handler's timeouts run on pool threads while a test blocks one.
            ThreadPool.SetMinThreads(16, 16);
            var folder = Path.Combine(Path.GetTempPath(), "diep-ports-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            USBSettings.SetToDefault();
            CommunicationServer.InitiateServer(USBSettings.GetInstance(), 1000, 100);
            Server = CommunicationServer.GetServerInstance();
        }
    }

    [CollectionDefinition("Board", DisableParallelization = true)]
    public class BoardCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// A serial port COM&lt;n&gt; in the current folder, made by socat, with the board stand-in (or
    /// any other command) behind it.
    /// </summary>
    public sealed class BoardProcess : IDisposable
    {
        private readonly Process _socat;
        private readonly string _port;

        public static BoardProcess Board(string port, params string[] boardArguments)
        {
            return new BoardProcess(port, "dotnet " + Path.Combine(AppContext.BaseDirectory, "Board.dll") + " " + string.Join(" ", boardArguments));
        }

        public BoardProcess(string port, string command)
        {
            _port = port;
            _socat = Process.Start(new ProcessStartInfo("socat", $"PTY,link={port},raw,echo=0 \"EXEC:{command}\"") { UseShellExecute = false });
            var waited = Stopwatch.StartNew();
            while (!File.Exists(port) && waited.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
            Assert.True(File.Exists(port), "socat made no port " + port);
        }

        public void Dispose()
        {
            _socat.Kill(true);
            _socat.WaitForExit();
            File.Delete(_port);
        }
    }

    internal static class Wait
    {
        /// <summary>
        /// Starts an asynchronous call and waits for its callback's result, 30 seconds at most.
        /// </summary>
        public static T For<T>(Action<TaskCompletionSource<T>> start)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            start(result);
            Assert.True(result.Task.Wait(30000), "no callback");
            return result.Task.Result;
        }

        public static void Until(Func<bool> condition)
        {
            var waited = Stopwatch.StartNew();
            while (!condition() && waited.ElapsedMilliseconds < 30000)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
