/*
 * Checks NanoDateTime: parsing device trigger strings with or without conversion to UTC, turning
 * its text back into the same instant, and nanosecond differences and millisecond arithmetic. The
 * digits after the seconds are kept as nanoseconds, apart from the DateTime part.
 */
using System;
using System.Globalization;
using System.Threading;
using Timestamp;
using Xunit;

namespace LanreTor.Tests
{
    public class TimestampTests
    {
        [Fact]
        public void DeviceTriggerIsTurnedToUtcOrKeptAsGiven()
        {
            // Offset -0300 puts UTC three hours later, 10:00 becomes 13:00. The fraction .123456
            // is 123456000 ns.
            const string trigger = "2023-01-01T10:00:00.123456-0300";

            var utc = new NanoDateTime(trigger, true);
            // false keeps the wall-clock time as written, ignoring the offset.
            var given = new NanoDateTime(trigger, false);

            Assert.Equal(new DateTime(2023, 1, 1, 13, 0, 0), utc.Datetime);
            Assert.Equal(DateTimeKind.Utc, utc.Datetime.Kind);
            Assert.Equal(new DateTime(2023, 1, 1, 10, 0, 0), given.Datetime);
            Assert.Equal(123456000, utc.Nanoseconds);
            Assert.Equal(123456000, given.Nanoseconds);
        }

        [Fact]
        public void HandTypedTimestampWithTrailingDotOrNoFractionHasNoNanoseconds()
        {
            // The trailing dot and the missing fraction must both parse to zero nanoseconds.
            var dotted = new NanoDateTime("2023-01-01 10:00:00.", false);
            var plain = new NanoDateTime("2023-01-01 10:00:00", false);

            Assert.Equal(new NanoDateTime(new DateTime(2023, 1, 1, 10, 0, 0), 0), dotted);
            Assert.Equal(dotted, plain);
        }

        [Fact]
        public void ToStringReadsBackTheSameInstantUnderAnotherCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes dates and decimals differently, so the text must not depend on the
                // current culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // 22:00 at -0300 is 01:00 UTC on the next day, plus 5 ns.
                var original = new NanoDateTime("2023-01-01T22:00:00.000000005-0300", true);
                var text = original.ToString();

                var readBack = new NanoDateTime(text, true);

                Assert.EndsWith("Z", text); // read back as UTC on hosts in any time zone
                Assert.Equal(original, readBack);
                Assert.Equal(new DateTime(2023, 1, 2, 1, 0, 0), readBack.Datetime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SortableStringParsesAndReadsBackAsGiven()
        {
            // A nine-digit fraction; MinValue covers the lower end.
            var value = new NanoDateTime(new DateTime(2023, 1, 1, 10, 0, 0), 999999996);
            foreach (var nano in new[] { value, NanoDateTime.MinValue })
            {
                var text = nano.ToSortableDateTimeString(false);

                Assert.True(DateTime.TryParse(text, out _));
                Assert.Equal(nano, new NanoDateTime(text, false));
            }
            Assert.Equal("2023-01-01T10:00:00.999999996", value.ToSortableDateTimeString(false));
        }

        [Fact]
        public void DifferencesCountTheFractionOnce()
        {
            var first = new NanoDateTime("2023-01-01T10:00:00.1+0000", true);
            var second = new NanoDateTime("2023-01-01T10:00:00.3+0000", true);
            var nextSecond = new NanoDateTime("2023-01-01T10:00:01.1+0000", true);

            // .1 minus .3 is -0.2 s, which is -2e8 ns. 1.1 minus .3 is 0.8 s, which is 8e8 ns.
            Assert.Equal(-2e8, (first - second).TotalNanoseconds, 3);
            Assert.Equal(8e8, (nextSecond - second).TotalNanoseconds, 3);
            Assert.Equal(-2e8, first.DifferenceInNanoseconds(second), 3);
            Assert.Equal(8e8, nextSecond.DifferenceInNanoseconds(second), 3);
            Assert.True(first < second);
        }

        [Fact]
        public void NegativeMillisecondsBorrowASecond()
        {
            // 10:00:00.000 minus 200 ms borrows a second and gives 09:59:59.8.
            var value = new NanoDateTime(new DateTime(2023, 1, 1, 10, 0, 0), 0).AddMilliseconds(-200);

            Assert.Equal("2023-01-01T09:59:59.800000000", value.ToSortableDateTimeString(false));
        }
    }
}
