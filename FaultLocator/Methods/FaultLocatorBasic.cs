/*
 * Locates one fault from two recordings by simple thresholding. All the work runs in the
 * constructor. For the source and target records it finds the first sample where any analog
 * channel's scaled value exceeds the threshold in magnitude, and converts that sample to a
 * timestamp. It then stores exactly one FaultBase pairing the two timestamps with a basic profile.
 * A record with no crossing contributes NanoDateTime.MinValue.
 */
using ComtradeService.Interfaces;
using FaultLocator.Utility.Algorithms;
using FaultLocator.Utility.Profiles;
using Timestamp;

namespace FaultLocator.Methods {
	public class FaultLocatorBasic : FaultLocatorBase<FaultBase>, IFaultLocator {
		private IComtradeRecord travelingWaveSourceRecord;
		private IComtradeRecord travelingWaveTargetRecord;

		private double threshold;

		private int minSamplesBetweenFaults;

		public FaultLocatorBasic(IComtradeRecord travelingWaveSourceRecord,
								 IComtradeRecord travelingWaveTargetRecord,
								 double threshold) {
			this.travelingWaveSourceRecord = travelingWaveSourceRecord;
			this.travelingWaveTargetRecord = travelingWaveTargetRecord;
			this.threshold = threshold;

			// Samples per fundamental cycle, floored, e.g. 1 / 60 × 7680 = 128.
			this.minSamplesBetweenFaults = System.Convert.ToInt32(System.Math.Floor(1 / travelingWaveSourceRecord.Configuration.Frequency * travelingWaveSourceRecord.Configuration.SampleRate));

			this.faults = new System.Collections.Generic.List<FaultBase>();

			// Detection runs at construction, so both records must be non-null and fully loaded
			// beforehand.
			this.ObtainFaultsTimestamp();
		}

		private NanoDateTime ObtainNextFaultTimestamp(IComtradeRecord twRecord) {
			int index = this.GetThresholdIndex(twRecord, this.threshold);

			if (index < 0) {
				return NanoDateTime.MinValue;
			}

			return this.GetTerminalTimestamp(twRecord, index);
		}

		private void ObtainFaultsTimestamp() {
			NanoDateTime timestampFaultSource = this.ObtainNextFaultTimestamp(this.travelingWaveSourceRecord);
			NanoDateTime timestampFaultTarget = this.ObtainNextFaultTimestamp(this.travelingWaveTargetRecord);

			BasicProfile basicProfile = new BasicProfile(new BasicAlgorithm(), true);

			// One fault is always added, even when both timestamps are MinValue.
			this.faults.Add(new FaultBase(
				timestampFaultSource,
				timestampFaultTarget,
				basicProfile));
		}

		/// <summary>
		/// Scans samples in order and, within a sample, channels in order, so the earliest sample
		/// wins. The scaled value is raw × multiplier + offset, compared strictly, e.g. raw 100,
		/// multiplier 0.5, offset 2 gives 52, which passes a threshold of 50.
		/// </summary>
		private int GetThresholdIndex(IComtradeRecord record, double minimumFaultValue, int startIndex = 0) {
			System.Collections.Generic.List<ComtradeService.Models.DataSampleRecord> dataSamples = record.Data.DataSampleRecords;

			for (int i = startIndex; i < dataSamples.Count; i++) {
				for (int j = 0; j < record.Configuration.AnalogInputChannels; j++) {
					double multiplier = record.Configuration.AnalogInputChannelHeaders[j].Multiplier;
					double offset = record.Configuration.AnalogInputChannelHeaders[j].Offset;

					if (System.Math.Abs(dataSamples[i].AnalogInputChannelsValues[j] * multiplier + offset) > minimumFaultValue) {
						return i;
					}
				}
			}

			return -1;
		}

		private NanoDateTime GetTerminalTimestamp(IComtradeRecord record, int index) {

			if (index < 0) {
				return NanoDateTime.MinValue;
			}

			ComtradeService.Models.DataSampleRecord dataSample = record.Data.DataSampleRecords[index];

			if (dataSample == null) {
				return NanoDateTime.MinValue;
			}

			// Sample period in nanoseconds, e.g. a sample rate of 7680 gives about 130208 ns.
			double sampleTime = (1000000000 / record.Configuration.SampleRate);

			// Uses the sample's own Index field rather than its list position, added as elapsed
			// time to the record start.
			return record.GetStartTimestamp().AddNanoseconds(sampleTime * dataSample.Index);
		}
	}
}
