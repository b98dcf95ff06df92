/*
 * Exception holding a date string and a time string, each set once at construction through a
 * private setter and then shown in the message.
 */
using System;

namespace ComtradeService.Exceptions
{
    public class MalformedDateTimeException : Exception
    {
        private string _date;
        private string _time;
        public string Date { get
            {
                return _date;
            } private set
            {
                _date = value;
            } }
        public string Time { get
            {
                return _time;
            } private set
            {
                _time = value;
            } }

        public override string Message { get
            {
                // Date is format argument 0 and Time is argument 1 in the resource text.
                return String.Format(Resources.MalformedDateTimeException, Date, Time);
            } }

        public MalformedDateTimeException(string date, string time)
        {
            Date = date;
            Time = time;
        }

    }
}
