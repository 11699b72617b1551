/*
 * Base for the server commands: it holds the serial messenger and one wait event that all commands
 * share, and subclasses implement Execute.
 */
using InterfaceToMSP430Library.SerialportInteraction;
using System.Threading;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal abstract class IServerCommand
    {
        protected readonly SerialportCommunication messanger;
        /// <summary>
        /// Static, so every command instance signals and waits on the same AutoResetEvent.
        /// </summary>
        protected static AutoResetEvent synchBlock = new AutoResetEvent(false);
        public abstract void Execute();
        public IServerCommand(SerialportCommunication messanger)
        {
            this.messanger = messanger;
            CoreLibrary.Logger.SetLogManager("ServerCommando");
        }
    }
}
