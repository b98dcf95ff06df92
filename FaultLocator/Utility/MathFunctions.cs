using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FaultLocator.Utility
{
    public class MathFunctions
    {
        #region Initialization

        /// <summary>
        /// Creates a dense matrix
        /// </summary>
        public Matrix<double> CreateMatrix(int rows, int columns)
        {
            return Matrix<double>.Build.Dense(rows, columns);
        }

        /// <summary>
        /// Creates a dense vector (1 x length).
        /// </summary>
        public Vector<double> CreateVector(int length, double valueVector)
        {
            return Vector<double>.Build.Dense(length, valueVector);
        }

        /// <summary>
        /// Creates a dense vector (1 x n).
        /// </summary>
        public Vector<double> CreateVector(double[] values)
        {
            return Vector<double>.Build.Dense(values);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a Matrix filled with zeros
        /// </summary>
        public Matrix<double> Zeros(int rows, int columns)
        {
            return Matrix<double>.Build.Dense(rows, columns, 0);
        }

        /// <summary>
        /// Creates a Vector filled with zeros
        /// </summary>
        public Vector<double> Zeros(int numElements)
        {
            return Vector<double>.Build.Dense(numElements, 0);
        }

        /// <summary>
        /// Creates a Matrix filled with ones
        /// </summary>
        public Matrix<double> Ones(int rows, int columns)
        {
            return Matrix<double>.Build.Dense(rows, columns, 1);
        }

        /// <summary>
        /// Creates a diagonal with ones. If n == m, the matrix is identity.
        /// </summary>
        public Matrix<double> Eye(int rows, int columns)
        {
            return Matrix<double>.Build.DenseIdentity(rows, columns);
        }

        /// <summary>
        /// Get the pseudo inverse of a matrix
        /// Ainv = (At*A)^-1 * At
        /// </summary>
        public Matrix<double> PseudoInverse(Matrix<double> matrix)
        {
            var matTrans = matrix.Transpose();
            return matTrans.Multiply(matrix).Inverse().Multiply(matTrans);
        }

        /// <summary>
        /// Get the variance of a matrix
        /// Note: Only the first column is considered.
        /// </summary>
        public double Variance(Matrix<double> matrix)
        {
            return Statistics.Variance(matrix.Column(0));
        }

        /// <summary>
        /// Same as diff function in MATLAB: x(n+1) - x(n)
        /// </summary>
        public Matrix<double> Diff(Matrix<double> matrix)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;
            var diffMatrix = Matrix<double>.Build.Dense(rows - 1, columns);

            for (int c = 0; c < columns; c++)
            {
                for (int r = 0; r < rows - 1; r++)
                {
                    diffMatrix.At(r, c, matrix.At(r + 1, c) - matrix.At(r, c));
                }
            }

            return diffMatrix;
        }

        /// <summary>
        /// Same as diff function in MATLAB: x(n+1) - x(n)
        /// </summary>
        public Vector<double> Diff(Vector<double> vector)
        {
            int size = vector.Count - 1;
            var vResult = Vector<double>.Build.Dense(size);

            for (int r = 0; r < size; r++)
            {
                vResult.At(r, vector.At(r + 1) - vector.At(r));
            }

            return vResult;
        }

        /// <summary>
        /// Pointwise pow
        /// </summary>
        public Matrix<double> Pow(Matrix<double> matrix)
        {
            return matrix.PointwisePower(2);
        }

        /// <summary>
        /// Pointwise pow
        /// </summary>
        public Vector<double> Pow(Vector<double> vector)
        {
            return vector.PointwisePower(2);
        }

        /// <summary>
        /// Pointwise absolute value of a matrix
        /// </summary>
        public Matrix<double> Abs(Matrix<double> matrix)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    var value = matrix.At(r, c);
                    if (value < 0)
                    {
                        matrix.At(r, c, value * -1);
                    }
                }
            }

            return matrix;
        }

        /// <summary>
        /// Pointwise absolute value of a vector
        /// </summary>
        public Vector<double> Abs(Vector<double> vector)
        {
            int rows = vector.Count;
            for (int r = 0; r < rows; r++)
            {
                var value = vector.At(r);
                if (value < 0)
                {
                    vector.At(r, value * -1);
                }
            }
            return vector;
        }

        /// <summary>
        /// Pointwise absolute value of an array
        /// </summary>
        public double[] Abs(double[] values)
        {
            for(int i = 0; i < values.Length; i++)
            {
                var value = values[i];
                if (value < 0)
                    values[i] = value * -1;
            }
            return values;
        }

        /// <summary>
        /// Represents a number's sign.
        /// </summary>
        public Vector<double> PointwiseSign(Vector<double> vector)
        {
            var signVector = Vector<double>.Build.Dense(vector.Count);
            for (int i = 0; i < signVector.Count; i++)
            {
                signVector.At(i, Math.Sign(vector.At(i)));
            }
            return signVector;
        }

        /// <summary>
        /// Sort a vector in ascending order
        /// </summary>
        public Vector<double> Sort(Vector<double> vector)
        {
            double[] array = vector.ToArray();
            Array.Sort(array);
            return Vector<double>.Build.DenseOfArray(array);
        }

        /// <summary>
        /// Returns the smallest value in a double[] array
        /// </summary>
        public double Min(double[] values)
        {
            return ArrayStatistics.Minimum(values);
        }

        /// <summary>
        /// Returns the greatest value in a double[] array
        /// </summary>
        public double Max(double[] values)
        {
            return ArrayStatistics.Maximum(values);
        }

        /// <summary>
        /// Finds the index of the first max value in an double[] array. If no value is found, return 0.
        /// </summary>
        public int FirstMax(double[] values, double maxValue)
        {
            int rows = values.Length;

            int index = 0;
            for (int r = 0; r < rows; r++)
            {
                if (values[r] == maxValue)
                {
                    index = r;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Finds the minimum value in each matrix column (x = {x1, x2, ..., xn}).
        /// </summary>
        public Matrix<double> Min(Matrix<double> matrix)
        {
            int columns = matrix.ColumnCount;
            var minVector = CreateMatrix(1, columns);

            for (int c = 0; c < columns; c++)
            {
                minVector.At(0, c, Min(matrix.Column(c).ToArray()));
            }

            return minVector;
        }

        /// <summary>
        /// Finds the maximum value in each matrix column (x = {x1, x2, ..., xn}).
        /// </summary>
        public Matrix<double> Max(Matrix<double> matrix)
        {
            int columns = matrix.ColumnCount;
            var maxVector = CreateMatrix(1, columns);

            for (int c = 0; c < columns; c++)
            {
                maxVector.At(0, c, Max(matrix.Column(c).ToArray()));
            }

            return maxVector;
        }

        /// <summary>
        /// Returns the mean of all columns in a matrix
        /// </summary>
        public Matrix<double> Mean(Matrix<double> matrix)
        {
            int columns = matrix.ColumnCount;
            var meanMatrix = CreateMatrix(1, columns);

            for (int c = 0; c < columns; c++)
            {
                meanMatrix.At(0, c, matrix.Column(c).Sum() / matrix.Column(c).Count);
            }

            return meanMatrix;
        }

        /// <summary>
        /// Returns the RMS of all columns in a matrix
        /// </summary>
        public Vector<double> RMS(Matrix<double> matrix)
        {
            return matrix.PointwisePower(2)
                .ColumnSums()
                .Divide(matrix.RowCount)
                .PointwisePower(0.5);
        }

        /// <summary>
        /// Convolution between vectors
        /// If isSame = true, the convolution vector have the same size of the first function.
        /// </summary>
        public Vector<double> Conv(Vector<double> vectorA, Vector<double> vectorB, bool isSame = false)
        {
            int rowsA = vectorA.Count;
            int rowsB = vectorB.Count;
            int size = rowsA + rowsB - 1;
            var conv = Vector<double>.Build.Dense(size);

            for (int k = 0; k < size; k++)
            {
                double result = Conv(vectorA, vectorB, k, size);
                conv.At(k, result);
            }

            if (isSame)
            {
                int shift = Convert.ToInt32(Math.Ceiling((size - rowsA) / 2.0));
                var sameVector = Vector<double>.Build.Dense(rowsA);
                for (int r = 0; r < rowsA; r++)
                {
                    sameVector.At(r, conv.At(r + shift));
                }
                return sameVector;
            }

            return conv;
        }

        /// <summary>
        /// Compares two vectors element by element.
        /// if IsGreater = true, return true if any element of vectorA > the element of vectorB
        /// if IsGreater = false, returns true if any element of vectorA < the element of vectorB
        /// </summary>
        public bool CompareVectors(Vector<double> vectorA, Vector<double> vectorB, bool isGreater = false)
        {
            int rows = vectorA.Count;

            for (int r = 0; r < rows; r++)
            {
                double va = vectorA.At(r);
                double vb = vectorB.At(r);
                if ((isGreater && (va > vb)) || (!isGreater && (va < vb)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If IsGreater = true, find all values greater than comparisonValue, and add differenceValue to it
        /// If IsGreater = false, find all values less than comparisonValue, and add differenceValue to it
        /// </summary>
        public Matrix<double> FindAndAddValue(Matrix<double> matrix, double comparisonValue, bool isGreater, double differenceValue)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;

            for (int c = 0; c < columns; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    double value = matrix.At(r, c);
                    if ((isGreater && (value > comparisonValue)) || (!isGreater && (value < comparisonValue)))
                    {
                        matrix.At(r, c, value + differenceValue);
                    }
                }
            }

            return matrix;
        }

        /// <summary>
        /// If IsGreater = true, find all values greater than comparisonValue, and replace them with newValue
        /// If IsGreater = false, find all values less than comparisonValue, and replace them with newValue
        /// </summary>
        public Matrix<double> FindAndSetValue(Matrix<double> matrix, double comparisonValue, bool isGreater, double newValue)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;

            for (int c = 0; c < columns; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    double value = matrix.At(r, c);
                    if ((isGreater && (value > comparisonValue)) || (!isGreater && (value < comparisonValue)))
                    {
                        matrix.At(r, c, newValue);
                    }
                }
            }

            return matrix;
        }

        /// <summary>
        /// Find all indexes in the matrix which values are greater than or less than the specified value.
        /// </summary>
        public Matrix<double> FindIndexes(Matrix<double> matrix, double value, bool isGreater)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;
            var matFinder = Zeros(rows, columns);
            for (int c = 0; c < columns; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    double v = matrix.At(r, c);
                    if ((isGreater && (v > value)) || (!isGreater && (v < value)))
                    {
                        matFinder.At(r, c, 1);
                    }
                }
            }

            return matFinder;
        }

        /// <summary>
        /// Find all indexes in the vector where item != 0.
        /// </summary>
        public double[] FindIndexes(Vector<double> vector, int startIndex = 0)
        {
            var lstRows = new List<double>();
            for (int i = startIndex; i < vector.Count; i++)
            {
                if (vector.At(i) != 0)
                {
                    lstRows.Add(i);
                }
            }

            return lstRows.ToArray();
        }

        public double[] ConcatenateArrays(double[] a, double[] b)
        {
            var result = new double[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);

            return result;
        }

        /// <summary>
        /// Cumulative sum of the values in each matrix column
        /// </summary>
        public Matrix<double> CumSum(Matrix<double> matrix)
        {
            int rows = matrix.RowCount;
            int columns = matrix.ColumnCount;
            for (int i = 0; i < columns; i++)
            {
                matrix.SetColumn(i, CumSum(matrix.Column(i)));
            }

            return matrix;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Cumulative sum of the values in a vector
        /// </summary>
        private double[] CumSum(Vector<double> vector)
        {
            var result = new double[vector.Count];

            for (int i = 0; i < result.Length; i++)
            {
                double value = vector.At(i);
                for (int j = 0; j < i; j++)
                {
                    value = vector.At(j) + value;
                }

                result[i] = value;
            }

            return result;
        }

        /// <summary>
        /// Apply convolution between two vectors.
        /// </summary>
        private double Conv(Vector<double> vectorA, Vector<double> vectorB, int indexK, int count)
        {
            double result = 0;
            for (int index = -1; index < count; index++)
            {
                int indexBK = indexK - (index + 1);
                double b = (indexBK < 0 || indexBK >= vectorB.Count) ? 0 : vectorB.At(indexBK);
                int indexA = index + 1;
                double a = (indexA >= vectorA.Count) ? 0 : vectorA.At(indexA);
                result += a * b;
            }

            return result;
        }
        #endregion
    }
}
