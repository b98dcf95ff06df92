/*
 * Declares a source of RecordReport items for a date range, returned as an ObservableCollection;
 * equipmentId is 0 when omitted.
 */
using LanreTor.Domain.Model;
using System;
using System.Collections.ObjectModel;

namespace LanreTor.Domain.Repository
{
    public interface IRecordReportCollection
    {
        ObservableCollection<RecordReport> ObtainRecordsTypeInTimeRange(DateTime startDate, DateTime endDate, int equipmentId = 0);
    }
}
