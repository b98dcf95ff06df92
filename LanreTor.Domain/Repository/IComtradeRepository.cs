/*
 * Declares the data-access contract for Comtrade records on top of the generic IRepository. It
 * adds queries filtered by equipment id, terminal, time interval and row limit, and per-type
 * listings such as traveling wave, disturbance and steady state. It also defines fault operations:
 * alarm update, a check on an Equipment and marking records as sent. Existence checks and creation
 * take an equipment id alongside the record.
 */
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using System;
using System.Collections.Generic;

namespace LanreTor.Domain.Repository
{
    public interface IComtradeRepository : IRepository<Comtrade>
    {
        List<Comtrade> GetRecords(string name, int equipmentId);

        /// <summary>
        /// The filter arrives as a raw string, not typed parameters.
        /// </summary>
        List<Comtrade> GetRecordsWithLimit(string where, int limit);

        List<Comtrade> ListTravelingWaveRecords(int limit, int equipmentId);
        /// <summary>
        /// Overload that adds a terminal to the traveling-wave listing.
        /// </summary>
        List<Comtrade> ListTravelingWaveRecords(int limit, int equipmentId, string terminal);
        List<Comtrade> GetTravelingWaveRecords(string terminal, DateTime startInterval, DateTime stopInterval);

        List<Comtrade> ListSequenceOfEventsRecords(int limit, int equipmentId);

        List<Comtrade> ListDisturbanceRecords(int limit, int equipmentId);

        List<Comtrade> ListDisturbanceContinuousRecords(int limit, int equipmentId);

        List<Comtrade> ListSteadyStateRecords(int limit, int equipmentId);

        List<Comtrade> ListWaveFormRecords(int limit, int equipmentId);

        List<Comtrade> GetFaultRecords(int equipmentId, DateTime startInterval, DateTime stopInterval);

        List<Comtrade> GetRecordsHistory(int limit);

        List<Comtrade> GetHasFaultRecords();

        bool Exists(Comtrade comtrade, int equipmentId);

        /// <summary>
        /// Overloads the inherited Create(T) with an equipment id.
        /// </summary>
        void Create(Comtrade comtrade, int equipmentId);

        void LoadRecordsDownloadStatus(List<Comtrade> comtradeList, int equipmentId);

        int CheckFaultAndManyRecords(Equipment equipment);

        void UpdateComtradeFaultAlarm(Comtrade comtrade, int equipmentId);

        /// <summary>
        /// Takes a whole list; the overload below takes one record.
        /// </summary>
        void MarkComtradeWithFaultAsSent(List<Comtrade> comtradeList);

        void MarkComtradeWithFaultAsSent(Comtrade comtrade);

    }
}
