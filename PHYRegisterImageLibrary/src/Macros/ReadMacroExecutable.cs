/*
 * Declares a data-contract read macro whose constructor passes the register address, mmd and
 * bitfield straight to IMacroExecutable.
 */
using System;
using System.Runtime.Serialization;

namespace PHYRegisterImageLibrary.Macros
{
	[DataContract]
	public class ReadMacroExecutable : IMacroExecutable
	{
		public ReadMacroExecutable(String registerAddress, String mmd, String bitfield)
			: base(registerAddress, mmd, bitfield)
		{

		}
	}
}
