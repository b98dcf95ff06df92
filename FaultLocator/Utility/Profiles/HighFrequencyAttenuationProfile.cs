/*
 * Flags high-frequency attenuation between two ends by comparing the absolute peaks reported at
 * the source and the target.
 */
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;
using System;

namespace FaultLocator.Utility.Profiles
{
    public class HighFrequencyAttenuationProfile : AdvancedProfile
    {
        public double SignalAttenuationThresholdRatio { get; private set; }

        public HighFrequencyAttenuationProfile(AdvancedAlgorithm algorithm, bool enabled, double signalAttenuationThreshold) : base(algorithm, enabled)
        {
            this.SignalAttenuationThresholdRatio = signalAttenuationThreshold;
        }

        public override EnumProfileType Type => EnumProfileType.HIGH_FREQUENCY_ATTENUATION;

        public bool IsHighAttenuation(Utility.MaximumFunctions.MaximumIndexValue sourceLocalMaxValue, Utility.MaximumFunctions.MaximumIndexValue targetLocalMaxValue)
        {
            try
            {
                // Divides the smaller peak by the larger, so 0.2 and 0.8 give 0.25. Two zero peaks
                // give NaN, which fails the comparison below, so the result is false.
                double divValue = (sourceLocalMaxValue.AbsMaxValue < targetLocalMaxValue.AbsMaxValue) ? sourceLocalMaxValue.AbsMaxValue / targetLocalMaxValue.AbsMaxValue : targetLocalMaxValue.AbsMaxValue / sourceLocalMaxValue.AbsMaxValue;
                // True only when the ratio is below the threshold and exactly one peak, not both,
                // is under MIN_WAVELET_ENERGY.
                return (divValue < this.SignalAttenuationThresholdRatio) && ((sourceLocalMaxValue.AbsMaxValue < Constants.MIN_WAVELET_ENERGY) ^ (targetLocalMaxValue.AbsMaxValue < Constants.MIN_WAVELET_ENERGY));
            }
            catch (Exception ex)
            {
                logger.Error($"Error checking High Attenuation Profile: [{ex.Message}]");
                return false;
            }
        }

        public override bool Equals(object obj)
        {
            // Equality also requires the same ratio, on top of base equality.
            if (!(obj is HighFrequencyAttenuationProfile item) || SignalAttenuationThresholdRatio != item.SignalAttenuationThresholdRatio || !base.Equals(item))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // The hash uses only the ratio, so equal profiles hash alike.
            return SignalAttenuationThresholdRatio.GetHashCode() << 2;
        }
    }
}
