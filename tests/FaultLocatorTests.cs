/*
 * Tests the fault locators against synthetic records built in memory: a three-phase
 * travelling-wave record at 1 MHz and a waveform record at 7680 Hz. In both, the fault front
 * reaches each end a fixed delay after a common inception. The constants set the line, the wave
 * speed factor and the delays, and Expected is the distance from the source every locator should
 * return. DomainJobsTests reuses TravellingWave and these constants for the records it stores. The
 * timestamp locator tests pass arrival times built by At directly, and the last tests cover
 * dropped faults, channel checks and the vector maximum helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComtradeService.Models;
using FaultLocator.Enums;
using FaultLocator.Methods;
using FaultLocator.Utility;
using MathNet.Numerics.LinearAlgebra;
using Timestamp;
using Xunit;

namespace LanreTor.Tests
{
    public class FaultLocatorTests
    {
        // A 100 km line, waves at 0.98 c; the fault starts at 12:00:00.105 and its fronts reach
        // the source end 102 us and the target end 238 us later, so it lies 30.02 km from the source.
        internal const double Length = 100, K = 0.98, TwRate = 1e6, WfRate = 7680, Inception = 0.105;
        internal const int SourceDelayUs = 102, TargetDelayUs = 238;
        /// <summary>
        /// Speed is 0.98 × 299792.458 ≈ 293796.6 km/s, and the 136 µs delay difference covers
        /// 39.956 km. So (100 − 39.956) / 2 ≈ 30.022 km.
        /// </summary>
        internal static readonly double Expected = (Length - K * 299792.458 * (TargetDelayUs - SourceDelayUs) * 1e-6) / 2;

        /// <summary>
        /// Builds a three-channel record starting start seconds after 12:00:00. Sample r lies at
        /// start + r / rate, and its value is value / multiplier rounded, plus noise of −2 to 2
        /// counts.
        /// </summary>
        static FileSystemComtradeRecord Record(double rate, int rows, double start, double multiplier, Func<double, int, double> value)
        {
            // The seed comes from rows and start, so each record gets the same noise on every run.
            var random = new Random(rows + (int)(start * 1e4));
            // StartTime carries the start as seven digits of 100 ns ticks: 0.1 s gives "1000000".
            long startTicks = (long)Math.Round(start * 1e7);
            return new FileSystemComtradeRecord
            {
                Id = "record.cfg",
                StartDate = "200101",
                StartTime = "120000" + startTicks.ToString("0000000"),
                Configuration = new Configuration
                {
                    AnalogInputChannels = 3,
                    AnalogInputChannelHeaders = Enumerable.Range(1, 3).Select(i => new AnalogInputChannelHeader { Index = i, Multiplier = multiplier }).ToArray(),
                    Frequency = 60,
                    SampleRate = rate,
                    StartDate = new NanoDateTime(2020, 1, 1, 12, 0, 0, startTicks * 100.0)
                },
                Data = new Data
                {
                    DataSampleRecords = Enumerable.Range(0, rows).Select(r => new DataSampleRecord
                    {
                        Index = (uint)(r + 1),
                        AnalogInputChannelsValues = Enumerable.Range(0, 3)
                            .Select(c => (int)Math.Round(value(start + r / rate, c) / multiplier + random.Next(-2, 3))).ToArray()
                    }).ToList()
                }
            };
        }

        // 10 ms of travelling-wave record, 1/128 per unit a step, with a decaying front of the given height.
        internal static FileSystemComtradeRecord TravellingWave(double start, int delayUs, double height)
        {
            // The three phase factors add up to zero.
            double[] phases = { 1, -0.3, -0.7 };
            double arrival = Inception + delayUs * 1e-6;
            // A front 0.6 high is 76.8 counts at a step of 1/128, and it decays with a 20 µs time
            // constant. The 1 ns margin keeps the sample that falls on the arrival time. For the
            // source, that sample is 5102 (arrival 0.105102 s, start 0.1 s).
            return Record(TwRate, 10000, start, 1.0 / 128, (t, c) => t < arrival - 1e-9 ? 0 : height * phases[c] * Math.Exp(-(t - arrival) / 20e-6));
        }

        // From 12:00:00 to 30 ms past the travelling-wave records, currents growing sixfold when the front arrives.
        static FileSystemComtradeRecord WaveForm(int delayUs)
        {
            double arrival = Inception + delayUs * 1e-6;
            // 1075 samples at 7680 Hz cover about 0.14 s from 12:00:00. After arrival, the
            // amplitude goes from 1 to 6 and the phase shifts by 1.2 rad, at 1000 counts per unit.
            return Record(WfRate, 1075, 0, 0.001, (t, c) =>
                (t < arrival ? 1 : 6) * Math.Sin(2 * Math.PI * 60 * t - c * 2 * Math.PI / 3 - (t < arrival ? 0 : 1.2)));
        }

        [Fact]
        public void BasicLocatesTheFaultFromTheFirstSamplesOverTheThreshold()
        {
            // The target record starts 0.5 ms later: its fronts are timed from each record's own start.
            var locator = new FaultLocatorBasic(TravellingWave(0.1, SourceDelayUs, 0.6), TravellingWave(0.1005, TargetDelayUs, 0.6), 0.3);

            locator.Calculate(Length, K);

            Assert.Equal(1, locator.NumberOfFaults);
            Assert.Equal(Expected, locator.GetDistanceFromSource(0), 3);
            // The distance from the target is the line length minus the distance from the source.
            Assert.Equal(Length - Expected, locator.GetDistanceFromTarget(0), 3);
        }

        [Fact]
        public void AdvancedLocatesAStandardFaultByCorrelatingTheFronts()
        {
            // The target front is lower (0.4) than the source's. Channels 1 to 3 of each waveform
            // record are given as the line currents.
            var locator = new FaultLocatorAdvanced(TravellingWave(0.1, SourceDelayUs, 0.6), TravellingWave(0.1005, TargetDelayUs, 0.4),
                WaveForm(SourceDelayUs), WaveForm(TargetDelayUs), new[] { 1, 2, 3 }, new[] { 1, 2, 3 }, new FaultParameters());

            locator.Calculate(Length, K);

            Assert.Equal(1, locator.NumberOfFaults);
            // With fronts of 0.6 and 0.4 the fault's profile is STANDARD.
            Assert.Equal(EnumProfileType.STANDARD, locator.FaultsList[0].profile.Type);
            // Advanced is checked to 2 decimal places, Basic to 3.
            Assert.Equal(Expected, locator.GetDistanceFromSource(0), 2);
        }

        [Fact]
        public void AdvancedLocatesASaturatedFaultWithTheDb3Wavelet()
        {
            var locator = new FaultLocatorAdvanced(TravellingWave(0.1, SourceDelayUs, 1.2), TravellingWave(0.1005, TargetDelayUs, 1.1),
                WaveForm(SourceDelayUs), WaveForm(TargetDelayUs), new[] { 1, 2, 3 }, new[] { 1, 2, 3 }, new FaultParameters());

            locator.Calculate(Length, K);

            Assert.Equal(1, locator.NumberOfFaults);
            // With fronts of 1.2 and 1.1 the profile is SATURATED.
            Assert.Equal(EnumProfileType.SATURATED, locator.FaultsList[0].profile.Type);
            Assert.Equal(Expected, locator.GetDistanceFromSource(0), 2);
        }

        [Fact]
        public void AdvancedRejectsCurrentChannelsTheWaveFormLacks()
        {
            // The waveform records have only three analog channels, so channel 4 in the second
            // list is rejected by the constructor.
            var error = Assert.ThrowsAny<Exception>(() => new FaultLocatorAdvanced(TravellingWave(0.1, SourceDelayUs, 0.6), TravellingWave(0.1005, TargetDelayUs, 0.4),
                WaveForm(SourceDelayUs), WaveForm(TargetDelayUs), new[] { 1, 2, 3 }, new[] { 1, 2, 4 }, new FaultParameters()));

            Assert.Equal("The identification of the channels of line currents is wrong.", error.Message);
        }

        /// <summary>
        /// At turns a time after the inception into an absolute NanoDateTime on the records' day.
        /// </summary>
        static NanoDateTime At(double secondsAfterInception) =>
            new NanoDateTime(2020, 1, 1, 12, 0, 0, 0).AddNanoseconds((Inception + secondsAfterInception) * 1e9);

        [Fact]
        public void TimestampLocatesTheFaultFromTheGivenArrivalTimes()
        {
            var locator = new FaultLocatorTimestamp(new List<NanoDateTime> { At(SourceDelayUs * 1e-6) }, new List<NanoDateTime> { At(TargetDelayUs * 1e-6) });

            locator.Calculate(Length, K);

            // Arrival times are exact here, with no sampling or noise, so 6 decimal places must
            // agree.
            Assert.Equal(Expected, locator.DistanceFromSource.Single(), 6);
            Assert.Equal(Length - Expected, locator.DistanceFromTarget.Single(), 6);
        }

        [Fact]
        public void TwoSectionLineLocatesFaultsInEitherSection()
        {
            // 60 km at 0.98 c then 40 km at 0.9 c; faults 45 km and 80 km from the source.
            double speedA = 0.98 * 299792.458, speedB = 0.9 * 299792.458;
            var locator = new FaultLocatorTimestamp(
                new List<NanoDateTime> { At(45 / speedA), At(60 / speedA + 20 / speedB) },
                new List<NanoDateTime> { At(15 / speedA + 40 / speedB), At(20 / speedB) });

            // Section lengths and speed factors are given in order from the source.
            locator.Calculate(60, 0.98, 40, 0.9);

            Assert.Equal(new[] { 45.0, 80.0 }, locator.DistanceFromSource.Select(d => Math.Round(d, 6)));
            Assert.Equal(new[] { 55.0, 20.0 }, locator.DistanceFromTarget.Select(d => Math.Round(d, 6)));
        }

        [Fact]
        public void FaultsWithoutAFrontAtBothEndsOrWithFrontsOver20MsApartAreDropped()
        {
            // The first pair has no source front (MinValue), and the second pair's fronts are 21
            // ms apart. Neither yields a fault.
            var timestamps = new FaultLocatorTimestamp(
                new List<NanoDateTime> { NanoDateTime.MinValue, At(0) },
                new List<NanoDateTime> { At(0), At(0.021) });
            // No sample of either record rises over the threshold.
            var basic = new FaultLocatorBasic(TravellingWave(0.1, SourceDelayUs, 0.6), TravellingWave(0.1005, TargetDelayUs, 0.6), 0.7);

            timestamps.Calculate(Length, K);
            basic.Calculate(Length, K);

            Assert.Equal(0, timestamps.NumberOfFaults);
            Assert.Equal(0, basic.NumberOfFaults);
        }

        [Fact]
        public void MaximumSearchesFromAStartIndexGiveIndexesOfTheWholeVector()
        {
            var vector = Vector<double>.Build.DenseOfArray(new[] { 9.0, 0, 1, 3, 1, 5, 0 });

            // The search starts at index 2, so the 9 at index 0 is skipped, and index 5 (value 5)
            // is returned as an index into the whole vector.
            Assert.Equal(5, MaximumFunctions.GlobalMaximumIndex(vector, 2, 0));
            // From index 2, the first local peak is the 3 at index 3.
            Assert.Equal(3, MaximumFunctions.FirstLocalMaximumIndexValue(vector, 2, 0.1).Index);
        }
    }
}
