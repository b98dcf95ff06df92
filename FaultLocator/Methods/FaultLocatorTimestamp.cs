/*
 * Builds fault entries directly from caller-supplied timestamps, pairing source and target lists
 * by position. Every entry shares one basic profile with the timestamp algorithm.
 */
using System.Collections.Generic;
using FaultLocator.Utility.Algorithms;
using FaultLocator.Utility.Profiles;
using Timestamp;

namespace FaultLocator.Methods {
	public class FaultLocatorTimestamp : FaultLocatorBase<FaultBase>, IFaultLocator {
		public FaultLocatorTimestamp(List<NanoDateTime> faultTimestampForSource, List<NanoDateTime> faultTimestampForTarget) {
			BasicProfile basicProfile = new BasicProfile(new TimestampAlgorithm(), true);
			this.faults = new List<FaultBase>();

			// Iterates over the source count: a shorter target list throws, and extra target
			// entries are ignored.
			for (int i = 0; i < faultTimestampForSource.Count; i++) {
				this.faults.Add(new FaultBase(
					faultTimestampForSource[i],
					faultTimestampForTarget[i],
					basicProfile));
			}
		}
	}
}
