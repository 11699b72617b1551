/*
 * Closes the shared port and clears the shared connection flag.
 */
using InterfaceToMSP430Library.SerialportInteraction;

namespace InterfaceToMSP430Library.ServerCommandos
{
    internal class CloseConnectionCommand : IServerCommand
    {

        /// <summary>
        /// One-element array shared with the creator, so the cleared flag is visible to it.
        /// </summary>
        private bool[] _connected;

        public CloseConnectionCommand(bool[] connected, SerialportCommunication messanger) : base(messanger)
        {
            _connected = connected;
        }

        public override void Execute()
        {
            //Close Connection

            messanger.CloseConnection();
            _connected[0] = false;
        }
    }
}
