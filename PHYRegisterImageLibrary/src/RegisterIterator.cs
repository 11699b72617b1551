/*
 * Walks a register list in order through the IIterator interface, with one position shared by
 * HasNext and Next.
 */
using System;
using System.Collections.Generic;
using CoreLibrary;

namespace PHYRegisterImageLibrary
{
    public class RegisterIterator : IIterator
    {
        int _position;
        List<Register> _registerList;

        public RegisterIterator(List<Register> registerList)
        {
            this._registerList = registerList;
        }

        bool IIterator.HasNext()
        {
            if(_position < _registerList.Count)
            {
                return true;
            }
            else
            {
                // Reaching the end resets the position, so the next HasNext/Next loop starts again
                // from the first register.
                _position = 0;
                return false;
            }
        }

        /// <summary>
        /// Assumes HasNext just returned true; the position is not checked here.
        /// </summary>
        object IIterator.Next()
        {
            Register current = _registerList[_position];
            _position++;
            return current;
        }
    }
}
