/*
 * Reports an unrecognized record type: the constructor stores the offending string and Message
 * formats it into the InvalidComtradeRecordTypeExceptionMessage resource on each read.
 */
namespace ComtradeService.Exceptions
{
    using System;
    public class InvalidComtradeRecordTypeException : Exception
    {
        public string Type { get; private set; }
        public override string Message
        {
            get
            {
                return string.Format(Resources.InvalidComtradeRecordTypeExceptionMessage, Type);
            }
        }

        public InvalidComtradeRecordTypeException(string type) : base()
        {
            Type = type;
        }
    }
}
