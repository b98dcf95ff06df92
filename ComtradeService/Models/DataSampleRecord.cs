/*
 * One sample row: its index, its timestamp, the digital channel states, and the analog values with
 * a validity flag for each.
 */
using System;

namespace ComtradeService.Models
{
    public class DataSampleRecord
    {
        public bool[] DigitalInputChannelsStatus;
        public int[] AnalogInputChannelsValues;
        public bool[] AnalogInputChannelsValidity;
        public uint Index { get; set; }

        public uint Timestamp { get; set; }
    }
}
