/*
 * Converts three phase columns into the two orthogonal components alpha = a − b/2 − c/2 and beta =
 * (b − c)·√3/2, the Clarke form without a 2/3 scale. It also gives their per-sample magnitude,
 * then scales alpha and beta so the largest magnitude is 1.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace FaultLocator.Advanced {
	public class ParksTransformation {
		private const int CHANNELS_NUMBER = 3;
		public Vector<double> AbsValues { get; private set; }
		public Vector<double> AlphaValues { get; private set; }
		public Vector<double> BetaValues { get; private set; }

		public bool Compute(Matrix<double> data) {
			try {
				// On a wrong column count the properties keep their previous values, which are
				// null on a fresh instance.
				if (data.ColumnCount != CHANNELS_NUMBER) {
					return false;
				}

				Vector<double> ja = data.Column(0);
				Vector<double> jb = data.Column(1);
				Vector<double> jc = data.Column(2);

				this.AlphaValues = ja.Subtract(jb.Divide(2))
							   .Subtract(jc.Divide(2));

				this.BetaValues = jb.Subtract(jc)
							   .Multiply(System.Math.Sqrt(3) / 2);

				// AbsValues keeps the unscaled magnitude; only alpha and beta are divided below.
				this.AbsValues = this.AlphaValues.PointwisePower(2)
								   .Add(this.BetaValues.PointwisePower(2))
								   .PointwisePower(0.5);

				// If every sample is zero, maxAbs is 0 and the division yields NaN values without
				// an exception, so the call still returns true.
				double maxAbs = this.AbsValues.Maximum();
				this.AlphaValues = this.AlphaValues.Divide(maxAbs);
				this.BetaValues = this.BetaValues.Divide(maxAbs);

				return true;
			} catch {
				// Any exception becomes false, leaving whichever properties were already assigned.
				return false;
			}
		}
	}
}
