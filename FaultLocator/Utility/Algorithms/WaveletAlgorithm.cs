/*
 * Configures wavelet-based arrival detection. WaveletAlgorithm stores three thresholds and a
 * wavelet family. It answers the base class's two arrival-index hooks by passing the
 * traveling-wave section and the wavelet type to MaximumFunctions. One hook takes the Index of a
 * single local maximum, and the other uses Threshold to get a list of local-maximum indexes.
 * WaveletSplineAlgorithm and WaveletDB3Algorithm fix the wavelet family, and only the DB3 subclass
 * also changes Type.
 */
using FaultLocator.Enums;
using FaultLocator.Methods;
using FaultLocator.Utility;
using ComtradeService.Interfaces;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;

namespace FaultLocator.Utility.Algorithms
{
    public class WaveletAlgorithm : AdvancedAlgorithm
    {
        public double Threshold { get; set; }

        public double NoiseToSignalThreshold { get; set; }

        public double MinimumSignalEnergy { get; set; }

        /// <summary>
        /// Set once by the constructor and not exposed, but it takes part in Equals.
        /// </summary>
        private EnumWaveletType WaveletType;

        public WaveletAlgorithm(double threshold, double noiseToSignalThreshold, double minimumSignalEnergy, EnumWaveletType waveletType)
        {
            this.Threshold = threshold;
            this.NoiseToSignalThreshold = noiseToSignalThreshold;
            this.MinimumSignalEnergy = minimumSignalEnergy;
            this.WaveletType = waveletType;
        }

        /// <summary>
        /// Reports SPLINE whatever wavelet is configured, unless a subclass overrides it, as
        /// WaveletDB3Algorithm does.
        /// </summary>
        public override EnumAlgorithmType Type => EnumAlgorithmType.SPLINE;

        public override bool Equals(object obj)
        {
            WaveletAlgorithm algorithm = obj as WaveletAlgorithm;
            // Equal only when the other object is a WaveletAlgorithm with identical thresholds and
            // wavelet type and the base Type check also holds. The thresholds are compared with
            // exact double equality, so 0.1 and 0.1000001 differ.
            if (algorithm == null || this.Threshold != algorithm.Threshold || this.NoiseToSignalThreshold != algorithm.NoiseToSignalThreshold || this.MinimumSignalEnergy != algorithm.MinimumSignalEnergy || 
                this.WaveletType != algorithm.WaveletType || !base.Equals(algorithm))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only NoiseToSignalThreshold. Objects equal under Equals share that value, so
            // their hashes still match.
            return this.NoiseToSignalThreshold.GetHashCode() << 2;
        }

        protected override int GetTravelingWaveArrivalTimeIndex(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection)
        {
            return MaximumFunctions.ObtainLocalMaxIndexValueFromWavelet(travelingWaveSection, this.WaveletType).Index;
        }

        /// <summary>
        /// Unlike the single-arrival hook, this one passes Threshold to the search.
        /// </summary>
        protected override List<int> GetListTWArrivalTimeIndexes(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection)
        {
            return MaximumFunctions.ObtainLocalMaxIndexesFromWavelet(travelingWaveSection, this.WaveletType, Threshold);
        }
    }

    public class WaveletSplineAlgorithm : WaveletAlgorithm
    {
        public WaveletSplineAlgorithm(double threshold, double noiseToSignalThreshold, double minimumSignalEnergy) : base(threshold, noiseToSignalThreshold, minimumSignalEnergy, EnumWaveletType.SPLINE) { }
    }

    public class WaveletDB3Algorithm : WaveletAlgorithm
    {
        public WaveletDB3Algorithm(double threshold, double noiseToSignalThreshold, double minimumSignalEnergy) : base(threshold, noiseToSignalThreshold, minimumSignalEnergy, EnumWaveletType.DB3) { }
        /// <summary>
        /// Reports DB3 so that Type matches the configured wavelet, while the spline subclass keeps
        /// the inherited SPLINE.
        /// </summary>
        public override EnumAlgorithmType Type => EnumAlgorithmType.DB3;
    }
}
