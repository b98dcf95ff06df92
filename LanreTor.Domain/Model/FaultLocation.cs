/*
 * One located fault on a power line: the distances from both ends (NaN when only a switch-on event
 * was found), the instants the wave reached each end, the pair of traveling wave records, the line,
 * the algorithm and the fault type (a profile type of FaultLocator, switch-on being 1). Two fault
 * locations are equal when they are the same stored row (same Id), so that a list gathered from
 * several queries can drop its repeats with Distinct.
 */
using Timestamp;

namespace LanreTor.Domain.Model
{
    public class FaultLocation
    {
        public int Id { get; set; }
        public int SourceComtradeRecordId { get; set; }
        public int TargetComtradeRecordId { get; set; }
        public int PowerTransmissionLineId { get; set; }
        public int FaultLocationAlgorithmId { get; set; }
        public int FaultType { get; set; }
        public double DistanceFromSource { get; set; }
        public double DistanceFromTarget { get; set; }
        public NanoDateTime TimestampFromSource { get; set; }
        public NanoDateTime TimestampFromTarget { get; set; }

        public FaultLocation()
        {
        }

        public FaultLocation(double distanceFromSource, double distanceFromTarget, NanoDateTime timestampFromSource,
            NanoDateTime timestampFromTarget, int powerLineId, int sourceRecordId, int targetRecordId, int algorithmId,
            int faultType)
        {
            DistanceFromSource = distanceFromSource;
            DistanceFromTarget = distanceFromTarget;
            TimestampFromSource = timestampFromSource;
            TimestampFromTarget = timestampFromTarget;
            PowerTransmissionLineId = powerLineId;
            SourceComtradeRecordId = sourceRecordId;
            TargetComtradeRecordId = targetRecordId;
            FaultLocationAlgorithmId = algorithmId;
            FaultType = faultType;
        }

        public override bool Equals(object obj)
        {
            return obj is FaultLocation other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id;
        }
    }
}
