/*
 * Holds one recipe step: a USB transmission object, the command text without its PHY id, and an
 * annotation, and keeps a saved line "command|annotation" matching them. A step is built either
 * from ready parts or by parsing a saved line against an active PHY id. When parsing, the line is
 * split on '|'. A command containing a space is read as hex fields for an MMDExtended
 * transmission; otherwise it is passed to a chain of Simple, Extended, MMDExtended and null
 * formats. Each change to the command or annotation rebuilds the saved line.
 */
using CoreLibrary.NumberFormats;
using InterfaceToMSP430Library.USBTransmissionFormats;
using System;
using System.Linq;

namespace SerializableMSPCommandoLibrary
{
    public class RecipeFormatCommand
    {
        /// <summary>
        /// Set only by the parsing constructor; the parts constructor leaves it unset.
        /// </summary>
        private DeciVal_2Bit _phyID;
        private string _annotation;
        private string _commandWithoutPHYID;
        /// <summary>
        /// Separates command text from annotation in the saved line, so the Annotation setter
        /// refuses it.
        /// </summary>
        private char _delimitter = '|';
        private USBTransmissionFormat _command;
        /// <summary>
        /// Rebuilt by GenerateSerializableMessage; RecipeFileHandler writes this value as the file
        /// line.
        /// </summary>
        private string _serializeableMessage;

        public string SerializeAbleMessage
        {
            get => _serializeableMessage;
            private set => _serializeableMessage = value;
        }

        public USBTransmissionFormat Command
        {
            get => _command;
            // The saved text is the new message without its two-digit PHY id, as LoadRecipe parses it.
            internal set
            {
                _command = value;
                _commandWithoutPHYID = value.TransmissionMessage.Substring(2);
                GenerateSerializableMessage();
            }
        }
        public string Annotation
        {
            get => _annotation;
            internal set
            {
                // A delimiter in the note would make the saved line unloadable.
                if (value.Contains(_delimitter))
                    throw new ArgumentException(string.Format("The annotation may not contain \"{0}\".", _delimitter));
                _annotation = value;
                GenerateSerializableMessage();
            }
        }
        internal string CommandWithoutPHYID
        {
            get => _commandWithoutPHYID;
            set => _commandWithoutPHYID = value;
        }

        /// <summary>
        /// The display text is stored as given, without parsing or a delimiter check.
        /// </summary>
        public RecipeFormatCommand(USBTransmissionFormat command, string displayCommand, string annotation)
        {
            _command = command;
            _annotation = annotation;
            _commandWithoutPHYID = displayCommand;
            GenerateSerializableMessage();
        }

        public RecipeFormatCommand( DeciVal_2Bit activePHYID, string commandLine)
        {
            if(activePHYID == null)
            {
                throw new ArgumentException("Active PHY is null");
            }
            _phyID = activePHYID;
            string displayCommand = "";
            if (commandLine.Contains(_delimitter))
            {
                // For example, "AB 0012 0034|init" gives the command "AB 0012 0034" and the
                // annotation "init"; "a|b|c" has three parts and throws.
                string[] subStringsByDel = commandLine.Split(_delimitter);
                
                if(subStringsByDel.Length > 2) {throw new ArgumentException(string.Format("Too many content delimitter \"{0}\"" +
                    " in the comandLine {1}", _delimitter, commandLine)); }
                // A line containing the delimiter always splits into at least two parts, so after
                // the check above it has exactly two.
                if(subStringsByDel.Length == 2) { _annotation = subStringsByDel[1];  }
                displayCommand = subStringsByDel[0];
            }

            else
            {
                displayCommand = commandLine;
            }

            // Any space, even a trailing one, selects the hex-field form.
            if (displayCommand.Contains(" "))
            {
                HandleInternalFormat(displayCommand);
            }
            else
            {
                HandleNonInternalFormat(displayCommand);
            }
            _commandWithoutPHYID = displayCommand;
            GenerateSerializableMessage();
        }

        private void GenerateSerializableMessage()
        {

            // A null annotation joins as empty, so "0102" with no note saves as "0102|" and
            // reloads with an empty annotation.
            _serializeableMessage = _commandWithoutPHYID + _delimitter + _annotation;
        }

        private void HandleNonInternalFormat(string commandAsString)
        {

            USBTransmissionFormat simpleTransmission = new SimpleTransmission(_phyID);
            USBTransmissionFormat extendedTransmission = new ExtendedTransmission(_phyID);
            USBTransmissionFormat MMDextendedTransmission = new MMDExtendedTransmission(_phyID);
            USBTransmissionFormat nullTransmission = new NullTransmissionFormat();

            // Process is called only on the first link, the simple format.
            simpleTransmission.SetNext(extendedTransmission);
            extendedTransmission.SetNext(MMDextendedTransmission);
            MMDextendedTransmission.SetNext(nullTransmission);

            try
            {
                _command = simpleTransmission.Process(commandAsString);
            }
            catch (ArgumentException ex)
            {
                // The format error is rethrown with the line text; only the inner message is kept.
                throw new ArgumentException("The line " + commandAsString + 
                    " does not match with any of the supported USB-Transmission-formats(Simple, Extended and MMDExtended)\n" +
                    "The folling Exception was thrown: " + ex.Message);
            }
        }


        private void HandleInternalFormat(string commandAsString)
        {
            string[] commandComponents = commandAsString.Split(' ');
            // Dropping empty entries lets several spaces separate fields, so "AB  0012" gives two
            // fields.
            commandComponents = commandComponents.Where(val => val != "").ToArray();
            // Two fields are a command id and a register address; a third field adds register
            // data, which otherwise stays null.
            if (commandComponents.Length > 3 || commandComponents.Length < 2)
            {
                throw new ArgumentException("The command " + commandAsString + " has an invalid amount of components. In the guidelines are Examples noted.");
            }
            try
            {
                HexVal_1Byte commandID = new HexVal_1Byte(commandComponents[0]);
                HexVal_2Byte regAddr = new HexVal_2Byte(commandComponents[1]);
                HexVal_2Byte RegData = null;
                if (commandComponents.Length == 3) { RegData = new HexVal_2Byte(commandComponents[2]); }
                _command = new MMDExtendedTransmission(_phyID, commandID, regAddr, RegData);
            }
            catch(ArgumentException ex)
            {
                throw new ArgumentException("The Command "+commandAsString + " has a unsuported format\n" +
                    "The following Exception was thrown: "+ex.Message + ".");
            }
        }
    }
}
