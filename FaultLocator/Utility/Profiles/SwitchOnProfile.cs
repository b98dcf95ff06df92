using ComtradeService.Models;
using ComtradeService.Interfaces;
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using Timestamp;

namespace FaultLocator.Utility.Profiles
{
    public class SwitchOnProfile : AdvancedProfile
    {
        #region Properties
        public double DeadbandBeforeFault { get; private set; }

        public double WindowSize { get; private set; }

        /// <summary>
        /// Number that represents the amount of variations from a sample value to another.
        /// </summary>
        public double ZeroCrossing { get; private set; }

        /// <summary>
        /// Window size in time (in seconds) after the fault in which the fault location can't be.
        /// </summary>
        public double FaultMaximumWindowSize { get; private set; }

        /// <summary>
        /// Distance (ignoring what is before this time) in the TEx’s arrive time required to locate the fault [ms].
        /// </summary>
        public double FaultMinimumDistance { get; private set; }

        public double DeadbandBetweenReflections { get; private set; }
        #endregion

        #region Private variables
        private MathFunctions mathFunctions = new MathFunctions();
        #endregion

        #region Constructors
        public SwitchOnProfile(AdvancedAlgorithm algorithm, bool enabled, double deadbandBeforeFault, double windowSize,
            double zeroCrossing, double faultMaximumWindowSize, double faultMinimumDistance, double deadbandBetweenReflections) : base(algorithm, enabled)
        {
            this.DeadbandBeforeFault = deadbandBeforeFault;
            this.FaultMaximumWindowSize = faultMaximumWindowSize;
            this.FaultMinimumDistance = faultMinimumDistance;
            this.DeadbandBetweenReflections = deadbandBetweenReflections;
            this.WindowSize = windowSize;
            this.ZeroCrossing = zeroCrossing;
        }

        public override EnumProfileType Type => EnumProfileType.SOTF;
        #endregion

        public override bool Equals(object obj)
        {
            if (!(obj is SwitchOnProfile item) || DeadbandBeforeFault != item.DeadbandBeforeFault || WindowSize != item.WindowSize ||
                 ZeroCrossing != item.ZeroCrossing || FaultMaximumWindowSize != item.FaultMaximumWindowSize || FaultMinimumDistance != item.FaultMinimumDistance || 
                 DeadbandBetweenReflections != item.DeadbandBetweenReflections || !base.Equals(item))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return Tuple.Create(WindowSize, FaultMinimumDistance).GetHashCode() << 2;
        }

        /// <summary>
        /// Determines if the fault was a Switch On Fault
        /// 
        /// OBS: the files must have at least 3 cycles before the turn on
        /// </summary>
        public bool IsSOTF(double wfFaultTime, IComtradeRecord waveFormRecord, int[] currentCircuitIndex)
        {
            if (wfFaultTime < 0) return false;

            double windowRange = this.WindowSize / waveFormRecord.Configuration.Frequency;

            int miniSampleIndex = Useful.GetIndexFromTime(wfFaultTime - this.DeadbandBeforeFault - windowRange, waveFormRecord);
            int range = Useful.GetIndexFromTime(wfFaultTime - this.DeadbandBeforeFault, waveFormRecord) - miniSampleIndex;


            // The minimal size needed is 3 cycles
            if (range < windowRange * waveFormRecord.Configuration.SampleRate)
            {
                logger.Warn($"Not able to evaluate if the Waveform Record had a switch-on event. The Comtrade must have 3 cycles before the possible event");
                return false;
            }

            Matrix<double> matrixSection = Useful.GetData(waveFormRecord);
            Matrix<double> subMatrix = matrixSection.SubMatrix(miniSampleIndex, range, 0, matrixSection.ColumnCount);
            Vector<double> rmsValues = mathFunctions.RMS(subMatrix);
            for (int i = 0; i < currentCircuitIndex.Length; i++)
            {
                int curCirc = currentCircuitIndex[i] - 1;

                if (rmsValues.Count <= curCirc || curCirc < 0)
                {
                    throw (new LineCurrentException());
                }

                double current = waveFormRecord.Configuration.AnalogInputChannelHeaders[curCirc].PrimaryFactor * Constants.SOTF_THRESHOLD_NOMINAL_PERCENTAGE;

                if (rmsValues.At(curCirc) == 0)
                    return true;

                if ((rmsValues.At(curCirc) < current) &&
                            (this.ZeroCrossCount(subMatrix.Column(curCirc)) > this.ZeroCrossing))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Obtain a list of the arrival timestamps of switch-on type faults
        /// </summary>
        public List<NanoDateTime> ObtainSOTFTimestamps(IComtradeRecord travelingWaveRecord, int indexM)
        {
            var wfMatrix = Useful.GetData(travelingWaveRecord);
            int numRows = Convert.ToInt32(this.FaultMaximumWindowSize * travelingWaveRecord.Configuration.SampleRate);

            var twSection = Useful.GetSection(travelingWaveRecord, indexM, numRows);

            return this.Algorithm.ObtainFaultsTimestamps(travelingWaveRecord, twSection, indexM, DeadbandBetweenReflections);
        }

        /// <summary>
        /// Gets the amount of times that the sign of a value changed in a vector
        /// </summary>
        private int ZeroCrossCount(Vector<double> sectionColumn)
        {
            var diff = this.mathFunctions.Diff(this.mathFunctions.PointwiseSign(sectionColumn));
            return mathFunctions.FindIndexes(diff, 0).Length;
        }
    }
}
