/*
 * Finds travelling-wave arrival indices by running the base class's index search on the Diff of
 * each section, with TwFactor and the shared quantization step. Equality depends on TwFactor and
 * the base comparison, and the hash depends only on TwFactor.
 */
using FaultLocator.Enums;
using FaultLocator.Methods;
using FaultLocator.Utility;
using ComtradeService.Interfaces;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;

namespace FaultLocator.Utility.Algorithms
{
    public class HighImpedanceAlgorithm : AdvancedAlgorithm
    {
        public double TwFactor { get; set; }

        public HighImpedanceAlgorithm(double twFactor)
        {
            this.TwFactor = twFactor;
        }

        public override EnumAlgorithmType Type => EnumAlgorithmType.HIGH_IMPEDANCE;

        public override bool Equals(object obj)
        {
            HighImpedanceAlgorithm algorithm = obj as HighImpedanceAlgorithm;
            // Two instances are equal only when both are this type, share TwFactor and pass the
            // base comparison.
            if (algorithm == null || this.TwFactor != algorithm.TwFactor || !base.Equals(algorithm))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return this.TwFactor.GetHashCode();
        }

        protected override int GetTravelingWaveArrivalTimeIndex(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection)
        {
            // Unlike the correlation algorithm, no pre-event mean is subtracted here. Only the
            // differenced section feeds the search.
            Matrix<double> complete = this.mathFunctions.Diff(travelingWaveSection);
            return GetAuxiliarIndex(complete, Constants.QUANTIZATION_STEP, TwFactor);
        }

        protected override List<int> GetListTWArrivalTimeIndexes(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection)
        {
            Matrix<double> complete = this.mathFunctions.Diff(travelingWaveSection);
            return GetAuxiliarIndexes(complete, Constants.QUANTIZATION_STEP, TwFactor);
        }
    }
}
