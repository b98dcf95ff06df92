/*
 * Represents an instant as a DateTime plus a double nanosecond field meant to hold the part below
 * one second. The ordering operators all go through operator -, which builds a NanoTimeSpan and
 * relies on its AddNanoseconds to carry seconds. Equality instead compares both fields directly.
 * The Add* methods return new values; milliseconds and microseconds are converted to nanoseconds
 * and split into whole seconds plus a remainder. The string constructors cut the fraction out of the
 * text, parse the rest with DateTimeOffset.TryParse (to UTC, or the clock time as written) and read
 * the fraction digits separately through ObtainNanosecondsFromTimestamp, so Datetime keeps whole
 * seconds.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Timestamp
{
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct NanoDateTime
    {
        // 999999999 = maximum nanoseconds value.
        public const long NANOSECONDS_MAXIMUM_VALUE = 999999999L;
        public const long NANOSECONDS_FOR_SECOND = 1000000000L;
        public const long NANOSECONDS_FOR_MICROSECOND = 1000;
        public const long NANOSECONDS_FOR_MILLISECOND = 1000000;
        /// <summary>
        /// Number of fraction digits that count as nanoseconds; shorter fractions are right-padded
        /// with zeros to this length.
        /// </summary>
        public const int NANOSECONDS_MAXIMUM_STRING_LENGTH = 9;
        // The first '.' and the digits right after it.
        private static readonly Regex Fraction = new Regex(@"\.(\d*)");

        // There is no need to create a new instance. They are readonly. 
        public static readonly NanoDateTime MinValue = new NanoDateTime(DateTime.MinValue, 0.0);
        public static readonly NanoDateTime MaxValue = new NanoDateTime(DateTime.MaxValue,
            NANOSECONDS_MAXIMUM_VALUE);

        public DateTime Datetime;

        public double Nanoseconds;

        public static bool operator ==(NanoDateTime x, NanoDateTime y)
        {
            return ((x.Datetime.CompareTo(y.Datetime) == 0) &&
                    (x.Nanoseconds == y.Nanoseconds));
            
        }
        public static bool operator !=(NanoDateTime x, NanoDateTime y)
{
            return ((x.Datetime.CompareTo(y.Datetime) != 0) ||
                    (x.Nanoseconds != y.Nanoseconds));
        }
        /// <summary>
        /// Each comparison reduces the difference to a single double of total nanoseconds and tests
        /// its sign.
        /// </summary>
        public static bool operator >(NanoDateTime x, NanoDateTime y)
        {
            return ((x - y).TotalNanoseconds > 0);
        }
        public static bool operator >=(NanoDateTime x, NanoDateTime y)
        {
            return ((x - y).TotalNanoseconds >= 0);
        }
        public static bool operator <(NanoDateTime x, NanoDateTime y)
        {
            return ((x - y).TotalNanoseconds < 0);
        }
        public static bool operator <=(NanoDateTime x, NanoDateTime y)
        {
            return ((x - y).TotalNanoseconds <= 0);
        }

        /// <summary>
        /// The base span is x.Datetime - y.Datetime. Then x's nanoseconds are added and y's
        /// nanoseconds are subtracted. Each step goes through NanoTimeSpan.AddNanoseconds.
        /// </summary>
        public static NanoTimeSpan operator -(NanoDateTime x, NanoDateTime y)
        {
            var value = new NanoTimeSpan(x.Datetime - y.Datetime, 0);
            value.AddNanoseconds(x.Nanoseconds);
            value.AddNanoseconds(-1 * y.Nanoseconds);

            return value;
        }

        /// <summary>
        /// This is the microsecond digits within the current millisecond. For 123456789 ns,
        /// Milliseconds is 123, the remainder is 456789, Microseconds is 456, and OnlyNanoseconds
        /// is 789.
        /// </summary>
        public int Microseconds
        {
            get
            {
                var micro = Nanoseconds -
                            Milliseconds*NANOSECONDS_FOR_MILLISECOND;
                return ((int) (micro/NANOSECONDS_FOR_MICROSECOND));
            }
        }

        public int Milliseconds
        {
            get { return ((int) (Nanoseconds/NANOSECONDS_FOR_MILLISECOND)); }
        }

        public int OnlyNanoseconds
        {
            get
            {
                var micro = Nanoseconds - Milliseconds*NANOSECONDS_FOR_MILLISECOND;

                var nano = micro - Microseconds*NANOSECONDS_FOR_MICROSECOND;
                return ((int) nano);
            }
        }

        public int Year
        {
            get { return Datetime.Year; }
        }

        public int Month
        {
            get { return Datetime.Month; }
        }

        public int Day
        {
            get { return Datetime.Day; }
        }

        public int Hour
        {
            get { return Datetime.Hour; }
        }

        public int Minute
        {
            get { return Datetime.Minute; }
        }

        public int Second
        {
            get { return Datetime.Second; }
        }

        /// <summary>
        /// The DateTime is built to whole seconds, so any sub-second part lives only in
        /// nanoseconds.
        /// </summary>
        public NanoDateTime(int year, int month, int day, int hour, int minute, int second, double nanoseconds)
        {
            Nanoseconds = nanoseconds;
            Datetime = new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Seconds are counted from DateTime.MinValue, not from the Unix epoch.
        /// </summary>
        public NanoDateTime(long seconds, double nanoseconds)
        {
            Datetime = DateTime.MinValue.AddSeconds(seconds);
            Nanoseconds = nanoseconds;
        }

        /// <summary>
        /// Nanoseconds are read from the raw string text rather than from the parsed DateTime.
        /// </summary>
        public NanoDateTime(String timestamp) : this(timestamp, true)
        {
        }

        /// <summary>
        /// With toUtc the instant is turned to UTC, a text without offset being taken as local time;
        /// otherwise the clock time is kept as written, whatever the offset. The fraction is cut out
        /// before parsing, as DateTime would round it to 7 digits and could carry into the next second.
        /// </summary>
        public NanoDateTime(String timestamp, bool toUtc)
        {
            DateTimeOffset parsed;
            DateTimeOffset.TryParse(Fraction.Replace(timestamp, "", 1), CultureInfo.CurrentCulture,
                toUtc ? DateTimeStyles.None : DateTimeStyles.AssumeUniversal, out parsed);
            Datetime = toUtc ? parsed.UtcDateTime : parsed.DateTime;
            Nanoseconds = ObtainNanosecondsFromTimestamp(timestamp);
        }

        public NanoDateTime(DateTime datetime, double nanosecond)
        {
            Datetime = datetime;
            Nanoseconds = nanosecond;
        }

        public override string ToString()
        {
            // Culture-independent, with "Z" or the offset when Datetime is UTC or local, so the
            // string constructor with toUtc reads back the same instant.
            return ToSortableDateTimeString(false) + Datetime.ToString("%K", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "yyyy-MM-ddTHH:mm:ss." plus the nanosecond field zero-padded to nine digits, so 5 prints as
        /// "000000005". With toUtc the time is turned to UTC and marked with "Z".
        /// </summary>
        public string ToSortableDateTimeString(bool toUtc)
        {
            var datetime = toUtc ? Datetime.ToUniversalTime() : Datetime;
            return datetime.ToString("s") + "." + Nanoseconds.ToString("000000000", CultureInfo.InvariantCulture) + (toUtc ? "Z" : "");
        }
        /// <summary>
        /// Letters i, u and n are not DateTime format specifiers, so they pass through
        /// DateTime.ToString unchanged. The first "iii", "uuu" and "nnn" are then replaced by
        /// three-digit parts. For 123456789 ns, "ss.iiiuuunnn" gives "ss.123456789".
        /// </summary>
        public string ToString(string format)
        {
            string resultString = Datetime.ToString(format);
            if (resultString.IndexOf("iii") > -1) resultString = resultString.Substring(0, resultString.IndexOf("iii")) + Milliseconds.ToString("D3") + resultString.Substring(resultString.IndexOf("iii") + 3);
            if (resultString.IndexOf("uuu") > -1) resultString = resultString.Substring(0, resultString.IndexOf("uuu")) + Microseconds.ToString("D3") + resultString.Substring(resultString.IndexOf("uuu") + 3);
            if (resultString.IndexOf("nnn") > -1) resultString = resultString.Substring(0, resultString.IndexOf("nnn")) + OnlyNanoseconds.ToString("D3") + resultString.Substring(resultString.IndexOf("nnn") + 3);

            return resultString;

        }
        /// <summary>
        /// The year through second adders shift only the DateTime and keep Nanoseconds unchanged.
        /// </summary>
        public NanoDateTime AddYears(int value)
        {
            return new NanoDateTime(Datetime.AddYears(value), Nanoseconds);
        }

        public NanoDateTime AddMonths(int value)
        {
            return new NanoDateTime(Datetime.AddMonths(value), Nanoseconds);
        }

        public NanoDateTime AddDays(double value)
        {
            return new NanoDateTime(Datetime.AddDays(value), Nanoseconds);
        }

        public NanoDateTime AddHours(double value)
        {
            return new NanoDateTime(Datetime.AddHours(value), Nanoseconds);
        }

        public NanoDateTime AddMinutes(double value)
        {
            return new NanoDateTime(Datetime.AddMinutes(value), Nanoseconds);
        }

        public NanoDateTime AddSeconds(double value)
        {
            return new NanoDateTime(Datetime.AddSeconds(value), Nanoseconds);
        }

        public NanoDateTime AddMilliseconds(double value)
        {
            return AddNanoseconds(value * NANOSECONDS_FOR_MILLISECOND);
        }

        public NanoDateTime AddMicrosencods(double value)
        {
            return AddNanoseconds(value * NANOSECONDS_FOR_MICROSECOND);
        }

        /// <summary>
        /// For example, 800000000 + 500000000 = 1.3e9 gives a remainder of 3e8 and 1 second added
        /// to the DateTime. A negative sum borrows whole seconds, so -2e8 gives 8e8 in the field and
        /// 1 second taken from the DateTime.
        /// </summary>
        public NanoDateTime AddNanoseconds(double value)
        {
            var reduceNano = Nanoseconds + value;

            var sec = Math.Floor(reduceNano / NANOSECONDS_FOR_SECOND);
            var nano = reduceNano - sec * NANOSECONDS_FOR_SECOND;

            return new NanoDateTime(Datetime.AddSeconds(sec), nano);

        }

        /// <summary>
        /// For DateTimes 2 s apart with 100 and 300 ns, the result is 2e9 + 100 - 300 = 1999999800.
        /// </summary>
        public double DifferenceInNanoseconds(NanoDateTime nanodatetime)
        {
            double secDifference = (Datetime - nanodatetime.Datetime).TotalSeconds;
            double nanoSecDifferenceBySeconds = secDifference * NANOSECONDS_FOR_SECOND;
            double totalNanoSeconds = nanoSecDifferenceBySeconds + Nanoseconds;

            return (totalNanoSeconds - nanodatetime.Nanoseconds);
        }

        /// <summary>
        /// The result is whole seconds since 1970-01-01, floored, plus the nanosecond field as a
        /// fraction. For example, 2.5e8 ns adds 0.25.
        /// </summary>
        public double TotalSecondsFromUnixTimestamp()
        {
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            var diff = Datetime.ToUniversalTime() - unixEpoch;

            double wholeSeconds = Math.Floor(diff.TotalSeconds);

            return (wholeSeconds + Nanoseconds/NANOSECONDS_FOR_SECOND);
        }    


        /// <summary>
        /// Uses the same both-fields test as operator ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NanoDateTime)
            {
                NanoDateTime val = (NanoDateTime)obj;
                return ((Datetime.CompareTo(val.Datetime) == 0) &&
                        (Nanoseconds == val.Nanoseconds));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The fraction is the run of digits after the first '.', empty when there is no '.' or
        /// nothing follows it. The digits are right-padded to nine, so "12:00:00.123+01:00" yields
        /// "123", then "123000000", then 123000000.
        /// </summary>
        public static int ObtainNanosecondsFromTimestamp(string timestamp)
        {
            var tempString = Fraction.Match(timestamp).Groups[1].Value;
            while(tempString.Length < NANOSECONDS_MAXIMUM_STRING_LENGTH)
                tempString = tempString + "0";            

            return Convert.ToInt32(tempString);
        }
    }
}
