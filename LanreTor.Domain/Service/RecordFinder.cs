/*
 * Finds records whose trigger times are close to a source record's trigger time. A repository
 * first narrows candidates to a window of one minute either side of the source trigger. The
 * candidates are then filtered by the absolute nanosecond difference against a limit and ordered
 * closest first. Traveling-wave and fault/waveform searches share this path but use different
 * repository queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Repository;
using Timestamp;

namespace LanreTor.Domain.Service
{
    public class RecordFinder
    {
        /// <summary>
        /// Parses only the text before the first '.', dropping fractional seconds, so
        /// "12:00:30.123456789" is parsed as 12:00:30. If parsing fails, the current UTC time is
        /// used as the base instead.
        /// </summary>
        private DateTime AddMinuteToTimestamp(string utcTimestamp, int minutes)
        {
            var dotIndex = utcTimestamp.IndexOf(".", StringComparison.Ordinal);
            DateTime date;
            if (!DateTime.TryParse(dotIndex < 0 ? utcTimestamp : utcTimestamp.Substring(0, dotIndex), out date))
                date = DateTime.UtcNow;
            return date.AddMinutes(minutes);
        }

        /// <summary>
        /// Returns the closest fault or waveform match, or null when none falls within the limit or
        /// the target type is not a fault type.
        /// </summary>
        public Model.Comtrade.Comtrade MatchRecord(IComtradeRepository comtradeRepository, Model.Comtrade.Comtrade sourceRecord,
            AvailableTypes targetRecordType, int equipmentId, long differenceLimit)
        {
            var records = MatchFaultRecordList(comtradeRepository, sourceRecord, targetRecordType, equipmentId, 
                differenceLimit);
            
            if(records.Count == 0)
            {
                return null;
            }
            
            return records.First();
        }

        /// <summary>
        /// Needs a terminal with at least three comma-separated fields, and only the third field is
        /// passed to the repository. It returns an empty list for non-traveling-wave target types,
        /// a null source, or a short terminal string.
        /// </summary>
        public List<Model.Comtrade.Comtrade> MatchTwRecordList(IComtradeRepository comtradeRepository, Model.Comtrade.Comtrade sourceRecord,
            AvailableTypes targetRecordType, string terminal, long differenceLimit)
        {
            bool isTravelingWaveType = targetRecordType == AvailableTypes.TravelingWave1 || targetRecordType == AvailableTypes.TravelingWave2;
            
            string[] terminalStringSplit = terminal.Split(',');
            
            if(!isTravelingWaveType || sourceRecord == null || terminalStringSplit.Count() < 3)
            {
                return new List<Model.Comtrade.Comtrade>();
            }
            
            // With a trigger of 12:00:30.5, the window runs from 11:59:30 to 12:01:30 and is used
            // only as a coarse repository filter.
            DateTime minimumDateRecord = AddMinuteToTimestamp(sourceRecord.TriggerUtc, -1);
            DateTime maximumDateRecord = AddMinuteToTimestamp(sourceRecord.TriggerUtc, +1);

            var recordList = comtradeRepository.GetTravelingWaveRecords(terminalStringSplit[2],
                minimumDateRecord, maximumDateRecord);
                
            return MatchRecordList(sourceRecord, recordList, differenceLimit);
        }

        public List<Model.Comtrade.Comtrade> MatchFaultRecordList(IComtradeRepository comtradeRepository, Model.Comtrade.Comtrade sourceRecord,
            AvailableTypes targetRecordType, int equipmentId, long differenceLimit)
        {
            // WaveForm counts as a fault-record type here, so both types use the fault-record
            // query for the given equipment.
            bool isFaultRecordType = targetRecordType == AvailableTypes.Fault || targetRecordType == AvailableTypes.WaveForm;
            
            if(!isFaultRecordType || sourceRecord == null)
            {
                return new List<Model.Comtrade.Comtrade>();
            }

            DateTime minimumDateRecord = AddMinuteToTimestamp(sourceRecord.TriggerUtc, -1);
            DateTime maximumDateRecord = AddMinuteToTimestamp(sourceRecord.TriggerUtc, +1);
         
            var recordList= comtradeRepository.GetFaultRecords(equipmentId, minimumDateRecord, maximumDateRecord);

            return MatchRecordList(sourceRecord, recordList, differenceLimit);
        }
        
        /// <summary>
        /// Keeps records within differenceLimit nanoseconds in either direction. With a limit of
        /// 1000, records 400 ns after and 900 ns before the source are kept, in that order, and one
        /// 1500 ns away is dropped.
        /// </summary>
        private List<Model.Comtrade.Comtrade> MatchRecordList(Model.Comtrade.Comtrade sourceRecord, List<Model.Comtrade.Comtrade> recordsToCompare, long differenceLimit)
        {
            List<Model.Comtrade.Comtrade> possibleMatches = new List<Model.Comtrade.Comtrade>();
            if(sourceRecord == null || recordsToCompare == null)
            {
                return possibleMatches;
            }
            
            foreach (var record in recordsToCompare.ToList())
            {
                if(Math.Abs(DifferenceNanoseconds(sourceRecord.TriggerUtc, record.TriggerUtc)) <= differenceLimit)
                {
                    possibleMatches.Add(record);
                }
            }
            
            return possibleMatches.OrderBy(record => Math.Abs(DifferenceNanoseconds(sourceRecord.TriggerUtc, record.TriggerUtc))).ToList();
        }
        
        /// <summary>
        /// Both timestamps are parsed as NanoDateTime with the same flag, and the sign of the
        /// result depends on the argument order. Callers therefore take the absolute value.
        /// </summary>
        private double DifferenceNanoseconds(string timestamp1, string timestamp2)
        {
            NanoDateTime nano1 = new NanoDateTime(timestamp1, true);
            NanoDateTime nano2 = new NanoDateTime(timestamp2, true);
            return nano1.DifferenceInNanoseconds(nano2);
        }
    }
}
