/*
 * Detects saturation by looking at the source and target traveling-wave sections together.
 */
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;
using MathNet.Numerics.LinearAlgebra;

namespace FaultLocator.Utility.Profiles
{
    public class SaturatedProfile : AdvancedProfile
    {
        private MathFunctions mathFunctions = new MathFunctions();

        public SaturatedProfile(AdvancedAlgorithm algorithm, bool enabled) : base(algorithm, enabled) { }

        public override EnumProfileType Type => EnumProfileType.SATURATED;

        /// <summary>
        /// Determines if any sample of the traveling wave sections reached the saturation level
        /// </summary>
        public bool IsSaturated(Matrix<double> travelingWaveSourceSection, Matrix<double> travelingWaveTargetSection)
        {
            double[] allValues = mathFunctions.ConcatenateArrays(travelingWaveSourceSection.ToColumnMajorArray(), travelingWaveTargetSection.ToColumnMajorArray());
            // Abs acts on the freshly concatenated array, so the sections themselves stay
            // unchanged. Any magnitude above 0.9921875 in either section counts as saturation.
            return mathFunctions.Max(mathFunctions.Abs(allValues)) > 0.9921875;
        }
    }
}
