/*
 * Extends the base fault record with the traveling-wave section cut from each end's record and the
 * sample index where the wave arrival was found in each. One constructor stores all of these; the
 * other stores only the timestamps and profile, leaving the matrices null and the indexes at zero.
 */
using Timestamp;
using MathNet.Numerics.LinearAlgebra;

namespace FaultLocator.Methods
{
    public class FaultAdvanced : FaultBase
    {
        public Matrix<double> travelingWaveSourceSection;
        public Matrix<double> travelingWaveTargetSection;
        public int sourceTravelingWaveArrivalTimeIndex;
        public int targetTravelingWaveArrivalTimeIndex;

        public FaultAdvanced(NanoDateTime faultTimestampForSource, NanoDateTime faultTimestampForTarget, Matrix<double> travelingWaveSourceSection, Matrix<double> travelingWaveTargetSection, int sourceTravelingWaveArrivalTimeIndex, int targetTravelingWaveArrivalTimeIndex, Utility.Profiles.AdvancedProfile profile) : base(faultTimestampForSource, faultTimestampForTarget, profile)
        {
            this.travelingWaveSourceSection = travelingWaveSourceSection;
            this.travelingWaveTargetSection = travelingWaveTargetSection;
            this.sourceTravelingWaveArrivalTimeIndex = sourceTravelingWaveArrivalTimeIndex;
            this.targetTravelingWaveArrivalTimeIndex = targetTravelingWaveArrivalTimeIndex;
        }

        /// <summary>
        /// The locator builds its switch-on entries with this form, since they carry no wave
        /// sections.
        /// </summary>
        public FaultAdvanced(NanoDateTime faultTimestampForSource, NanoDateTime faultTimestampForTarget, Utility.Profiles.AdvancedProfile profile) : base(faultTimestampForSource, faultTimestampForTarget, profile)
        {

        }
    }
}
