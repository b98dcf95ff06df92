/*
 * Provides peak-search helpers over vectors and a pipeline that finds peaks in a wavelet response.
 * ObtainWaveletValues converts a three-column matrix into alpha and beta components, filters them
 * with Wavelet.Compute, and the Obtain methods then search that result. Search results use
 * negative codes: −2 for bad arguments and −1 for no qualifying peak, in the same integer space as
 * valid indexes.
 */
using MathNet.Numerics.LinearAlgebra;
using NLog;
using FaultLocator.Advanced;
using FaultLocator.Enums;
using System;
using System.Collections.Generic;

namespace FaultLocator.Utility
{
	public static class MaximumFunctions {
		/// <summary>
		/// Index defaults to −1, so a default instance reads as "no peak found".
		/// </summary>
		public class MaximumIndexValue {
			public int Index { get; set; }
			public double Value { get; set; }
			public double AbsMaxValue { get; set; }

			public MaximumIndexValue() {
				this.Index = -1;
				this.Value = 0.0;
				this.AbsMaxValue = 0.0;
			}
		}

		public enum returnError {
			wrongParameter = -2,
			maximumValueBellowThreshold = -1
		}

		/// <summary>
		/// Searches by absolute value from startIndex and returns an index into the full vector; a
		/// peak magnitude just below minimumValue returns −1, while one equal to it passes.
		/// </summary>
		public static int GlobalMaximumIndex(Vector<double> vector, int startIndex = 0, double minimumValue = Constants.MIN_WAVELET_ENERGY) {
			if (vector == null || (startIndex < 0 || startIndex > vector.Count)) {
				return (int)returnError.wrongParameter;
			}

			// E.g. length 10 and startIndex 4 search 6 entries; a hit at local index 2 returns 6.
			vector = vector.SubVector(startIndex, vector.Count - startIndex);

			double vectorAbsMaximum = vector.AbsoluteMaximum();

			if (vectorAbsMaximum < minimumValue) {
				return (int)returnError.maximumValueBellowThreshold;
			}

			return vector.AbsoluteMaximumIndex() + startIndex;
		}

		/// <summary>
		/// Finds the index of the closest maximum point in a data vector.
		/// </summary>
		/// <param name="vector">Data vector.</param>
		/// <param name="startIndex">Index from where the search begins.</param>
		/// <param name="maximumPercentageThreshold">
		/// Minimum value threshold to consider that point to be a peak, expressed by the percentage of the vector maximum value.
		/// </param>
		/// <returns>Index of the closest maximum point.</returns>
		public static MaximumIndexValue FirstLocalMaximumIndexValue(Vector<double> vector, int startIndex = 0,
													  double maximumPercentageThreshold = Constants.DEFAULT_WAVELET_PERCENTAGE_THRESHOLD) {
			// Starts at −2, so the argument checks below can return it unchanged.
			MaximumIndexValue miv = new MaximumIndexValue {
				Index = (int)returnError.wrongParameter,
				Value = 0.0
			};

			if (vector == null || (startIndex < 0 || startIndex > vector.Count) || maximumPercentageThreshold < 0) {
				return miv;
			}

			try {
				// The threshold comes from the whole vector's absolute maximum, not only the part
				// after startIndex, e.g. a maximum of 8 and 0.25 give 2.
				double vectorMax = vector.AbsoluteMaximum();
				double valueThreshold = maximumPercentageThreshold * vectorMax;

				vector = vector.SubVector(startIndex, vector.Count - startIndex);

				// A peak must be strictly greater than both neighbours and the threshold. The
				// subvector's end points, flat tops and negative peaks never qualify, and the
				// first match is returned.
				for (int i = 1; i < vector.Count - 1; i++) {
					double vectorAt = vector.At(i);
					if (vectorAt > valueThreshold && vectorAt > vector.At(i - 1) && vectorAt > vector.At(i + 1)) {
						// Adds startIndex back so the index refers to the full vector.
						miv.Index = i + startIndex;
						miv.Value = vectorAt;
						miv.AbsMaxValue = vectorMax;

						return miv;
					}
				}

				// No local max found
				miv.Index = -1;
			} catch (Exception e) {
				// After an exception the result keeps Index −2.
				LoggingErrorMessage($"Unable to find first local maximum point index and value in a data vector. Reason: {e.Message}");
			}

			return miv;
		}


		/// <summary>
		/// Returns all qualifying indexes in ascending order, an empty list if none, or null on bad
		/// arguments or an exception inside the loop.
		/// </summary>
		public static List<int> LocalMaximumIndexes(Vector<double> vector, double maximumThreshold = Constants.DEFAULT_WAVELET_PERCENTAGE_THRESHOLD) {
			if (vector == null || maximumThreshold < 0) {
				return null;
			}

			List<int> localMaximumIndexes = new List<int>();
			// This runs before the try, so an exception here is not caught or logged by this
			// method.
			double vectorAbsMax = vector.AbsoluteMaximum();

			try {
				double valueThreshold = maximumThreshold * vectorAbsMax;
				for (int i = 1; i < vector.Count - 1; i++) {
					double vectorAt = vector.At(i);
					if (vectorAt > valueThreshold && vectorAt > vector.At(i - 1) && vectorAt > vector.At(i + 1)) {
						localMaximumIndexes.Add(i);
					}
				}
			} catch (Exception e) {
				LoggingErrorMessage($"Unable to find a list of local maximum point indexes in a data vector. Reason: {e.Message}");

				return null;
			}

			return localMaximumIndexes;
		}

		public static MaximumIndexValue ObtainLocalMaxIndexValueFromWavelet(Matrix<double> data, EnumWaveletType waveletType) {
			Vector<double> waveletResult = ObtainWaveletValues(data, waveletType);

			// A failed wavelet step gives Index −1, not −2; otherwise the search starts at 0 with
			// the default 25 % threshold.
			if (waveletResult == null) {
				return new MaximumIndexValue();
			}

			return FirstLocalMaximumIndexValue(waveletResult);
		}

		public static List<int> ObtainLocalMaxIndexesFromWavelet(Matrix<double> data, EnumWaveletType waveletType, double threshold) {
			Vector<double> waveletResult = ObtainWaveletValues(data, waveletType);

			// A failed wavelet step gives an empty list, but a negative threshold still makes
			// LocalMaximumIndexes return null.
			if (waveletResult == null) {
				return new List<int>();
			}

			return LocalMaximumIndexes(waveletResult, threshold);
		}

		public static Vector<double> ObtainWaveletValues(Matrix<double> data, EnumWaveletType waveletType) {
			ParksTransformation pt = new ParksTransformation();

			// The bool result is ignored; for a fresh instance a failed Compute leaves AlphaValues
			// and BetaValues null, and those nulls are passed on to Wavelet.Compute.
			pt.Compute(data);

			return Wavelet.Compute(pt.AlphaValues, pt.BetaValues, waveletType);
		}

		private static void LoggingErrorMessage(string message) {
			// The logger is fetched by name on every call.
			var logger = NLog.LogManager.GetLogger("MaximumFunctions");
			logger.Error(message);
		}
	}
}
