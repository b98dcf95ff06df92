/*
 * Counts the rows of the Comtrade table per type whose trigger time falls in a date range,
 * optionally for one piece of equipment. The query text is built in pieces around one command: the
 * base filter, an optional equipment condition, then grouping and ordering by type. Each returned
 * row becomes a RecordReport in an observable collection. A new connection is opened and closed
 * for every call.
 */
using Npgsql;
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace LanreTor.Infrastructure
{
    /// <summary>
    /// Connects in the database and obtains the number of records of each type in a time range.
    /// </summary>
    public class RecordReportCollection : IRecordReportCollection
    {
        /// <summary>
        /// Objeto responsável pelo log;
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Variavel de inicialização da conexão.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Construtor da classe.
        /// </summary>
        /// <param name="connectionString">String de conexão.</param>
        public RecordReportCollection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Obtains records of a specified time range.
        /// </summary>
        /// <param name="startDateTime">Start DateTime of search.</param>
        /// <param name="endDateTime">End DateTime of search.</param>
        /// <param name="equipmentId">Equipment Id. Optional parameter.</param>
        /// <returns>Returns records in the specified time range.</returns>
        public ObservableCollection<RecordReport> ObtainRecordsTypeInTimeRange(DateTime startDateTime, DateTime endDateTime, int equipmentId = 0)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    // The range is half-open '[)' with its upper bound at the day after
                    // endDateTime's date, so the whole end day is included whatever its time. For
                    // example, a start of 08:00 on day D and an end of 10:00 on day E count
                    // triggers from 08:00 on D up to, but not including, the midnight that begins
                    // day E+1. The start keeps its time of day.
                    string query = @"
                        SELECT 
                            type, COUNT(*) AS total 
                        FROM 
                            ""Comtrade""
                        WHERE 
                            trigger <@ tsrange(@startDateTime, @endDateTime::date + 1, '[)')";                    

                    NpgsqlCommand cmd = new NpgsqlCommand();
                    cmd.Parameters.AddWithValue("@startDateTime", startDateTime);
                    cmd.Parameters.AddWithValue("@endDateTime", endDateTime);

                    // Zero means no equipment filter. The condition must be appended before GROUP
                    // BY so that it stays inside the WHERE clause.
                    if (equipmentId != 0)
                    {
                        query += @" AND ""equipmentId"" = @equipmentId ";
                        cmd.Parameters.AddWithValue("@equipmentId", equipmentId);
                    }

                    query += @"
                        GROUP BY 
                            type 
                        ORDER BY 
                            type;";

                    cmd.CommandText = query;
                    cmd.Connection = connection.Conn;
                    
                    NpgsqlDataAdapter dataAdapter = new NpgsqlDataAdapter(cmd);
                    DataSet ds = new DataSet();

                    dataAdapter.Fill(ds);

                    ObservableCollection<RecordReport> recordReports = new ObservableCollection<RecordReport>();

                    // Fill creates the result table even when no row matches, so an empty range
                    // yields an empty collection rather than an error.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        recordReports.Add(new RecordReport(dr));
                    }

                    return recordReports;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting records of a time period from database.", ex);
                throw;
            }
        }
    }
}
