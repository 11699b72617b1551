/*
 * Runs one background worker that handles all traffic to the MSP430 over the serial port. Public
 * Invoke methods wrap each request in an IServerCommand and queue it, and the thread named
 * MSPCommunicationThread executes the queue front to back. The static AutoResetEvent wakes that
 * thread when it sleeps. The one-element _connected array and _pollingIsActive decide whether it
 * waits for a signal, drains the queue, runs the repeating routine set by SetRoutine, or runs one
 * command per signal while polling. Only one instance exists, created by InitiateServer, and
 * GetServerInstance throws until that call has been made.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using InterfaceToMSP430Library.SerialportInteraction;
using InterfaceToMSP430Library.ServerCommandos;
using InterfaceToMSP430Library.USBTransmissionFormats;
using CoreLibrary;
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.MSPAPIs;
using PHYRegisterImageLibrary.Macros;

namespace InterfaceToMSP430Library
{
    public class CommunicationServer : ICommunicationServer
    {
        /// <summary>
        /// Raised before each WaitOne so the enqueue methods know to Set the event. No line here
        /// sets it back to false, so once the worker has waited once, every later enqueue also sets
        /// the event.
        /// </summary>
        private bool _waiting = false;
        /// <summary>
        /// Static, so it is shared by every instance. An AutoResetEvent lets one WaitOne through
        /// per Set, and a Set with no waiter stays pending for the next WaitOne.
        /// </summary>
        private static AutoResetEvent synchBlock = new AutoResetEvent(false);
        private SerialportCommunication _messanger;
        private MSPCommunicationHandler _handler;
        /// <summary>
        /// Repeating job that runs when the worker is connected, not polling and the queue is
        /// empty. It receives this server so it can queue its own commands.
        /// </summary>
        private Action<ICommunicationServer, Action<bool, string>> _routine;
        private Action<bool, string> _routineCallback;
        private List<IServerCommand> _commandList;
        /// <summary>
        /// Milliseconds slept after each routine run, which sets how often the routine repeats.
        /// </summary>
        private readonly int _routineInterval;
        private static ICommunicationServer INSTANCE;
        /// <summary>
        /// Last port passed to InvokeConnectToDevice, handed to later USB settings changes.
        /// </summary>
        private ComPort _currentCOMPort;
        /// <summary>
        /// A one-element array rather than a bool, so the connect and close commands that receive
        /// this same reference can change the state the worker loop reads.
        /// </summary>
        bool[] _connected = new bool[1] { false };
        /// <summary>
        /// While true, the worker runs one command per signal instead of draining the queue.
        /// </summary>
        private bool _pollingIsActive = false;

        private CommunicationServer(USBSettings initialSettings, int timeOut, int routineInterval)
        {
            Logger.SetLogManager("CommunicationServer");

            _commandList = new List<IServerCommand>();
            // The messenger is shared with the handler and with every command this class creates.
            _messanger = SerialportCommunication.GetInstance(initialSettings);
            _handler = new MSPCommunicationHandler(_messanger, timeOut);
            _routineInterval = routineInterval;
            
            // A background thread does not keep the process alive. It starts at once and loops in
            // RunCommunicationServer without ever returning.
            Thread communicationThread = new Thread(new ThreadStart(RunCommunicationServer))
            {
                IsBackground = true,
                Name = "MSPCommunicationThread"
            };
            communicationThread.Start();
        }

        private void RunCommunicationServer()
        {
            while (true)
            {
                try
                {
                    //Is disconnected from COMport
                    if (!_connected[0])
                    {
                        // Disconnected: wait for a signal, then run exactly one command, so port
                        // listing and connect requests still run while no port is open.
                        _waiting = true;
                        synchBlock.WaitOne();

                        ExecuteNextCommand();
                    }
                    else //Is connected to a COM port
                    {
                        //Polling is active
                        if (_pollingIsActive)
                        {
                            // Polling: run one command, then block until the event is set again,
                            // so each signal gives one queued command a turn.
                            ExecuteNextCommand();
                            synchBlock.WaitOne(); //Activated by new message or Endpoll. Not by timeout.
                        }
                        else //Polling is not active
                        {
                            //Something in the commandlist
                            if (_commandList.Count != 0)
                            {
                                // Queued commands always go before the routine, so commands that a
                                // routine queues run before it is invoked again.
                                ExecuteNextCommand();
                            }//nothing in the commandlist, but a routine is set
                            else if (_routine != null)
                            {
                                ExecuteRoutine();
                            }//nothing in the commandlist, and no routine set (nothing to execute)
                            else
                            {
                                _waiting = true;
                                synchBlock.WaitOne();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception escaping a branch is logged and the loop pauses 500 ms before
                    // trying again, so the worker thread does not end on an error.
                    Logger.LogMessage(logLevel.Error, ex.Message);
                    Thread.Sleep(500);
                }
            }
        }

        private void AddNewCommand(IServerCommand newCommand)
        {
            // ExecuteNextCommand holds this lock while a command executes, so a caller on another
            // thread blocks until the running command finishes. The monitor is re-entrant, so a
            // callback on the worker thread can still queue.
            lock (_commandList)
            {
                try
                {
                    _commandList.Add(newCommand);
                    if (_waiting)
                    {
                        Logger.LogMessage(logLevel.Debug, "In Server: Waiting released by command: " + newCommand.GetType().ToString());
                        // Releases the worker if it is blocked in WaitOne. If it is not blocked,
                        // the signal stays set and its next WaitOne returns at once.
                        synchBlock.Set();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(logLevel.Error, "Error occured while adding a command to the command queue: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Drops every pending command but a close, so connect, disconnect and settings changes
        /// are not delayed behind stale sends; a pending close still runs before this one.
        /// </summary>
        private void AddNewCommandWithPriority(IServerCommand newCommand)
        {
            lock (_commandList)
            {
                try
                {
                    _commandList.RemoveAll(command => !(command is CloseConnectionCommand));
                    _commandList.Add(newCommand);
                    if (_waiting)
                    {
                        Logger.LogMessage(logLevel.Debug, "In Server: Waiting released by command: " + newCommand.GetType().ToString());
                        synchBlock.Set();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(logLevel.Error, "Error occured while adding a command with opriority to the command queue: " + ex.Message);
                }
            }
        }

        private void ExecuteNextCommand()
        {
            lock (_commandList)
            {
                try
                {
                    if (_commandList.Count == 0)
                        Logger.LogMessage(logLevel.Error, "Entered the command handling section without any command in the queue.");
                    else
                        Logger.LogMessage(logLevel.Debug, "0) Executing next command: " + _commandList[0].GetType().ToString() + ".");

                    // The command stays at the head until Execute returns and is removed only
                    // then. An empty list makes this index throw, which lands in the catch below.
                    _commandList[0].Execute();
                    _commandList.RemoveAt(0);
                }
                catch (Exception ex)
                {
                    // A failing command discards every queued command, not only itself.
                    _commandList.Clear();
                    Logger.LogMessage(logLevel.Error, "While executing a command this error occured: " + ex.Message + "\n The command list gets cleared.");
                }
            }
        }

        private void ExecuteRoutine()
        {
            // The routine gets this server and the stored callback. The sleep then holds the
            // worker for _routineInterval ms, and anything queued meanwhile waits until it ends.
            _routine?.Invoke(this, _routineCallback);
            Thread.Sleep(_routineInterval);
        }

        public static ICommunicationServer GetServerInstance()
        {
            Logger.LogMessage(logLevel.Debug, "Communicationserver Instance requested");
            if (INSTANCE != null)
                return INSTANCE;
            else
                throw new ArgumentException("MSPCommunicationServer is not instantiated");
        }

        public static ICommunicationServer InitiateServer(USBSettings initialSettings, int timeout, int routineIntervalMS)
        {
            // Only the first call builds the server. Later calls return it and ignore their
            // arguments.
            if (INSTANCE == null)
                INSTANCE = new CommunicationServer(initialSettings, timeout, routineIntervalMS);

            return INSTANCE;
        }

        public void InvokeChangeUSBSettings(USBSettings usbSettings, Action<bool> callback)
        {
            IServerCommand command = new ChangeUSBSettingsCommand(callback, _messanger, usbSettings, _currentCOMPort);
            AddNewCommandWithPriority(command);
        }

        public void InvokeCloseDeviceConnection()
        {
            // Cleared first so the worker does not start the routine again once the queue is
            // empty.
            _routine = null;
            IServerCommand command = new CloseConnectionCommand(_connected, _messanger);
            AddNewCommandWithPriority(command);
        }

        public void InvokeConnectToDevice(ComPort targetDevice, Action<bool> callback)
        {
            // Stored so later USB settings changes are given this port.
            _currentCOMPort = targetDevice;
            IServerCommand command = new ConnectToDeviceCommand(_connected, _messanger, targetDevice, callback);
            AddNewCommandWithPriority(command);
        }

        public void InvokeGetAllMSPDevices(Action<bool, List<MSPDevice>, string> callBack, bool allowAllManufacturer)
        {
            IServerCommand command = new GetAllMSPDevicesCommand(_messanger, _handler, allowAllManufacturer, callBack);
            AddNewCommandWithPriority(command);
        }

        public void InvokeGetAllPossibleComports(Action<bool, List<ComPort>> callBack)
        {
            IServerCommand command = new GetAllPossibleComportsCommand(_messanger, callBack);
            AddNewCommandWithPriority(command);
        }

        public void InvokeSendMessages(List<USBTransmissionFormat> message, Action<bool, List<string>> callbackFunction)
        {
            // Ordinary sends queue behind pending commands instead of clearing them.
            IServerCommand command = new SendCommand(_messanger, _handler, message, callbackFunction);
            AddNewCommand(command);
        }

        public void InvokeSendMessages(USBTransmissionFormat message, Action<bool, string> callbackFunction)
        {
            IServerCommand command = new SendCommand(_messanger, _handler, message, callbackFunction);
            AddNewCommand(command);
        }

        public void SetRoutine(Action<ICommunicationServer, Action<bool, string>> routine, Action<bool, string> routineCallback)
        {
            _routine = routine;
            _routineCallback = routineCallback;
        }

        /// <summary>
        /// Will send a initialization message and handle the response according to the MSP RAPID USB Interface protocol.
        /// </summary>
        /// <param name="selectedCOMPort">The selected ComPort</param>
        /// <param name="handleInitializationFeedback">The delegat function that should be executed after the response was received, or a timeout occured</param>
        public void InvokeInitializationMessage(ComPort selectedCOMPort, Action<bool, string, MSPDevice> handleInitializationFeedback)
        {
            IServerCommand command = new SendInitializationMessageCommand(_messanger, _handler, selectedCOMPort, handleInitializationFeedback);
            AddNewCommand(command);
        }

        /// <summary>
        /// This will initiate a flow to ask the connected MSP430 regulary for the current value of the given register. The time difference
        /// between the asking is controlled by timeStepwidth.
        /// </summary>
        /// <param name="timeStepwidth">The time difference between polling requests</param>
        /// <param name="activeMMD">The mmds of the register that should be polled</param>
        /// <param name="activeRegister">The registers that should be polled</param>
        /// <param name="pollingCallback">The delegate to the function that should be called with the current value</param>
        public void InvokeRegisterPolling(string phyID, int timeStepwidth, List<HexVal_2Byte> activeRegister, List<HexVal_1Byte> activeMMD ,List<string> writeCommands ,Action<string> pollingCallback)
        {
            IServerCommand pollRequest = new PollRequestCommand(_messanger, _handler, phyID, timeStepwidth, activeRegister, activeMMD, writeCommands, pollingCallback);
            AddNewCommand(pollRequest);
            // The flag is raised after queueing and the event is set whether or not the worker was
            // marked as waiting. A blocked worker therefore wakes and, while connected, handles
            // the poll command in the polling branch.
            _pollingIsActive = true;
            synchBlock.Set();
        }

        public void EndPolling()
        {
            IServerCommand endPoll = new EndPollRequestCommand(_messanger);
            // The flag is cleared and any stale signal dropped before queueing, so the wake from
            // AddNewCommand runs the stop command outside polling mode and the routine resumes.
            _pollingIsActive = false;
            synchBlock.Reset();
            AddNewCommand(endPoll);
        }
    }
    /// <summary>
    /// Queued by EndPolling. Its Execute passes the stop string to the messenger's EndPolling.
    /// </summary>
    class EndPollRequestCommand : IServerCommand
    {
        private const string stopString = "X";

        public EndPollRequestCommand(SerialportCommunication messanger) : base(messanger)
        {
        }

        public override void Execute()
        {
            messanger.EndPolling(stopString);
        }
    }
}
