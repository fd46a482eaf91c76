/*
 * An exception type that only passes its message on to Exception.
 */
using System;

namespace Dravinor
{
    public class LogicError : Exception
    {
        public LogicError(string message) : base(message)
        {
            
        }
    }
}
