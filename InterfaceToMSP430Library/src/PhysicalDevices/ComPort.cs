namespace InterfaceToMSP430Library.PhysicalDevices
{

    /// <summary>
    /// This represents a COMPort. These Classes are filled with for the User recognizable information, 
    /// so that the user does not have to deal with the Windows Com Port numbering explicitly.
    /// These classes should be just used as an immutable representation as port containers.
    /// </summary>
    public class ComPort
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="name">The name how windows identifies the com port</param>
        /// <param name="discr">Description, mostly the device with the com port is attached to.</param>
        public ComPort(string name, string discr)
        {
            // PortName is the value later assigned to SerialPort.PortName, so it must be a bare
            // name like COM4.
            portName = name;
            description = discr;
        }

        /// <summary>
        /// Windows name for the com port
        /// </summary>
        public string PortName => portName;


        /// <summary>
        /// Description with which device and/or driver the com port is associated.
        /// </summary>
        public string Description => description;

        /// <summary>
        /// Inaccessible to inherented classes.
        /// Windows name of the com port, e.g. COM1, COM2, etc ...
        /// </summary>
        private string portName;

        /// <summary>
        /// Inaccessible to inherented classes.
        /// Description with which device and/or driver the comport is associated.
        /// </summary>
        private string description;

    }
}
