/*
 * Converts the per-end timestamps of each stored fault into distances along a line of one or two
 * sections, and exposes the results by index or as lists. A derived class fills the faults list
 * before calculation. Calculate then checks each entry's time difference and sets the distance
 * from source and from target. It runs the CheckSOTF hook so switch-on entries can be added or
 * replaced, removes every entry not marked valid, and updates the fault count. The index getters
 * return NaN or the minimum timestamp for an out-of-range index.
 */
using System;
using NLog;
using Timestamp;
using System.Linq;
using System.Collections.Generic;
using FaultLocator.Utility;

namespace FaultLocator
{
    public abstract class FaultLocatorBase<T> where T : FaultBase
    {
        protected static readonly Logger logger = LogManager.GetLogger("faultLocator");

        /// <summary>
        /// Filled by derived classes and by AddSwitchOnEvent; after Calculate it holds only entries
        /// marked valid.
        /// </summary>
        protected List<T> faults;
        /// <summary>
        /// Set only at the end of Calculate, so it reads 0 until a calculation has run.
        /// </summary>
        protected int numberOfFaults;

        /// <summary>
        /// Returns the fault distance from the sending end terminal. In kilometers. 
        /// </summary>
        public double GetDistanceFromSource(int index)
        {
            // An out-of-range index yields NaN instead of throwing, so callers must test the
            // result.
            if (index >= faults.Count || index < 0)
            {
                return Double.NaN;
            }
            return faults[index].distanceFromSource;
        }

        /// <summary>
        /// Returns the fault distance from the receiving end terminal. In kilometers.
        /// </summary>
        public double GetDistanceFromTarget(int index)
        {
            if (index >= faults.Count || index < 0)
            {
                return Double.NaN;
            }
            return faults[index].distanceFromTarget;
        }

        /// <summary>
        /// Returns the fault estimated timestamp from the sending end terminal.
        /// </summary>
        public NanoDateTime GetFaultTimestampFromSource(int index)
        {
            if (index >= faults.Count || index < 0)
            {
                // An out-of-range index yields the minimum timestamp, the same value used
                // elsewhere to mark a missing timestamp.
                return NanoDateTime.MinValue;
            }
            return faults[index].timestampFromSource;
        }

        /// <summary>
        /// Returns the fault estimated timestamp from the receiving end terminal.
        /// </summary>
        public NanoDateTime GetFaultTimestampFromTarget(int index)
        {
            if (index >= faults.Count || index < 0)
            {
                return NanoDateTime.MinValue;
            }
            return faults[index].timestampFromTarget;
        }

        /// <summary>
        /// The actual number of faults found
        /// </summary>
        public int NumberOfFaults
        {
            get => numberOfFaults;
            protected set { }
        }

        /// <summary>
        /// The actual fault distance list from the sending end terminal. In kilometers. 
        /// </summary>
        public List<double> DistanceFromSource
        {
            get
            {
                List<double> distanceFromSoruceList = new List<double>();
                // TakeWhile stops at the first entry whose isValid is false, so before Calculate
                // the list may be cut short; after Calculate every remaining entry is valid and
                // all of them are returned.
                foreach (T fault in faults.TakeWhile(obj => obj.isValid).ToList())
                {
                    distanceFromSoruceList.Add(fault.distanceFromSource);
                }
                return distanceFromSoruceList;
            }
            private set { }
        }

        /// <summary>
        /// The actual distance from the receiving end terminal. In kilometers.
        /// </summary>
        public List<double> DistanceFromTarget
        {
            get
            {
                List<double> distanceFromTargetList = new List<double>();
                foreach (T fault in faults.TakeWhile(obj => obj.isValid).ToList())
                {
                    distanceFromTargetList.Add(fault.distanceFromTarget);
                }
                return distanceFromTargetList;
            }
            private set { }
        }

