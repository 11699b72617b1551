/*
 * Lists the COM ports visible on the machine without opening any of them, and hands the list to
 * the caller's callback. An exception while collecting the list is logged and reported as (false,
 * null). An empty list is still reported as success.
 */
using InterfaceToMSP430Library.Exceptions;
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using System;
using System.Collections.Generic;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class GetAllPossibleComportsCommand : IServerCommand
    {
        private Action<bool, List<ComPort>> _callBack;
        private DeviceInformation _devInfos = new DeviceInformation();

        public GetAllPossibleComportsCommand(SerialportCommunication messanger, Action<bool, List<ComPort>> callBack) : base(messanger)
        {
            _devInfos.ConnectionInitialize();
            _callBack = callBack;
        }
        
        public override void Execute()
        {
            try
            {
                // Fills ComPortInfo; the constructor has already called ConnectionInitialize.
                _devInfos.GenerateComPortInfos();
                List<ComPort> list = _devInfos.ComPortInfo;
                _callBack.Invoke(true, list);
            }
            catch (Exception e)
            {
                CoreLibrary.Logger.LogMessage(CoreLibrary.logLevel.Error, "While executing GetAllPossibleComportsCommand this error occured: " + e.Message);
                _callBack.Invoke(false, null);
            }            
        }
    }
}
