/*
 * Describes one register step of a macro, kept as raw strings for DataContract serialization and
 * turned into typed values only by CheckBuisnessLogic. The typed fields carry no DataMember, so
 * after construction or deserialization MMD, RegisterAddress and TargetBitfield stay unset until
 * that check runs. The check parses all three in turn, then calls the
 * ExtendedBaseCheckBuisnessLogic hook so a subclass can test its own data. An ArgumentException
 * from parsing is kept as text in FormatError and reported as false.
 */
using CoreLibrary.NumberFormats;
using System;
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary.Macros
{
    [DataContract]
    public abstract class IMacroExecutable
    {
        #region BackingFields
        private HexVal_1Byte _mmd;
        private HexVal_2Byte _registerAddress;
        private Bitfield _targetBitfield;

        private string _bitfieldNb;
  
        private string _serializedMMD;
        private string _serializedRegisterAddress;
        
        /// <summary>
        /// Protected so subclass checks can report their own message; it is not cleared when a
        /// later check succeeds.
        /// </summary>
        protected string _formatError;
        #endregion

        #region Constructor
        public IMacroExecutable(string registerAddress,
            string mmd,
            string bitfield)
        {
            _serializedRegisterAddress = registerAddress;
            _serializedMMD = mmd;
            _bitfieldNb = bitfield;
        }

        public IMacroExecutable()
        {
        }
        #endregion

        #region Properties
        public HexVal_1Byte MMD { get => _mmd; }
        public HexVal_2Byte RegisterAddress { get => _registerAddress; }
        public Bitfield TargetBitfield { get => _targetBitfield; }
        public string FormatError { get => _formatError; }
        #endregion

        #region Serialization
        [DataMember]
        private string SerializedRegisterAddress
        {
            get { return _serializedRegisterAddress; }
            set { _serializedRegisterAddress = value; }
        }

        [DataMember]
        private string SerializedMMD
        {
            get { return _serializedMMD; }
            set { _serializedMMD = value; }
        }

        [DataMember]
        private string BitfieldNb
        {
            get { return _bitfieldNb; }
            set { _bitfieldNb = value; }
        }
        #endregion

        #region Member methods
        /// <summary>
        /// Called only after all three values parsed, so overrides can rely on TargetBitfield
        /// having been assigned.
        /// </summary>
        protected virtual bool ExtendedBaseCheckBuisnessLogic()
        {
            return true;
        }

        public bool CheckBuisnessLogic()
        {
            
            try
            {
                _mmd = new HexVal_1Byte(_serializedMMD);
                _registerAddress = new HexVal_2Byte(_serializedRegisterAddress);
                _targetBitfield = Bitfield.CreateMacroBitfield(_bitfieldNb);
                return ExtendedBaseCheckBuisnessLogic();
            }
            catch (ArgumentException e)
            {
                _formatError = e.Message;
                return false;
            }
        }
        #endregion
    }
}
