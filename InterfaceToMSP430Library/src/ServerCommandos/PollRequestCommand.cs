/*
 * Packs a polling request into a command: the constructor stores the PHY id, time step width, MMD
 * and register lists, write commands and polling callback, and Execute hands them to
 * MSPCommunicationHandler.SendPollingRequest. The port isn't touched here.
 */
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.SerialportInteraction;
using System;
using System.Collections.Generic;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class PollRequestCommand : IServerCommand
    {
        private string _phyID;
        private int _timeStepwidth;
        private List<HexVal_2Byte> _activeRegister;
        private List<HexVal_1Byte> _activeMMD;
        private List<string> _writeCommands;
        private Action<string> _pollingCallback;
        private MSPCommunicationHandler _handler;

        public PollRequestCommand(SerialportCommunication messanger, MSPCommunicationHandler handler, string phyID, int timeStepwidth, List<HexVal_2Byte> activeRegister, List<HexVal_1Byte> activeMMD, List<string> writeCommands, Action<string> pollingCallback) : base(messanger)
        {
            _phyID = phyID;
            _timeStepwidth = timeStepwidth;
            _activeRegister = activeRegister;
            _activeMMD = activeMMD;
            _pollingCallback = pollingCallback;
            _handler = handler;
            _writeCommands = writeCommands;
        }

        public override void Execute()
        {
            // The handler takes the MMD list before the register list, the reverse of the
            // constructor's order, so take care when changing either signature.
            _handler.SendPollingRequest(_phyID, _timeStepwidth, _activeMMD, _activeRegister, _writeCommands, _pollingCallback);
        }
    }
}
