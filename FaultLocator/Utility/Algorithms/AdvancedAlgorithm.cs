/*
 * Converts traveling-wave arrival rows, found by the subclass detectors, into absolute timestamps.
 * ObtainFaultsTimestamps takes every detected row and keeps only those spaced at least a deadband
 * apart. ObtainNextFaultTimestamp times the first arrival at the source and target ends and packs
 * both into a FaultAdvanced. Each time is the record start date plus the section offset and row,
 * divided by that record's sample rate. GetAuxiliarIndexes gives subclasses a threshold detector
 * over a section's columns.
 */
using ComtradeService.Interfaces;
using FaultLocator.Methods;
using FaultLocator.Utility.Profiles;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;
using System.Linq;
using Timestamp;

namespace FaultLocator.Utility.Algorithms
{
    public abstract class AdvancedAlgorithm : BaseAlgorithm
    {
        /// <summary>
        /// Returns the arrival row within the section; a negative value gives NanoDateTime.MinValue
        /// for that end.
        /// </summary>
        protected abstract int GetTravelingWaveArrivalTimeIndex(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection);
        protected abstract List<int> GetListTWArrivalTimeIndexes(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection);

        protected MathFunctions mathFunctions = new MathFunctions();

        public List<NanoDateTime> ObtainFaultsTimestamps(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection, int indexM, double DeadbandBetweenFaults)
        {
            List<int> timestampsIndex = GetListTWArrivalTimeIndexes(travelingWaveRecord, travelingWaveSection);
            return  ObtainTimestampsFromIndexes(
                                                timestampsIndex,
                                                indexM,
                                                DeadbandBetweenFaults,
                                                travelingWaveRecord.Configuration.SampleRate,
                                                travelingWaveRecord.Configuration.StartDate
                                                );
        }
        public FaultAdvanced ObtainNextFaultTimestamp(IComtradeRecord travelingWaveSourceRecord, IComtradeRecord travelingWaveTargetRecord, Matrix<double> travelingWaveSourceSection,
            Matrix<double> travelingWaveTargetSection, int indexMSource, int indexMTarget, AdvancedProfile profile)
        {
            int travelingWaveSourceIndex = this.GetTravelingWaveArrivalTimeIndex(travelingWaveSourceRecord, travelingWaveSourceSection);
            int travelingWaveTargetIndex = this.GetTravelingWaveArrivalTimeIndex(travelingWaveTargetRecord, travelingWaveTargetSection);

            // Each end uses its own start date, offset and sample rate, so two records with
            // different rates are timed independently.
            NanoDateTime wfSrcTime = ObtainNextFaultTimestamp(travelingWaveSourceIndex, travelingWaveSourceRecord.Configuration.StartDate, indexMSource, travelingWaveSourceRecord.Configuration.SampleRate);
            NanoDateTime wfTgtTime = ObtainNextFaultTimestamp(travelingWaveTargetIndex, travelingWaveTargetRecord.Configuration.StartDate, indexMTarget, travelingWaveTargetRecord.Configuration.SampleRate);
            return new FaultAdvanced(wfSrcTime, wfTgtTime, travelingWaveSourceSection, travelingWaveTargetSection, travelingWaveSourceIndex, travelingWaveTargetIndex, profile);
        }

        /// <summary>
        /// Returns the given difference unchanged; fault and sampleRate play no part.
        /// </summary>
        public override double ObtainTimeDifferenceInSeconds(double differenceInSeconds, FaultAdvanced fault, double sampleRate)
        {
            return differenceInSeconds;
        }

        /// <summary>
        /// Returns the first row that crosses the threshold, or -1 when none does.
        /// </summary>
        protected int GetAuxiliarIndex(Matrix<double> matrixMtw_sec, double quantStep, double twFactor)
        {
            var aux_w = GetAuxiliarIndexes(matrixMtw_sec, quantStep, twFactor);
            if (aux_w.Count > 0)
                return aux_w[0];

            return -1;
        }

        protected List<int> GetAuxiliarIndexes(Matrix<double> matrixMtw_sec, double quantStep, double twFactor)
        {
            List<int> lstIndex = new List<int>();
            var tau = GetMatrixThreshold(matrixMtw_sec, quantStep, twFactor);
            for (int r = 0; r < matrixMtw_sec.RowCount; r++)
            {
                // A row is kept when any column's magnitude strictly exceeds that column's
                // threshold, so rows come out in ascending order.
                if (mathFunctions.CompareVectors(mathFunctions.Abs(matrixMtw_sec.Row(r)), tau.Row(0), true))
                {
                    lstIndex.Add(r);
                }
            }
            return lstIndex;
        }
        private Matrix<double> GetMatrixThreshold(Matrix<double> matrixMtw_sec, double quantStep, double twFactor)
        {
            // Abs works in place, so this also turns the caller's section into magnitudes. The
            // per-column peaks scaled by twFactor become the threshold row; for example, peaks
            // [10, 8, 1] with factor 0.5 give [5, 4, 0.5].
            var tau = mathFunctions.Max(mathFunctions.Abs(matrixMtw_sec)).Multiply(twFactor);
            double maxValue = mathFunctions.Max(tau.Row(0).ToArray());
            // Columns under half the largest threshold are raised to it, so [5, 4, 0.5] becomes
            // [5, 4, 5]; then 2.5 * quantStep acts as a floor.
            tau = mathFunctions.FindAndSetValue(tau, 0.5 * maxValue, false, maxValue);
            tau = mathFunctions.FindAndSetValue(tau, 2.5 * quantStep, false, 2.5 * quantStep);
            return tau;
        }
        private NanoDateTime ObtainNextFaultTimestamp(int travelingWaveArrivalTimeIndex, NanoDateTime StartDate, int indexM, double sampleRate)
        {
            if (travelingWaveArrivalTimeIndex < 0)
            {
                return NanoDateTime.MinValue;
            }

            // Example: indexM 100, row 19 and 1e6 samples per second give 120/1e6 s, which is 120
            // µs after StartDate.
            double secondsFromTime = (indexM + travelingWaveArrivalTimeIndex + 1) / sampleRate;
            return StartDate.AddNanoseconds(secondsFromTime * 1e9);
        }

        private List<NanoDateTime> ObtainTimestampsFromIndexes(List<int> indexes, int initialRecordIndex, double deadband, double sampleRate, NanoDateTime startTime)
        {
            var timestamps = new List<NanoDateTime>();
            int lastIndex = 0;
            foreach (var index in indexes.ToList())
            {
                // A lastIndex of 0 means nothing has been kept yet, so the first row always
                // passes. Later gaps are measured from the last kept row: rows [10, 30, 2000] at
                // 1e6 Hz with a 1 ms deadband keep 10 and 2000.
                double difference = (lastIndex == 0) ? deadband : (index - lastIndex) / sampleRate;
                // Only add a timestamp if it is greater than the deadband
                if (difference < deadband)
                {
                    continue;
                }
                var timestamp = ObtainNextFaultTimestamp(index, startTime, initialRecordIndex, sampleRate);
                timestamps.Add(timestamp);
                lastIndex = index;
            }
            
            return timestamps;
        }
    }
}
