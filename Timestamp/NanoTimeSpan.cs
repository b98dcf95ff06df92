/*
 * Holds an interval as a .NET TimeSpan plus a separate double count of nanoseconds added on top of
 * it, so precision finer than the TimeSpan's ticks lives in the second field. Equality, the Total*
 * properties and the formatting methods all read both fields together. The day, hour, minute and
 * second totals come from the TimeSpan alone, while the millisecond, microsecond and nanosecond
 * totals add the nanosecond field in. AddNanoseconds changes the value in place and moves at most
 * one whole second between the two fields per call.
 */
using System;
using System.Runtime.InteropServices;

namespace Timestamp
{
    [Serializable, ComVisible(true), StructLayout(LayoutKind.Sequential)]
    public struct NanoTimeSpan
    {
        public const long NANOSECONDS_FOR_SECOND = 1000000000L;
        public const long MAX_NANOSECONDS = 999999999L;
        public const long NANOSECONDS_FOR_MICROSECOND = 1000;
        public const long NANOSECONDS_FOR_MILLISECOND = 1000000;

        /// <summary>
        /// MinValue pairs TimeSpan.MinValue with 0 nanoseconds, and MaxValue pairs
        /// TimeSpan.MaxValue with 999999999 nanoseconds.
        /// </summary>
        public static readonly NanoTimeSpan MinValue = new NanoTimeSpan(TimeSpan.MinValue, 0);
        public static readonly NanoTimeSpan MaxValue = new NanoTimeSpan(TimeSpan.MaxValue, MAX_NANOSECONDS);

        public TimeSpan TimeSpan;
        public double Nanoseconds;

        /// <summary>
        /// Both fields must match exactly, so 1 second with 0 ns is not equal to 0 seconds with 1e9
        /// ns, even though their totals agree.
        /// </summary>
        public static bool operator ==(NanoTimeSpan x, NanoTimeSpan y)
{
            return ((x.TimeSpan.CompareTo(y.TimeSpan) == 0) && (x.Nanoseconds == y.Nanoseconds));
        }

        public static bool operator !=(NanoTimeSpan x, NanoTimeSpan y)
        {
            return ((x.TimeSpan.CompareTo(y.TimeSpan) != 0) || (x.Nanoseconds != y.Nanoseconds));
            

        }
      
        /// <summary>
        /// The day, hour, minute and second totals ignore the Nanoseconds field entirely.
        /// </summary>
        public double TotalDays
        {
            get { return TimeSpan.TotalDays; }
        }
    
        public double TotalHours
        {
            get { return TimeSpan.TotalHours; }
        }

        public double TotalMinutes
        {
            get { return TimeSpan.TotalMinutes; }
        }

        public double TotalSeconds
        {
            get { return TimeSpan.TotalSeconds; }
        }

        public double TotalMilliseconds
        {
            // For example, 2 seconds with 500000 ns gives 2 * 1e3 + 0.5 = 2000.5 ms.
            get { return TimeSpan.TotalSeconds * 1e3 + Nanoseconds / NANOSECONDS_FOR_MILLISECOND; }
        }

        public double TotalMicroseconds
        {
            get { return TimeSpan.TotalSeconds * 1e3 * 1e3 + Nanoseconds / NANOSECONDS_FOR_MICROSECOND; }
        }

        public double TotalNanoseconds
        {
            get { return TimeSpan.TotalSeconds * NANOSECONDS_FOR_SECOND + Nanoseconds; }
        }

        /// <summary>
        /// For example, a field of 600000000 plus 500000000 gives 1100000000, which exceeds 1e9, so
        /// one second moves into the TimeSpan and 100000000 remains. Only one second moves per
        /// call, so a sum of 2.5e9 leaves 1.5e9 in the field. A negative sum above -1e9 stays
        /// negative.
        /// </summary>
        public void AddNanoseconds(double nanoseconds)
        {
            Nanoseconds += nanoseconds;

            if (Nanoseconds > NANOSECONDS_FOR_SECOND)
            {
                TimeSpan = TimeSpan.Add(new TimeSpan(0, 0, 1));
                Nanoseconds -= NANOSECONDS_FOR_SECOND;
            }
            else if (Nanoseconds < 0)
            {
                if (Nanoseconds <= -NANOSECONDS_FOR_SECOND)
                {
                    TimeSpan = TimeSpan.Add(new TimeSpan(0, 0, -1));
                    Nanoseconds += NANOSECONDS_FOR_SECOND;
                }
            }
        }