        /// <summary>
        /// The actual estimated timestamp from the sending end terminal.
        /// </summary>
        public List<NanoDateTime> FaultTimestampFromSource
        {
            get
            {
                List<NanoDateTime> faultTimestampFromSource = new List<NanoDateTime>();
                foreach (T fault in faults.TakeWhile(obj => obj.isValid).ToList())
                {
                    faultTimestampFromSource.Add(fault.timestampFromSource);
                }
                return faultTimestampFromSource;
            }
            private set { }
        }

        /// <summary>
        /// The actual estimated timestamp from the receiving end terminal.
        /// </summary>
        public List<NanoDateTime> FaultTimestampFromTarget
        {
            get
            {
                List<NanoDateTime> faultTimestampFromTarget = new List<NanoDateTime>();
                foreach (T fault in faults.TakeWhile(obj => obj.isValid).ToList())
                {
                    faultTimestampFromTarget.Add(fault.timestampFromTarget);
                }
                return faultTimestampFromTarget;
            }
            private set { }
        }

        /// <summary>
        /// Returns the same valid prefix typed as base records, so callers see profile, timestamps
        /// and distances but not derived-class fields.
        /// </summary>
        public List<FaultBase> FaultsList
        {
            get
            {
                List<FaultBase> FaultBaseList = new List<FaultBase>();
                foreach (T fault in faults.TakeWhile(obj => obj.isValid).ToList())
                {
                   FaultBaseList.Add(fault);
                }
                return FaultBaseList;
            }
            private set { }
        }

        /// <summary>
        /// For each entry with a usable time difference, sets distanceFromSource by the
        /// single-section formula and distanceFromTarget as the rest of the length, so the two add
        /// up to length.
        /// </summary>
        public virtual void Calculate(double length, double k)
        {
            for (int i = 0; i < faults.Count; i++)
            {
                // A switch-on entry is marked valid and ends the loop; entries after it keep
                // isValid false and are removed below.
                if (faults[i].profile.Type == Enums.EnumProfileType.SOTF)
                {
                    faults[i].isValid = true;
                    break;
                }

                double differenceInSeconds;
                // Entries with a missing timestamp or too large a difference get no distance and
                // stay invalid.
                if (ObtainTimeDifferenceInSeconds(out differenceInSeconds, faults[i]))
                {
                    faults[i].distanceFromSource = CalculateDistance(length, k, differenceInSeconds);
                    faults[i].distanceFromTarget = length - faults[i].distanceFromSource;
                    faults[i].isValid = true;
                }
            }
            // The hook runs before the removal, so any entry it adds must already be marked valid
            // to survive.
            CheckSOTF(length, k);
            faults.RemoveAll(obj => !obj.isValid);
            numberOfFaults = faults.Count;
        }

        /// <summary>
        /// Adds the given entry only when no entry with the SOTF profile is in the list yet, so
        /// repeated calls do not stack switch-on entries.
        /// </summary>
        protected void AddSwitchOnEvent(T SOTFEventOnly)
        {
            bool exists = Array.Exists(faults.ToArray(), fault => fault.profile.Type == Enums.EnumProfileType.SOTF);
            
            if (!exists)
            {
                faults.Add(SOTFEventOnly);
            }
        }

        /// <summary>
        /// Empty hooks that a derived class overrides to add switch-on results after the distance
        /// loop.
        /// </summary>
        protected virtual void CheckSOTF(double length, double k)
        {}

        protected virtual void CheckSOTF(double lengthSectionA, double kSectionA, double lengthSectionB, double kSectionB)
        {}

        /// <summary>
        /// Same flow as the single-section form, but distances use the two-section formula and the
        /// target distance is the rest of both lengths. This loop has no separate switch-on branch;
        /// every entry goes through the time-difference check.
        /// </summary>
        public virtual void Calculate(double lengthSectionA, double kSectionA, double lengthSectionB, double kSectionB)
        {
            for (int i = 0; i < faults.Count; i++)
            {
                double differenceInSeconds;
                if (ObtainTimeDifferenceInSeconds(out differenceInSeconds, faults[i]))
                {
                    faults[i].distanceFromSource = CalculateDistance(lengthSectionA, kSectionA, lengthSectionB, kSectionB, differenceInSeconds);
                    faults[i].distanceFromTarget = lengthSectionA + lengthSectionB - faults[i].distanceFromSource;
                    faults[i].isValid = true;
                }
            }
            CheckSOTF(lengthSectionA, kSectionA, lengthSectionB, kSectionB);
            faults.RemoveAll(obj => !obj.isValid);
            numberOfFaults = faults.Count;
        }

