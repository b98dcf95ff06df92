/*
 * Reports an unsupported data type, keeping the offending value to build its message.
 */
using System;

namespace ComtradeService.Exceptions
{
    public class DataTypeNotSupportedException : Exception
    {
        private string _dataType;
        public string DataType { get { return _dataType; } private set { _dataType = value; } }

        /// <summary>
        /// DataType is the format's first argument, so the resource string needs a {0} to show it.
        /// </summary>
        public override string Message { get {
            return string.Format(Resources.DataTypeNotSupportedExceptionMessage, DataType); } }

        public DataTypeNotSupportedException(string dataType)
        {
            DataType = dataType;
        }
    }
}
