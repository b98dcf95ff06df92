/*
 * Declares a fault locator contract. One Calculate overload takes a single section's length and k
 * value, and the other takes the same pair for sections A and B. Results are exposed per fault as
 * distances and NanoDateTime timestamps measured from the source and from the target, both by
 * index and as whole lists, alongside FaultsList and NumberOfFaults.
 */
using FaultLocator.Enums;
using Timestamp;
using System.Collections.Generic;

namespace FaultLocator
{
    public interface IFaultLocator
    {
        void Calculate(double lengthSection, double kSection);

        void Calculate(double lengthSectionA, double kSectionA, double lengthSectionB, double kSectionB);

        int NumberOfFaults { get; }

        double GetDistanceFromSource(int index);

        double GetDistanceFromTarget(int index);

        NanoDateTime GetFaultTimestampFromSource(int index);

        NanoDateTime GetFaultTimestampFromTarget(int index);

        List<double> DistanceFromSource { get; }

        List<double> DistanceFromTarget { get; }

        List<NanoDateTime> FaultTimestampFromSource { get; }

        List<NanoDateTime> FaultTimestampFromTarget { get; }

        List<FaultBase> FaultsList { get; }
    }
}
