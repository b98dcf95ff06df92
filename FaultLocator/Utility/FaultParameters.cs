/*
 * Holds the settings used for fault location: four detection profiles, each tied to one algorithm,
 * plus scalar limits for consecutive faults and the traveling-wave window. The parameterless and
 * count-only constructors assemble defaults from Constants. The full constructor takes every value
 * from the caller, and both paths assign through one private method. Equals compares every scalar
 * and every profile, while GetHashCode uses only two scalars.
 */
using System;
using FaultLocator.Utility.Algorithms;
using FaultLocator.Utility.Profiles;

namespace FaultLocator.Utility
{
	public class FaultParameters {
		public StandardProfile StandardProfile { get; private set; }
		public SaturatedProfile SaturatedProfile { get; private set; }
		public HighFrequencyAttenuationProfile HighAttenuationProfile { get; private set; }
		
		public SwitchOnProfile SwitchOnProfile { get; private set; }

		public double WaveformFactor { get; private set; }

		public double MaximumNumberOfConsecutiveFaults { get; private set; }

		public double DeadbandWindowForConsecutiveFaults { get; private set; }

		public double MinimumDistanceForConsecutiveFaults { get; private set; }

		public double TwRegionSize { get; private set; }

		/// <summary>
		/// Defaults to Constants.MAXIMUM_FAULTS, which is 1.
		/// </summary>
		public FaultParameters()
			: this(Constants.MAXIMUM_FAULTS) {
		}

		/// <summary>
		/// Values are stored as given with no checks; a null profile here makes a later Equals call
		/// on this instance throw NullReferenceException.
		/// </summary>
		public FaultParameters(
			StandardProfile standardProfile,
			SaturatedProfile saturatedProfile,
			HighFrequencyAttenuationProfile highAttenuationProfile,
			SwitchOnProfile switchOnProfile,
			double waveformFactor,
			double maxNumberOfConsecutiveFaults,
			double deadbandWindowForConsecutiveFaults,
			double minDistanceForConsecutiveFaults,
			double twRegionSize) {
			this.InitializeFaultParameters(
				standardProfile,
				saturatedProfile,
				highAttenuationProfile,
				switchOnProfile,
				waveformFactor,
				maxNumberOfConsecutiveFaults,
				deadbandWindowForConsecutiveFaults,
				minDistanceForConsecutiveFaults,
				twRegionSize);
		}
		/// <summary>
		/// Default wiring: standard uses correlation, saturated uses DB3 wavelet, high-frequency
		/// attenuation uses high impedance, and switch-on uses spline wavelet. The wavelet
		/// thresholds are 0.25 for DB3 and 0.2 for spline.
		/// </summary>
		public FaultParameters(double maxNumberOfConsecutiveFaults) {
			var correlation = new CorrelationAlgorithm(Constants.TW_FACTOR);
			var highImpedance = new HighImpedanceAlgorithm(Constants.TW_FACTOR);
			var waveletDb3 = new WaveletDB3Algorithm(Constants.DEFAULT_DB3_PERCENTAGE_THRESHOLD,
						Constants.MIN_WAVELET_ENERGY,
						Constants.MINIMUM_SIGNAL_WAVELET_PERCENTAGE_ENERGY);
			var waveletSpline = new WaveletSplineAlgorithm(Constants.DEFAULT_SPLINE_PERCENTAGE_THRESHOLD,
						Constants.MIN_WAVELET_ENERGY,
						Constants.MINIMUM_SIGNAL_WAVELET_PERCENTAGE_ENERGY);
			var standard = new StandardProfile(correlation, Constants.STANDARD_PROFILE_ENABLED);
			var saturated = new SaturatedProfile(waveletDb3, Constants.SATURATED_PROFILE_ENABLED);
			var highFrequencyAttenuation = new HighFrequencyAttenuationProfile(highImpedance, Constants.HIGH_ATTENUATION_PROFILE_ENABLED, Constants.SIGNAL_ATTENUATION_THRESHOLD_RATIO);
			var switchOn = new SwitchOnProfile(waveletSpline, Constants.SWITCH_ON_PROFILE_ENABLED,
						Constants.SOTF_DEADBAND_BEFORE_FAULT_SECONDS,
						Constants.SOTF_ANALYSIS_WINDOW_CYCLES,
						Constants.SOTF_THRESHOLD_ZEROCROSS,
						Constants.SOTF_TW_RECORD_WINDOW_SECONDS,
						Constants.SOTF_DEADBAND_DISTANCE_KM,
						Constants.SOTF_DEADBAND_SECONDS);

			// The consecutive-fault deadband is fixed at 1.0 here, and the traveling-wave region
			// is the 2 ms default window.
			this.InitializeFaultParameters(
				standard,
				saturated,
				highFrequencyAttenuation,
				switchOn,
				Constants.WAVEFORM_FACTOR,
				maxNumberOfConsecutiveFaults,
				1.0,
				Constants.MINIMUM_DISTANCE_CONSECUTIVE_FAULTS,
				Constants.TW_RECORD_WINDOW_SECONDS);
		}

