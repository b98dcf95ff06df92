using System;
using System.Collections.Generic;
using FaultLocator.Enums;

namespace FaultLocator.Utility {
	public static class Constants {
		#region General Constants

		public const double QUANTIZATION_STEP = 0.0078125;

		/// <summary>
		/// Light propagation speed, in km/s, in vacuum
		/// </summary>
		public const double SPEED_OF_LIGHT_KM = 299792.458;

		/// <summary>
		/// Maximum admissible difference, in seconds, between sending and receiving terminal TW detection
		/// </summary>
		public const double MAXIMUM_TIMESTAMP_DIFFERENCE = 0.020;

		/// <summary>
		/// Minimum admissible fault interval, in cycles
		/// </summary>
		public const double MINIMUM_CYCLES_BETWEEN_FAULTS = 1;

		/// <summary>
		/// A maximum of faults per file for real scenarios
		/// </summary>
		public const int MAXIMUM_FAULTS = 1;

		#endregion General Constants

		#region Switch On To Fault Specific constants

		/// <summary>
		/// SOTF re-energization point avoid range in seconds (1ms)
		/// </summary>
		public const double SOTF_DEADBAND_BEFORE_FAULT_SECONDS = 0.001;

		/// <summary>
		/// Analysis window in cycles (3cy)
		/// </summary>
		public const double SOTF_ANALYSIS_WINDOW_CYCLES = 3;

		/// <summary>
		/// SOTF nominal window % threshold
		/// </summary>
		public const double SOTF_THRESHOLD_NOMINAL_PERCENTAGE = 0.03;

		/// <summary>
		/// Zero cross threshold
		/// </summary>
		public const double SOTF_THRESHOLD_ZEROCROSS = 30.0;

		/// <summary>
		/// SOTF avoid range in km
		/// </summary>
		public const double SOTF_DEADBAND_DISTANCE_KM = 6;

		public const double SOTF_DEADBAND_SECONDS = 0.00002;

		/// <summary>
		/// Range window to capture TW record (15ms)
		/// </summary>
		public const double SOTF_TW_RECORD_WINDOW_SECONDS = 0.015;

		#endregion Switch On To Fault Specific constants

		#region Default Fault Parameters

		/// <summary>
		/// Range window to capture TW record (2ms)
		/// </summary>
		public const double TW_RECORD_WINDOW_SECONDS = 0.002;

		/// <summary>
		/// Wavelet % threshold to calculate distance result
		/// </summary>
		public const double DEFAULT_WAVELET_PERCENTAGE_THRESHOLD = 0.25;

		public const double DEFAULT_DB3_PERCENTAGE_THRESHOLD = 0.25;

		public const double DEFAULT_SPLINE_PERCENTAGE_THRESHOLD = 0.2;

		public static readonly Dictionary<EnumProfileType, string> ProfileAbbreviations =
			new Dictionary<EnumProfileType, string> {
				{EnumProfileType.SOTF, "SWO"},
				{EnumProfileType.SATURATED, "SAT"},
				{EnumProfileType.STANDARD, "STD"},
				{ EnumProfileType.HIGH_FREQUENCY_ATTENUATION, "HFA"},
				{ EnumProfileType.BASIC, "BSC"}
			};

		public static readonly Dictionary<EnumAlgorithmType, string> AlgoritmhsAbbreviations =
			new Dictionary<EnumAlgorithmType, string> {
				{EnumAlgorithmType.SPLINE, "WSP"},
				{EnumAlgorithmType.DB3, "WDB"},
				{EnumAlgorithmType.CORRELATION, "COR"},
				{EnumAlgorithmType.HIGH_IMPEDANCE, "HIM"},
				{EnumAlgorithmType.BASIC, "BSC"},
				{EnumAlgorithmType.TIMESTAMP, "TMS"}
			};

		/// <summary>
		/// Minimum signal wavelet % energy
		/// </summary>
		public const double MINIMUM_SIGNAL_WAVELET_PERCENTAGE_ENERGY = 0.025;

		/// <summary>
		/// Threshold noise-to-signal ratio
		/// </summary>
		public const double THRESHOLD_FROM_NOISE_TO_SIGNAL_WAVELET_ENERGY = 0.04;

		/// <summary>
		/// TW Factor
		/// </summary>
		public const double TW_FACTOR = 0.6;

		/// <summary>
		/// Waveform Factor
		/// </summary>
		public const double WAVEFORM_FACTOR = 0.2;

		/// <summary>
		/// Signal Attenuation Threshold Ratio
		/// </summary>
		public const double SIGNAL_ATTENUATION_THRESHOLD_RATIO = 0.25;


		/// <summary>
		/// Wavelet energy, between threshold and maximum value
		/// </summary>
		public const double MIN_WAVELET_ENERGY = 0.04;


		/// <summary>
		/// Minimum distance to allow more than one fault per record
		/// </summary>
		public const double MINIMUM_DISTANCE_CONSECUTIVE_FAULTS = 0.5;

		/// <summary>
		/// Enable standard fault location distances
		/// </summary>
		public const bool STANDARD_PROFILE_ENABLED = true;

		/// <summary>
		/// Enable saturated fault location distances
		/// </summary>
		public const bool SATURATED_PROFILE_ENABLED = true;

		/// <summary>
		/// Enable high frequency attenuation fault location distances
		/// </summary>
		public const bool HIGH_ATTENUATION_PROFILE_ENABLED = true;

		/// <summary>
		/// Enable sotf fault location distances
		/// </summary>
		public const bool SWITCH_ON_PROFILE_ENABLED = true;

		#endregion Default Fault Parameters
	}
}
