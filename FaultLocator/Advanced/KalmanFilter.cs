/*
 * Estimates, sample by sample, the DC term and the amplitude and phase of each harmonic of a
 * sampled current with a Kalman filter. The state vector holds one DC coefficient plus a cosine
 * and a sine coefficient per harmonic. ApplyFilter seeds the state by least squares over the first
 * fundamental cycle, then runs a gain, residue and update step for every sample, writing into
 * three matrices. The three getters return those matrices; they are null until ApplyFilter has
 * run.
 */
using FaultLocator.Utility;
using MathNet.Numerics.LinearAlgebra;

namespace FaultLocator.Advanced {
	public class KalmanFilter {
		private MathFunctions mathFunctions = new MathFunctions();
		private Matrix<double> harmonicAmplitudeMatrix, harmonicPhaseMatrix, filterResidueMatrix;

		public bool ApplyFilter(double[] current, double frequency, double sampleRate, int harmonics) {
			try {
				// State size is one DC coefficient plus a cosine/sine pair per harmonic, e.g.
				// harmonics = 3 gives K = 7.
				int K = 2 * harmonics + 1;

				// Row 0 holds the DC term and row k holds harmonic k; there is one column per
				// input sample.
				this.harmonicAmplitudeMatrix = this.mathFunctions.Zeros(harmonics + 1, current.Length);
				this.harmonicPhaseMatrix = this.mathFunctions.Zeros(harmonics + 1, current.Length);
				this.filterResidueMatrix = this.mathFunctions.Zeros(1, current.Length);

				/* Instance and initialize variables */
				Matrix<double> bk = this.mathFunctions.Zeros(K, 1);
				// Fundamental phase advance per sample in radians, e.g. 60 Hz sampled at 7680 Hz
				// gives 2π/128 ≈ 0.0491.
				double omega0 = 2 * System.Math.PI * (frequency / sampleRate);
				// Identity transition: the predicted state for the next sample equals the current
				// updated state.
				Matrix<double> Hk = this.mathFunctions.Eye(K, K);
				Matrix<double> uk = this.mathFunctions.Zeros(1, K);
				// Entry 0 is the DC regressor and stays 1; the other entries are rewritten for
				// every sample.
				uk.At(0, 0, 1);
				// Samples in one fundamental cycle, rounded, e.g. 7680 / 60 = 128; current must
				// hold at least this many samples or the copy into Y fails.
				int samples1C = System.Convert.ToInt32(sampleRate / frequency);
				Matrix<double> G = this.mathFunctions.Zeros(samples1C, K);

				/* Create matrix Gk (eq. 7 from paper) */
				for (int i = 0; i < samples1C; i++) {
					// Each row of G is the regressor for one sample of the first cycle: a DC
					// column, then the cosine and sine of each harmonic at that sample.
					G.At(i, 0, 1 / System.Math.Sqrt(2));
					for (int j = 0; j < harmonics; j++) {
						G.At(i, 2 * j + 1, System.Math.Cos(i * (j + 1) * omega0));
						G.At(i, 2 * j + 2, System.Math.Sin(i * (j + 1) * omega0));
					}
				}

				/* Initialize vector Xk (32 eq. from paper) */
				Matrix<double> Y = this.mathFunctions.CreateMatrix(samples1C, 1);
				for (int i = 0; i < samples1C; i++) {
					Y.At(i, 0, current[i]);
				}

				// Least-squares fit over the first cycle gives the initial state estimate.
				Matrix<double> Xk = this.mathFunctions.PseudoInverse(G).Multiply(Y);

				// Measurement noise Rk is taken as the variance of the first-cycle fit residual.
				double Rk = this.mathFunctions.Variance(Y.Subtract(G.Multiply(Xk)));
				// Initial covariance is (GᵀG)⁻¹·Rk, so GᵀG must be invertible, which needs at
				// least K well-spread samples per cycle.
				Matrix<double> Pk = G.Transpose().Multiply(G).Inverse().Multiply(Rk);
				Matrix<double> Q = this.mathFunctions.Eye(K, K).Multiply(Rk);

				/* Calculates Xk using Kalman Estimation - see Algorithm on slide 148 */
				double thetak = 0;

				Matrix<double> Xkk = this.mathFunctions.CreateMatrix(K, 1);
				Matrix<double> Pkk = this.mathFunctions.CreateMatrix(K, K);
				// Per sample: gain bk = Pk·uᵀ·(u·Pk·uᵀ + Rk)⁻¹, residue = current[h] − u·Xk
				// (stored), Xkk = Xk + bk·residue, Pkk = (I − bk·u)·Pk. The first cycle is
				// filtered again here even though it seeded the state.
				for (int h = 0; h < current.Length; h++) {
					for (int j = 0; j < harmonics; j++) {
						// The regressor uses the running phase thetak instead of h·omega0, so its
						// cosine and sine arguments stay bounded.
						uk.At(0, 2 * j + 1, System.Math.Cos((j + 1) * thetak));
						uk.At(0, 2 * j + 2, System.Math.Sin((j + 1) * thetak));
					}

					/* Calculate bk */
					bk = Pk.Multiply(uk.Transpose())
						.Multiply((uk.Multiply(Pk)
							  .Multiply(uk.Transpose()) + Rk).Inverse());

					/* Calculate residue */
					this.filterResidueMatrix.At(0, h, current[h] - uk.Multiply(Xk).At(0, 0));

					/* Calculate Xk */
					Xkk = Xk.Add(bk.Multiply(this.filterResidueMatrix.At(0, h)));

					/* Calculate Pk */
					Pkk = this.mathFunctions.Eye(K, K).Subtract(bk.Multiply(uk))
						.Multiply(Pk);

					/* Extraction of amplitude and phase */
					this.harmonicAmplitudeMatrix.At(0, h, Xkk.At(0, 0));
					// Row 0 stores the signed DC coefficient as its amplitude, which can be
					// negative, and a phase of 0.
					this.harmonicPhaseMatrix.At(0, h, 0);
					for (int k = 1; k <= harmonics; k++) {
						// Amplitude is the length of the cosine/sine pair, e.g. coefficients 3 and
						// 4 give 5.
						this.harmonicAmplitudeMatrix.At(k, h,
									   System.Math.Sqrt(
										   System.Math.Pow(Xkk.At((k * 2) - 1, 0), 2) +
										   System.Math.Pow(Xkk.At(k * 2, 0), 2)));

						// Phase is atan2(sine, cosine), in radians in (−π, π].
						this.harmonicPhaseMatrix.At(k, h,
								   System.Math.Atan2(Xkk.At(k * 2, 0),
									   Xkk.At((k * 2) - 1, 0)));
					}

					/* Update thetak */
					thetak += omega0;
					// Keeps thetak within [−π, π]; subtracting 2π leaves every harmonic's cosine
					// and sine unchanged.
					if (thetak > System.Math.PI) {
						thetak -= 2 * System.Math.PI;
					} else if (thetak < -System.Math.PI) {
						thetak += 2 * System.Math.PI;
					}

					/* State refresh equations */
					Xk = Hk.Multiply(Xkk);

					/* Divergence prevention */
					Pk = Hk.Multiply(Pkk)
							   .Multiply(Hk.Transpose())
							   .Add(Q);
				}

				// Transposing makes each column one harmonic, so the differences run along time.
				Matrix<double> difPhaseMatrix = this.mathFunctions.Diff(this.harmonicPhaseMatrix.Transpose());

				// atan2 output jumps by about 2π when a phase crosses ±π; these two calls apply
				// thresholds of ±3π/2 with offsets of ∓2π to the differences.
				difPhaseMatrix = this.mathFunctions.FindAndAddValue(difPhaseMatrix, 3 * System.Math.PI / 2, true, -2 * System.Math.PI);
				difPhaseMatrix = this.mathFunctions.FindAndAddValue(difPhaseMatrix, -3 * System.Math.PI / 2, false, 2 * System.Math.PI);

				/* To avoid confiuctions of phase estimatives between lines */
				Matrix<double> cumsumMatrix = this.mathFunctions.CreateMatrix(this.harmonicPhaseMatrix.ColumnCount, this.harmonicPhaseMatrix.RowCount);
				// Row 0 is each harmonic's first phase value and rows 1.. are the adjusted
				// differences, so the cumulative sum rebuilds the phase track from its true
				// starting value.
				cumsumMatrix.SetRow(0, this.harmonicPhaseMatrix.Transpose().Row(0));

				for (int i = 1; i < cumsumMatrix.RowCount; i++) {
					cumsumMatrix.SetRow(i, difPhaseMatrix.Row(i - 1));
				}

				// The result is transposed back to harmonics × samples and converted to degrees,
				// while amplitudes stay in input units.
				this.harmonicPhaseMatrix = this.mathFunctions.CumSum(cumsumMatrix).Transpose().Multiply(180 / System.Math.PI);
				return true;
			} catch {
				// Failures are rethrown rather than turned into false, so callers only ever see
				// true or an exception.
				throw;
			}
		}

		public Matrix<double> GetHarmonicAmplitudesEstimates() {
			// Returns the field itself, so a later ApplyFilter call or a caller's change to it
			// affects both sides.
			return this.harmonicAmplitudeMatrix;
		}

		public Matrix<double> GetHarmonicPhaseEstimates() {
			return this.harmonicPhaseMatrix;
		}

		public Matrix<double> GetFilterResidue() {
			return this.filterResidueMatrix;
		}
	}
}