        /// <summary>
        /// Solves first for a fault in section A, with b1 = kSectionB / kSectionA. If that lands
        /// beyond lengthSectionA, it solves from the other end and converts back to a distance from
        /// source. Example with equal k (b1 = 1) and lengths 60 and 40 km: a kSectionA·c·Δt of 20
        /// km gives (40+60+20)/2 = 60, which is kept. A value of 40 km gives 70 &gt; 60, so d2 =
        /// (40+60-40)/2 = 30 and the result is 100 - 30 = 70 km.
        /// </summary>
        protected double CalculateDistance(double lengthSectionA, double kSectionA, double lengthSectionB, double kSectionB, double differenceInSeconds)
        {
            double b1 = kSectionB / kSectionA;

            double d1 = (lengthSectionB + (b1 * lengthSectionA) + (b1 * kSectionA * Constants.SPEED_OF_LIGHT_KM * differenceInSeconds)) / (2 * b1);

            if ((lengthSectionA - d1) < 0)
            {
                double d2 = (lengthSectionB + (b1 * lengthSectionA) - (b1 * kSectionA * Constants.SPEED_OF_LIGHT_KM * differenceInSeconds)) / 2;
                d1 = (lengthSectionA + lengthSectionB) - d2;
            }
            return d1;
        }

        /// <summary>
        /// Half the length plus half of the wave travel k·c·Δt. A zero difference gives the
        /// midpoint, and on a 100 km line a k·c·Δt of 20 km gives 60 km; the sign of Δt decides
        /// which half the result falls in.
        /// </summary>
        protected double CalculateDistance(double length, double k, double differenceInSeconds)
        {

            return (length + (k * Constants.SPEED_OF_LIGHT_KM * differenceInSeconds)) / 2;
        }

        /// <summary>
        /// Only a true result makes the out value usable. A missing timestamp (the minimum value)
        /// at either end leaves it at MaxValue and returns false. An absolute difference above
        /// MAXIMUM_TIMESTAMP_DIFFERENCE also returns false and marks the fault invalid.
        /// </summary>
        protected virtual bool ObtainTimeDifferenceInSeconds(out double differenceInSeconds, T fault)
        {
            differenceInSeconds = Double.MaxValue;
            if (fault.timestampFromSource == NanoDateTime.MinValue || fault.timestampFromTarget == NanoDateTime.MinValue)
            {
                string error = $"Invalid timestamp. Source timestamp: {fault.timestampFromSource}, Target timestamp: {fault.timestampFromTarget}";
                logger.Warn(error);
                return false;
            }

            differenceInSeconds = DifferenceInSeconds(fault.timestampFromSource, fault.timestampFromTarget);
            if (Math.Abs(differenceInSeconds) > Constants.MAXIMUM_TIMESTAMP_DIFFERENCE)
            {
                string warning = $"Invalid fault. The timestamp difference ({differenceInSeconds} seconds) is greater than {Constants.MAXIMUM_TIMESTAMP_DIFFERENCE} seconds. Source Ts: {fault.timestampFromSource}, Target Ts: {fault.timestampFromTarget}";
                fault.isValid = false;
                logger.Warn(warning);
                return false;
            }

            return true;
        }

        protected double DifferenceInSeconds(NanoDateTime ts1, NanoDateTime ts2)
        {
            // Converts the nanosecond difference to seconds, keeping the sign given by
            // DifferenceInNanoseconds; 1,500,000 ns becomes 0.0015 s.
            return ts1.DifferenceInNanoseconds(ts2) / 1e9;
        }
    }
}
