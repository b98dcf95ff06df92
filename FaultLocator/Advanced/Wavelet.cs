/*
 * Filters a signal with wavelet coefficients read from a data file and shifts the result to offset
 * the filter delay. One overload filters a single vector. The other filters the alpha and beta
 * components separately and returns their per-sample magnitude. The coefficient file is chosen by
 * wavelet type: DB3 uses the DB3 file and every other type uses the spline file. Every failure
 * returns null.
 */
using System;
using System.Globalization;
using System.Linq;
using FaultLocator.Enums;
using FaultLocator.Utility;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace FaultLocator.Advanced {
	public static class Wavelet {
		private const string DB3_FILE_NAME = "qdb3_third_scale.dat";
		private const string SPLINE_FILE_NAME = "qspline_third_scale.dat";

		public static Vector<double> Compute(Vector<double> signalData, EnumWaveletType waveletType) {
			try {
				MathFunctions mathFunctions = new MathFunctions();
				Vector<double> filter = GetFilterData(waveletType);
				Vector<double> lpm = mathFunctions.Conv(signalData, filter, false);
				int delay = filter.Count - 1;

				// The delay used is half the filter length, e.g. 12 taps give 6 samples.
				delay = filter.Count / 2;

				// Dropping the first delay samples moves the filtered output earlier so its
				// features line up with the input samples.
				lpm = lpm.SubVector(delay, lpm.Count - delay);
				// The zero vector restores the pre-trim length, so the last delay entries are
				// zero, e.g. 100 values with delay 6 become 94 values followed by 6 zeros.
				Vector<double> lp = mathFunctions.CreateVector(lpm.Count + delay, 0.0D);

				lp.SetSubVector(0, lpm.Count, lpm);

				return lp;
			} catch {
				// This includes a null filter from GetFilterData, which makes the convolution or
				// Count access throw.
				return null;
			}
		}

		public static Vector<double> Compute(Vector<double> alphaValues, Vector<double> betaValues, EnumWaveletType waveletType) {
			try {
				MathFunctions mathFunctions = new MathFunctions();
				Vector<double> filter = GetFilterData(waveletType);
				Vector<double> alphaConv = mathFunctions.Conv(alphaValues, filter, false);
				Vector<double> betaConv = mathFunctions.Conv(betaValues, filter, false);
				int delay = filter.Count - 1;

				delay = filter.Count / 2;

				// The magnitude merges both filtered components, so the output does not depend on
				// which phase component carries the transient.
				Vector<double> lpm = alphaConv.PointwisePower(2)
							  .Add(betaConv.PointwisePower(2))
							  .PointwisePower(0.5);

				/* Cuts off the first 'delay' samples */
				lpm = lpm.SubVector(delay, lpm.Count - delay);
				/* Create a zero vector 'delay' samples longer than lpm */
				Vector<double> lp = mathFunctions.CreateVector(lpm.Count + delay, 0.0D);
				/* Replaces part of the vector 'lp' with the vector 'lpm' */
				lp.SetSubVector(0, lpm.Count, lpm);

				return lp;
			} catch {
				return null;
			}
		}

		private static Vector<double> GetFilterData(EnumWaveletType waveletType) {
			try {
				MathFunctions mathFunctions = new MathFunctions();
				string contents = waveletType == EnumWaveletType.DB3 ? Useful.ReadFile(DB3_FILE_NAME) : Useful.ReadFile(SPLINE_FILE_NAME);

				// Expects one number per line, split only on CRLF and parsed with the invariant
				// culture; an LF-only file or a blank interior line fails to parse, and the method
				// returns null.
				double[] filterData = contents.Trim().Split(new[] { "\r\n" }, StringSplitOptions.None).ToList()
					.Select(o => double.Parse(o, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

				return mathFunctions.CreateVector(filterData);
			} catch {
				return null;
			}
		}
	}
}