        /// <summary>
        /// The nanosecond argument is stored as given and is not split into seconds.
        /// </summary>
        public NanoTimeSpan(int day, int hour, int minute, int second, double nanoseconds)
        {
            Nanoseconds = nanoseconds;
            TimeSpan = new TimeSpan(day, hour, minute, second);
        }

        public NanoTimeSpan(TimeSpan timeSpan, double nanosecond)
        {
            TimeSpan = timeSpan;
            Nanoseconds = nanosecond;
        }

        public override string ToString()
        {
            // Nanoseconds is appended in default double form without padding, so 5 ns prints as
            // ".5" after the seconds.
            return TimeSpan.ToString(@"dd\.hh\:mm\:ss") + "." + Nanoseconds;
        }

        /// <summary>
        /// Picks the largest nonzero unit among hours, minutes and seconds; days are not printed.
        /// Below one second it uses ms when Nanoseconds exceeds 1e6 and μs otherwise, with three
        /// decimals. For example, 2500000 ns gives "2.500ms".
        /// </summary>
        public string ToStringMinimalist()
        {
            string strPrint;

            if (TimeSpan.Hours > 0)
                strPrint = string.Format(@"{0}:{1}:{2}.{3}s", TimeSpan.Hours, TimeSpan.Minutes, TimeSpan.Seconds, Nanoseconds);
            else
            {
                if (TimeSpan.Minutes > 0)
                    strPrint = string.Format(@"{0}:{1}.{2}s", TimeSpan.Minutes, TimeSpan.Seconds, Nanoseconds);
                else
                {
                    if (TimeSpan.Seconds > 0)
                        strPrint = string.Format(@"{0}.{1}s", TimeSpan.Seconds, Nanoseconds);
                    else
                    {
                        if (Nanoseconds / NANOSECONDS_FOR_MILLISECOND > 1)
                            strPrint = (Nanoseconds / NANOSECONDS_FOR_MILLISECOND).ToString("N3") + "ms";
                        else
                            strPrint = (Nanoseconds / NANOSECONDS_FOR_MICROSECOND).ToString("N3") + "μs";
                    }
                }
            }
            
            return strPrint;
        }


        /// <summary>
        /// The format goes through TimeSpan.ToString first, so the "ms", "us" and "ns" placeholders
        /// must come out as literal text, for example escaped, because m and s are TimeSpan format
        /// specifiers. Only the first occurrence of each is replaced, and each value is the whole
        /// nanosecond field scaled: 1234567 ns gives ms 1, us 1234 and ns 1234567.
        /// </summary>
        public string ToString(string format)
        {
            string resultString = TimeSpan.ToString(format);

            if (resultString.IndexOf("ms") > -1) 
                resultString = resultString.Substring(0, resultString.IndexOf("ms")) + (int)(Nanoseconds / NANOSECONDS_FOR_MILLISECOND) + resultString.Substring(resultString.IndexOf("ms") + 2);
            if (resultString.IndexOf("us") > -1) 
                resultString = resultString.Substring(0, resultString.IndexOf("us")) + (int)(Nanoseconds / NANOSECONDS_FOR_MICROSECOND) + resultString.Substring(resultString.IndexOf("us") + 2);
            if (resultString.IndexOf("ns") > -1) 
                resultString = resultString.Substring(0, resultString.IndexOf("ns")) + (int) (Nanoseconds) + resultString.Substring(resultString.IndexOf("ns") + 2);

            return resultString;
        }
        public override bool Equals(object obj)
        {
            // Uses the same both-fields test as operator ==.
            if (obj is NanoTimeSpan)
            {
                NanoTimeSpan val = (NanoTimeSpan)obj;
                return ((this.TimeSpan.CompareTo(val.TimeSpan) == 0) && (this.Nanoseconds == val.Nanoseconds));
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
