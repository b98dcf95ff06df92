/*
 * Reads and writes rows of the Alarm table, where state true marks an alarm that is still on and
 * sentMail records whether it was emailed. Every method opens its own connection. The read methods
 * share one mapping step that turns each row into a domain alarm and looks up its equipment
 * through the injected equipment repository. Create inserts rows stamped with the database clock
 * and Disable stamps the end time. ClearOldAlarms deletes rows closed for more than 90 days, and
 * MarkAsSent flips sentMail. Errors are logged and rethrown.
 */
using Npgsql;
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LanreTor.Infrastructure.DAO
{
    /// <summary>
    /// Commands on the database to manipulate the data of the table of alarms.
    /// </summary>
    public class Alarm : IAlarmRepository
    {
        /// <summary>
        /// Object responsible for the log.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Repository of the equipment.
        /// </summary>
        private readonly IEquipmentRepository equipmentRepository;

        /// <summary>
        /// String of connection.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="equipmentRepository">Repository of the equipment.</param>
        /// <param name="connectionString">String of connection.</param>
        public Alarm(IEquipmentRepository equipmentRepository, string connectionString)
        {
            this.connectionString = connectionString;
            this.equipmentRepository = equipmentRepository;
        }

        #region Methods

        /// <summary>
        /// Deletes the alarm.
        /// </summary>
        /// <param name="alarm">Alarm a excluir</param>
        public void Delete(Domain.Model.Alarm alarm)
        {
            // A null alarm, or an id that matches no row, removes nothing. Any database error is
            // logged and rethrown.
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    if (alarm != null)
                    {
                        NpgsqlCommand cmd = new NpgsqlCommand(@"DELETE FROM ""Alarm"" WHERE id = @id ", conn.Conn);

                        cmd.Parameters.AddWithValue("@id", alarm.Id);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        Logger.Debug("Alarm removed.");
                    }
                    else Logger.Debug("_alarm == null");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error removing alarm on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads a command to be called.
        /// </summary>
        /// <param name="alarm">Alarm to load in the query.</param>
        /// <param name="npgsqlCommand">Command to be loaded.</param>
        public void LoadCommand(Domain.Model.Alarm alarm, NpgsqlCommand npgsqlCommand)
        {
            // Binds all seven alarm fields by name so that Create and Disable can share one
            // binding step, though each of those queries uses only some of them: Create takes its
            // start time from NOW(), and Disable uses only state and id. Parameters are added, not
            // replaced, so a command should be passed in only once.
            npgsqlCommand.Parameters.AddWithValue("@id", alarm.Id);
            npgsqlCommand.Parameters.AddWithValue("@startDate", alarm.StartDate);
            npgsqlCommand.Parameters.AddWithValue("@endDate", (object)alarm.EndDate ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@state", alarm.State);
            npgsqlCommand.Parameters.AddWithValue("@equipmentId", alarm.EquipmentId);
            npgsqlCommand.Parameters.AddWithValue("@type", alarm.Type);
            npgsqlCommand.Parameters.AddWithValue("@sentMail", alarm.SentEmail);
        }

        /// <summary>
        /// Populates the alarm with the query results.
        /// </summary>
        /// <param name="alarm">Alarm to populate.</param>
        /// <param name="dr">Row returned in the query results.</param>
        private void LoadDataReader(Domain.Model.Alarm alarm, IDataRecord dr)
        {
            // Maps one row onto the alarm. NULL id, equipmentId and type become 0, and NULL state
            // or sentMail become false. startDate must not be NULL, because Convert.ToDateTime
            // cannot convert it. Dates go through ToLocalTime, which treats a value of unspecified
            // kind as UTC: a stored 12:00 reads back as 09:00 on a machine at UTC-3.
            alarm.Id = (DBNull.Value.Equals(dr["id"])) ? 0 : Convert.ToInt32(dr["id"]);
            alarm.StartDate = Convert.ToDateTime(dr["startDate"]).ToLocalTime();
            // A NULL endDate stays null, which is how an alarm that has not yet been disabled
            // reads back.
            alarm.EndDate = (!DBNull.Value.Equals(dr["endDate"])) ? Convert.ToDateTime(dr["endDate"]).ToLocalTime() : (DateTime?)null;
            alarm.State = !DBNull.Value.Equals(dr["state"]) && Convert.ToBoolean(dr["state"]);
            alarm.EquipmentId = (DBNull.Value.Equals(dr["equipmentId"])) ? 0 : Convert.ToInt32(dr["equipmentId"]);
            alarm.Type = (DBNull.Value.Equals(dr["type"])) ? 0 : Convert.ToInt32(dr["type"]);
            alarm.SentEmail = !DBNull.Value.Equals(dr["sentMail"]) && Convert.ToBoolean(dr["sentMail"]);
            // Type indexes ArrayNames directly, so it must lie within that array's bounds; a NULL
            // type maps to the name at index 0.
            alarm.NameAlarm = alarm.ArrayNames[alarm.Type];
            // One equipment lookup is made for every row read.
            alarm.Equipment = equipmentRepository.Get(alarm.EquipmentId);            
        }

        /// <summary>
        /// Gets from the database the list of alarms which do not exist an email sent.
        /// </summary>
        /// <returns>List of alarms.</returns>
        public List<Domain.Model.Alarm> GetListToSendEmail()
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Only alarms that are still on and not yet emailed are returned, newest
                    // first. An alarm closed before it was emailed never appears here.
                    NpgsqlCommand cmd = new NpgsqlCommand(@"SELECT * FROM ""Alarm"" WHERE state = true AND ""sentMail"" = false ORDER BY ""startDate"" DESC ", conn.Conn);

                    List<Domain.Model.Alarm> alarmList = new List<Domain.Model.Alarm>();

                    using (NpgsqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Alarm alarm = new Domain.Model.Alarm();
                            LoadDataReader(alarm, dr);
                            alarmList.Add(alarm);
                        }
                    }

                    cmd.Dispose();

                    return alarmList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting alarm list from database to send email.", ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a new alarm.
        /// </summary>
        /// <param name="alarm">Alarm to be created</param>
        public void Create(Domain.Model.Alarm alarm)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // The alarm is inserted only when its equipment row exists. Otherwise nothing
                    // is written, no error is raised and alarm.Id keeps its previous value.
                    NpgsqlCommand cmd = new NpgsqlCommand(string.Format(@"SELECT exists(select 1 from ""{0}"" where id=@equipmentId)", "Equipment"), conn.Conn);
                    cmd.Parameters.AddWithValue("@equipmentId", alarm.EquipmentId);

                    // exists() yields a boolean whose string form is True or False, which
                    // bool.Parse reads back.
                    var result = cmd.ExecuteScalar().ToString();

                    if (bool.Parse(result))
                    {
                        // startDate comes from the database clock through NOW(), not from
                        // alarm.StartDate. RETURNING id hands back the generated key, which is
                        // then written into alarm.Id.
                        cmd = new NpgsqlCommand(@"INSERT INTO ""Alarm"" (""startDate"", state, ""equipmentId"", type, ""sentMail"") VALUES (NOW(), @state, @equipmentId, @type, @sentMail) RETURNING id; ", conn.Conn);

                        LoadCommand(alarm, cmd);
                        result = cmd.ExecuteScalar().ToString();
                        alarm.Id = int.Parse(result);
                    }
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error creating a new alarm on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets from the database the list of alarms of the history.
        /// </summary>
        /// <returns>List of alarms.</returns>
        public List<Domain.Model.Alarm> GetHistory()
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // History means every closed alarm, across all equipment, ordered by newest
                    // start first.
                    NpgsqlCommand cmd = new NpgsqlCommand(@"SELECT * FROM ""Alarm"" WHERE state = false ORDER BY ""startDate"" DESC ", conn.Conn);

                    List<Domain.Model.Alarm> alarmList = new List<Domain.Model.Alarm>();

                    using (NpgsqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Alarm alarm = new Domain.Model.Alarm();
                            LoadDataReader(alarm, dr);
                            alarmList.Add(alarm);
                        }
                    }

                    cmd.Dispose();

                    return alarmList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting alarm history from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Clears the history of alarms.
        /// </summary>
        /// <param name="equipment">Equipment to clear alarms.</param>
        public void ClearOldAlarms(Domain.Model.Equipment.Equipment equipment)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Deletes only this equipment's closed alarms whose end is more than 90 days
                    // old. The comparison is strict, so an alarm closed exactly 90 days ago stays
                    // and one closed 91 days ago goes. A closed row with a NULL endDate gives a
                    // NULL comparison and is never deleted.
                    NpgsqlCommand cmd = new NpgsqlCommand(@"DELETE FROM ""Alarm"" WHERE state = false AND ((NOW() - ""endDate"") > interval '90 day') AND ""equipmentId"" = @equipmentId ", conn.Conn);

                    cmd.Parameters.AddWithValue("@equipmentId", equipment.Id);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error cleaning old alarms on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Disables an alarm.
        /// </summary>
        /// <param name="alarm">Alarm to be disabled.</param>
        /// <returns>Returns the result of the operation.</returns>
        public bool Disable(Domain.Model.Alarm alarm)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // The row's state is set to whatever alarm.State holds, so the alarm must
                    // carry false for the row to read as closed afterwards; endDate is always
                    // taken from NOW(). An id that matches no row updates nothing, and true is
                    // still returned. Failures throw instead of returning false.
                    NpgsqlCommand cmd = new NpgsqlCommand(@"UPDATE ""Alarm"" SET state = @state, ""endDate"" = NOW() WHERE id = @id ", conn.Conn);

                    LoadCommand(alarm, cmd);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error disabling alarm on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Check if a specific alarm is on.
        /// </summary>
        /// <param name="alarm">Alarm to be checked.</param>
        /// <returns>Returns the most recent matching alarm that is on, or null.</returns>
        public Domain.Model.Alarm HasAlarmOn(Domain.Model.Alarm alarm)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Every matching alarm that is on is read and mapped, each with its own
                    // equipment lookup. Only the first one, the latest by startDate, is returned.
                    // Null means no alarm of that type is on for that equipment.
                    NpgsqlCommand cmd = new NpgsqlCommand(@"SELECT * FROM ""Alarm"" WHERE type = @type AND state = true AND ""equipmentId"" = @equipmentId ORDER BY ""startDate"" DESC ", conn.Conn);

                    cmd.Parameters.AddWithValue("@type", alarm.Type);
                    cmd.Parameters.AddWithValue("@equipmentId", alarm.EquipmentId);

                    List<Domain.Model.Alarm> alarmList = new List<Domain.Model.Alarm>();

                    using (NpgsqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {

                            Domain.Model.Alarm al = new Domain.Model.Alarm();
                            LoadDataReader(al, dr);
                            alarmList.Add(al);
                        }
                    }

                    cmd.Dispose();
                    return (alarmList.Count > 0) ? alarmList[0] : null;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error checking if has alarms ON on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets from the database the list of alarms that are on.
        /// </summary>
        /// <returns>List of alarms.</returns>
        public List<Domain.Model.Alarm> GetOn()
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Returns every alarm that is still on, across all equipment, newest first.
                    NpgsqlCommand cmd = new NpgsqlCommand(@"SELECT * FROM ""Alarm"" WHERE state = true ORDER BY ""startDate"" DESC ", conn.Conn);

                    List<Domain.Model.Alarm> alarmList = new List<Domain.Model.Alarm>();

                    using (NpgsqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Alarm alarm = new Domain.Model.Alarm();
                            LoadDataReader(alarm, dr);
                            alarmList.Add(alarm);
                        }
                    }

                    cmd.Dispose();

                    return alarmList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting alarms ON from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Mark a list of alarms as sent by email.
        /// </summary>
        /// <param name="alarmList">Alarm list to be marked.</param>
        public void MarkAsSent(List<Domain.Model.Alarm> alarmList)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Iterates over a copy of the list. Each alarm gets its own UPDATE on the
                    // shared connection with no transaction, so if one update fails, the earlier
                    // ones stay marked and the exception is rethrown. An empty list opens and
                    // closes a connection and changes nothing.
                    foreach (Domain.Model.Alarm alarm in alarmList.ToList())
                    {
                        NpgsqlCommand cmd = new NpgsqlCommand(@"UPDATE ""Alarm"" SET ""sentMail"" = true WHERE id = @id ", conn.Conn);

                        cmd.Parameters.AddWithValue("@id", alarm.Id);                        
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error setting alarms as sent by email on database.", ex);
                throw;
            }
        }

        public Domain.Model.Alarm Get(int id)
        {
            throw new NotSupportedException();
        }

        public List<Domain.Model.Alarm> GetList()
        {
            throw new NotSupportedException();
        }

        public void Update(Domain.Model.Alarm alarm)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
