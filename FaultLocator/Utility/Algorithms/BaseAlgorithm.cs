/*
 * Defines an algorithm base whose identity is its Type value, so two algorithm objects compare
 * equal when they report the same kind. TimestampAlgorithm and BasicAlgorithm differ only in that
 * value.
 */
using FaultLocator.Enums;
using FaultLocator.Methods;
using MathNet.Numerics.LinearAlgebra;
using NLog;
using System;

namespace FaultLocator.Utility.Algorithms
{
    public abstract class BaseAlgorithm
    {
        protected static readonly Logger logger = LogManager.GetLogger("BaseAlgorithm");

        public abstract EnumAlgorithmType Type { get; }

        public override bool Equals(object obj)
        {
            BaseAlgorithm algorithm = obj as BaseAlgorithm;
            return algorithm != null && this.Type == algorithm.Type;
        }

        public override int GetHashCode()
        {
            // Equal objects share a Type, so hashing only Type keeps equal objects on equal
            // hashes, and the shift leaves that rule intact.
            return this.Type.GetHashCode() << 2;
        }

        /// <summary>
        /// The default returns the difference unchanged and ignores fault and sampleRate.
        /// </summary>
        public virtual double ObtainTimeDifferenceInSeconds(double differenceInSeconds, FaultAdvanced fault, double sampleRate) { return differenceInSeconds; }
    }

    public class TimestampAlgorithm : BaseAlgorithm
    {
        public override EnumAlgorithmType Type => EnumAlgorithmType.TIMESTAMP;
    }

    public class BasicAlgorithm : BaseAlgorithm
    {
        public override EnumAlgorithmType Type => EnumAlgorithmType.BASIC;
    }
}
