/*
 * Declares the operations a communication server offers: listing ports and MSP devices, connecting
 * and disconnecting, sending messages, changing USB settings, running a routine and polling
 * registers. Each Invoke method returns void and hands its outcome to a callback passed in by the
 * caller.
 */
using InterfaceToMSP430Library.PhysicalDevices;
using InterfaceToMSP430Library.SerialportInteraction;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;
using System.Collections.Generic;
using CoreLibrary.NumberFormats;

namespace InterfaceToMSP430Library
{
    public interface ICommunicationServer
    {
        void InvokeGetAllMSPDevices(Action<bool, List<MSPDevice>, string> callBack, bool allowAllManufacturer);
        void InvokeGetAllPossibleComports(Action<bool, List<ComPort>> callBack);
        /// <summary>
        /// Takes a batch of messages and answers with a list of strings, while the overload below
        /// takes one message and answers with one string.
        /// </summary>
        void InvokeSendMessages(List<USBTransmissionFormat> message, Action<bool, List<string>> callbackFunction);
        void InvokeSendMessages(USBTransmissionFormat message, Action<bool, string> callbackFunction);
        void InvokeConnectToDevice(ComPort targetDevice, Action<bool> callback);
        void InvokeCloseDeviceConnection();

        void InvokeChangeUSBSettings(USBSettings usbSettings, Action<bool> callback);

        /// <summary>
        /// The routine's signature takes a server and a callback of the same type as
        /// routineCallback.
        /// </summary>
        void SetRoutine(Action<ICommunicationServer, Action<bool, string>> routine, Action<bool, string> routineCallback);

        void InvokeInitializationMessage(ComPort selectedCOMPort, Action<bool, string, MSPDevice> handleInitializationFeedback);

        /// <summary>
        /// Register addresses and MMD values come as typed hex values, while deciVal and the write
        /// commands are plain strings; each poll result reaches pollingCallback as one string.
        /// </summary>
        void InvokeRegisterPolling(string deciVal, int timeStepwidth, List<HexVal_2Byte> activeRegister, List<HexVal_1Byte> activeMMD, List<string> writeCommands, Action<string> pollingCallback);

        // Ends the polling
        void EndPolling();
    }
}
