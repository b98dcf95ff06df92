/*
 * Turns the recording's two-digit-year start date and variable-length start time strings into a
 * NanoDateTime, throwing MalformedDateTimeException with both raw strings when either fails to
 * parse. The date is parsed first. The time is then parsed with a format cut to its length, and
 * its fractional seconds are rebuilt as a nanosecond count.
 */
using ComtradeService.Exceptions;
using ComtradeService.Interfaces;
using System;
using System.Globalization;
using Timestamp;

namespace ComtradeService.Models
{
    public class FileSystemComtradeRecord : IComtradeRecord
    {
        private const string _START_TIME_FORMAT = "hhmmssfffffff";
        private const string _START_DATE_FORMAT = "yyMMdd";

        public string Id { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }

        public ComtradeRecordType Type { get; set; }
        public Configuration Configuration { get; set; }
        public Information Information { get; set; }
        public Header Header { get; set; }
        public Data Data { get; set; }

        public NanoDateTime GetStartTimestamp()
        {
            // Validates if StartDate can be converted to DateTime
            DateTime startDate;
            // With a null provider, the current culture's calendar decides which century the
            // two-digit year falls in.
            if (!DateTime.TryParseExact(StartDate, _START_DATE_FORMAT, null, DateTimeStyles.None, out startDate))
                throw new MalformedDateTimeException(StartDate, StartTime);

            // Validates if hours and minutes are Time can be converted to TimeSpan
            if (StartTime.Length < 4)
                throw new MalformedDateTimeException(StartDate, StartTime);
            
            // Cuts the pattern to the input length, so "1030" parses as hhmm and "103015123" as
            // hhmmssfff. A length that ends mid-field, such as 5, fails the parse below.
            var timeFormat = _START_TIME_FORMAT.Substring(0, StartTime.Length);
            
            TimeSpan startTime;
            if (!TimeSpan.TryParseExact(StartTime, timeFormat, null, out startTime))
                throw new MalformedDateTimeException(StartDate, StartTime);
            
            startDate = startDate.Add(startTime);
            
            // Right-pads the digits after the decimal point of the total seconds to nine, giving
            // nanoseconds: 10:30:15.123 gives 37815.123, then "123000000", then 123000000.
            var totalSecondsParts = startTime.TotalSeconds.ToString(CultureInfo.InvariantCulture).Split('.');
            var fractionalSeconds = totalSecondsParts.Length > 1 ? totalSecondsParts[1] : string.Empty;
            while (fractionalSeconds.Length < 9)
                fractionalSeconds += "0";
            var fractionalSecondsAsDouble = Convert.ToDouble(fractionalSeconds);

            // Year, month and day come from the parsed date; the clock fields and nanoseconds come
            // from the parsed time.
            return new NanoDateTime(startDate.Year, startDate.Month, startDate.Day, startTime.Hours, startTime.Minutes, startTime.Seconds, fractionalSecondsAsDouble);
        }
        
    }
}
