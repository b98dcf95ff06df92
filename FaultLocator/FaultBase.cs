/*
 * Holds one located fault: the timestamp seen at each end, the profile that classified it, and the
 * distance from each end. The distances start as NaN and isValid starts false until a locator's
 * Calculate fills them in.
 */
using System;
using Timestamp;
using MathNet.Numerics.LinearAlgebra;
using FaultLocator.Utility.Profiles;

namespace FaultLocator
{
    public class FaultBase
    {
        public BaseProfile profile;
        public bool isValid;
        public double distanceFromSource;
        public double distanceFromTarget;
        public NanoDateTime timestampFromSource;
        public NanoDateTime timestampFromTarget;

        public FaultBase(NanoDateTime faultTimestampForSource, NanoDateTime faultTimestampForTarget, BaseProfile profile)
        {
            this.timestampFromSource = faultTimestampForSource;
            this.timestampFromTarget = faultTimestampForTarget;
            this.profile = profile;
            this.isValid = false;
            distanceFromSource = Double.NaN;
            distanceFromTarget = Double.NaN;
        }
    }
}
