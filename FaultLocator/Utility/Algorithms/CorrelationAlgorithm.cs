/*
 * Refines the time difference between travelling-wave arrivals at the two line ends by
 * cross-correlating short windows of the source and target sections around their detected arrival
 * indices. ObtainTimeDifferenceInSeconds calls CalculateCorrelation. That method uses GetMatrixCc
 * to build, in each direction, a table of absolute normalized correlations by lag and column, then
 * shifts the given difference by the strongest lag. When no correlation passes 0.95, or any step
 * throws, the given difference comes back unchanged. Arrival indices are searched with TwFactor on
 * sections from which the mean of the record's first 10000 rows has been removed.
 */
using FaultLocator.Methods;
using MathNet.Numerics.LinearAlgebra;
using System;
using FaultLocator.Utility;
using ComtradeService.Interfaces;
using FaultLocator.Enums;
using System.Collections.Generic;
using System.Linq;

namespace FaultLocator.Utility.Algorithms
{
    public class CorrelationAlgorithm : AdvancedAlgorithm
    {
        public double TwFactor { get; private set; }

        public override EnumAlgorithmType Type => EnumAlgorithmType.CORRELATION;

        private MathFunctions MathFunctions = new MathFunctions();

        public CorrelationAlgorithm(double twFactor)
        {
            this.TwFactor = twFactor;
        }

        public override bool Equals(object obj)
        {
            CorrelationAlgorithm algorithm = obj as CorrelationAlgorithm;
            // Two instances are equal only when both are this type, share TwFactor and pass the
            // base comparison.
            if (algorithm == null || this.TwFactor != algorithm.TwFactor || !base.Equals(algorithm))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return this.TwFactor.GetHashCode() << 2;
        }

        public override double ObtainTimeDifferenceInSeconds(double differenceInSeconds, FaultAdvanced fault, double sampleRate)
        {
            double? time = this.CalculateCorrelation(fault.travelingWaveSourceSection, fault.travelingWaveTargetSection, differenceInSeconds, fault.sourceTravelingWaveArrivalTimeIndex, fault.targetTravelingWaveArrivalTimeIndex, sampleRate);
            // Null means the correlation was too weak or failed, so the caller's own estimate is
            // kept.
            if (time.HasValue)
            {
                return time.Value;
            }
            return differenceInSeconds;
        }

        protected override int GetTravelingWaveArrivalTimeIndex(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection)
        {
            Matrix<double> complete = Useful.GetData(travelingWaveRecord);
            // The record needs at least 10000 rows, or SubMatrix throws before the search runs.
            Matrix<double> invariantSection = travelingWaveSection.Subtract(mathFunctions.Ones(travelingWaveSection.RowCount, 1).Multiply(mathFunctions.Mean(complete.SubMatrix(0, 10000, 0, complete.ColumnCount))));
            return GetAuxiliarIndex(invariantSection, Constants.QUANTIZATION_STEP, this.TwFactor);
        }

        protected override List<int> GetListTWArrivalTimeIndexes(IComtradeRecord travelingWaveRecord, Matrix<double> travelingWaveSection)
        {
            Matrix<double> complete = Useful.GetData(travelingWaveRecord);
            Matrix<double> invariantSection = travelingWaveSection.Subtract(mathFunctions.Ones(travelingWaveSection.RowCount, 1).Multiply(mathFunctions.Mean(complete.SubMatrix(0, 10000, 0, complete.ColumnCount))));
            return GetAuxiliarIndexes(invariantSection, Constants.QUANTIZATION_STEP, this.TwFactor);
        }

