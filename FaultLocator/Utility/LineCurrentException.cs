/*
 * Raised when line-current channel numbers fall outside the record's analog channels; its message
 * is fixed.
 */
using System;

namespace FaultLocator.Utility
{
    internal class LineCurrentException : Exception
    {
        public override string Message => "The identification of the channels of line currents is wrong.";
        public LineCurrentException() : base() { }
    }
}