		/// <summary>
		/// The single assignment point for both constructors, so the private setters are written
		/// nowhere else.
		/// </summary>
		private void InitializeFaultParameters(
			StandardProfile standardProfile,
			SaturatedProfile saturatedProfile,
			HighFrequencyAttenuationProfile highAttenuationProfile,
			SwitchOnProfile switchOnProfile,
			double waveformFactor,
			double maxNumberOfConsecutiveFaults,
			double deadbandWindowForConsecutiveFaults,
			double minDistanceForConsecutiveFaults,
			double twRegionSize) {
			this.StandardProfile = standardProfile;
			this.SaturatedProfile = saturatedProfile;
			this.HighAttenuationProfile = highAttenuationProfile;
			this.SwitchOnProfile = switchOnProfile;
			this.WaveformFactor = waveformFactor;
			this.MaximumNumberOfConsecutiveFaults = maxNumberOfConsecutiveFaults;
			this.DeadbandWindowForConsecutiveFaults = deadbandWindowForConsecutiveFaults;
			this.MinimumDistanceForConsecutiveFaults = minDistanceForConsecutiveFaults;
			this.TwRegionSize = twRegionSize;
		}

		public override bool Equals(object obj) {
			FaultParameters faultParameters = obj as FaultParameters;
			if (faultParameters == null) {
				return false;
			}

			// Doubles are compared exactly, so values that differ only by rounding count as
			// different; scalars are checked before the profile Equals calls.
			if (this.WaveformFactor != faultParameters.WaveformFactor) return false;
			if (this.MaximumNumberOfConsecutiveFaults != faultParameters.MaximumNumberOfConsecutiveFaults) return false;
			if (this.DeadbandWindowForConsecutiveFaults != faultParameters.DeadbandWindowForConsecutiveFaults) return false;
			if (this.MinimumDistanceForConsecutiveFaults != faultParameters.MinimumDistanceForConsecutiveFaults) return false;
			if (this.TwRegionSize != faultParameters.TwRegionSize) return false;
			if (!this.StandardProfile.Equals(faultParameters.StandardProfile)) return false;
			if (!this.SaturatedProfile.Equals(faultParameters.SaturatedProfile)) return false;
			if (!this.HighAttenuationProfile.Equals(faultParameters.HighAttenuationProfile)) return false;
			if (!this.SwitchOnProfile.Equals(faultParameters.SwitchOnProfile)) return false;

			return true;
		}

		public override int GetHashCode() {
			// Hashes only WaveformFactor and MaximumNumberOfConsecutiveFaults, which stays
			// consistent with Equals because equal instances share both values.
			return Tuple.Create(this.WaveformFactor, this.MaximumNumberOfConsecutiveFaults).GetHashCode() << 2;
		}
	}
}