        private double? CalculateCorrelation(Matrix<double> sectionSourceMatrix, Matrix<double> sectionTargetMatrix, double dt, int indexSource, int indexTarget, double sampleRate)
        {
            try
            {
                // The half-width of the lag search in samples, rounded up. At 1,000,000 samples
                // per second it is 50, so lags from -50 to +50 are tried.
                int pointIndex5Hz = Convert.ToInt32(Math.Ceiling(0.00005 * sampleRate));
                Matrix<double> matrixXYccSource = this.GetMatrixCc(pointIndex5Hz, sectionSourceMatrix, sectionTargetMatrix, indexSource, indexTarget);
                // With the roles swapped, the source window now slides against a fixed target
                // window.
                Matrix<double> matrixYXccTarget = this.GetMatrixCc(pointIndex5Hz, sectionTargetMatrix, sectionSourceMatrix, indexTarget, indexSource);

                Vector<double> maxSource = this.MathFunctions.Max(matrixXYccSource).Row(0);
                Vector<double> maxTarget = this.MathFunctions.Max(matrixYXccTarget).Row(0);

                Matrix<double> d = this.MathFunctions.CreateMatrix(1, matrixXYccSource.ColumnCount);
                Matrix<double> c = this.MathFunctions.CreateMatrix(1, matrixYXccTarget.ColumnCount);

                for (int i = 0; i < matrixXYccSource.ColumnCount; i++)
                {
                    // Each column's entry is the lag row where that column first reaches its
                    // maximum.
                    d.At(0, i, this.MathFunctions.FirstMax(matrixXYccSource.Column(i).ToArray(), maxSource.At(i)));
                }

                for (int i = 0; i < matrixYXccTarget.ColumnCount; i++)
                {
                    c.At(0, i, this.MathFunctions.FirstMax(matrixYXccTarget.Column(i).ToArray(), maxTarget.At(i)));
                }

                var maxCorrelation = this.MathFunctions.Max(this.MathFunctions.ConcatenateArrays(maxSource.ToArray(), maxTarget.ToArray()));

                // Absolute normalized correlations lie between 0 and 1, so only nearly identical
                // wave shapes refine the time.
                if (maxCorrelation > 0.95)
                {
                    double val1 = this.MathFunctions.Max(maxSource.ToArray());
                    double val2 = this.MathFunctions.Max(maxTarget.ToArray());
                    if (val1 > val2)
                    {
                        // Lag row r means a shift of r - deltan samples. With deltan 50 at
                        // 1,000,000 samples per second, row 53 gives 3e-6 s, which is subtracted
                        // here. A tie between the two maxima goes to the target branch, which adds
                        // the lag.
                        return dt - ((d.At(0, this.MathFunctions.FirstMax(maxSource.ToArray(), val1)) - pointIndex5Hz) / sampleRate);
                    }
                    else
                    {
                        return dt + ((c.At(0, this.MathFunctions.FirstMax(maxTarget.ToArray(), val2)) - pointIndex5Hz) / sampleRate);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // A window running past a section's end, for example, is logged here and gives
                // null.
                logger.Info("Unable to calculate the cross correlation.");
                logger.Info(ex.Message);
                return null;
            }
        }

        private Matrix<double> GetMatrixCc(int deltan, Matrix<double> sectionSourceMatrix, Matrix<double> sectionTargetMatrix, int indexSource, int indexTarget)
        {
            // The result has one row per lag from -deltan to +deltan and three columns, so each
            // section needs three columns for SetRow to fit.
            Matrix<double> ccOutput = this.MathFunctions.Zeros(2 * deltan + 1, 3);
            int dt = Convert.ToInt32(deltan / 2);

            // For deltan 50 and indexSource 200, the source window of 51 rows covers rows 174 to
            // 224. The start is clamped at row 0.
            int bgSource = (indexSource - dt - 1) >= 0 ? (indexSource - dt - 1) : 0;
            // The start is at least deltan, so the earliest shifted window, at bgTarget - deltan,
            // never begins before row 0. For example, indexTarget 300 gives 274 and indexTarget 40
            // gives 50.
            int bgTarget = (indexTarget - dt - deltan - 1) >= 0 ? (indexTarget - dt - 1) : deltan;

            Matrix<double> sectionSource = sectionSourceMatrix.SubMatrix(bgSource, deltan + 1, 0, sectionSourceMatrix.ColumnCount);
            Matrix<double> sectionTarget = this.MathFunctions.CreateMatrix(deltan + 1, sectionTargetMatrix.ColumnCount);

            for (int i = -deltan; i <= deltan; i++)
            {
                sectionTarget = sectionTargetMatrix.SubMatrix(bgTarget + i, deltan + 1, 0, sectionTargetMatrix.ColumnCount);
                // For each column this is the sum of products over the square root of the product
                // of the two Pow column sums. A window with zero energy gives NaN.
                Vector<double> vectorCc = sectionSource.PointwiseMultiply(sectionTarget).ColumnSums().PointwiseDivide(this.MathFunctions.Pow(sectionSource).ColumnSums().PointwiseMultiply(this.MathFunctions.Pow(sectionTarget).ColumnSums()).PointwisePower(0.5));
                ccOutput.SetRow(i + deltan, vectorCc.ToArray());
            }

            return this.MathFunctions.Abs(ccOutput);
        }
    }
}
