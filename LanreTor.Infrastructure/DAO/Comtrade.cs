/*
 * Maps rows of the "Comtrade" PostgreSQL table to and from Domain.Model.Comtrade.Comtrade objects
 * through Npgsql. Each query method opens its own Connection in a using block and runs either one
 * parameterised statement or one statement per list item. On failure it logs the error and
 * rethrows, except for the two MarkComtradeWithFaultAsSent overloads, which only log. Reads go
 * through one of two row mappers: LoadData also fetches the record's fault-line locations from the
 * injected repository, and the lighter mapper skips that call and backs the List* queries. Writes
 * share LoadCommand to bind column values. GetHasFaultRecords selects recent unsent faults, and
 * MarkComtradeWithFaultAsSent flags them so that the next query no longer returns them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Npgsql;
using NLog;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.Useful.Enum;

namespace LanreTor.Infrastructure.DAO
{
    /// <summary>
    /// Repository for Comtrade rows. Its only state is the two readonly fields set in the
    /// constructor, so no connection or cached data survives between calls, and concurrent calls
    /// each use their own connection.
    /// </summary>
    public class Comtrade : IComtradeRepository, IRepository<Domain.Model.Comtrade.Comtrade>
    {
        /// <summary>
        /// Called by LoadData once for every row it maps, to fill LocationFaultLineList with that
        /// record's fault-line locations.
        /// </summary>
        private readonly ILocationFaultLineRepository locationFaultLineRepository;
        /// <summary>
        /// Passed to a new Connection on every method call; the connection is disposed when that
        /// method's using block ends.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// One static NLog logger shared by all instances; every catch block in this class writes
        /// to it before rethrowing or returning.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        public Comtrade(ILocationFaultLineRepository locationFaultLineRepository, string connectionString)
        {
            this.connectionString = connectionString;
            this.locationFaultLineRepository = locationFaultLineRepository;
        }

        private void LoadData(Domain.Model.Comtrade.Comtrade comtrade, IDataRecord dr)
        {
            // Nullable columns fall back to neutral values: id and equipmentId become 0, text
            // columns become String.Empty, and hasFault and sentFaultMail become false. For
            // example, a row with NULL reason and NULL hasFault yields Reason "" and HasFault
            // false.
            comtrade.Id = Convert.ToInt32(DBNull.Value.Equals(dr["id"]) ? 0 : dr["id"]);
            comtrade.Name = DBNull.Value.Equals(dr["name"]) ? String.Empty : Convert.ToString(dr["name"]);
            // The trigger column is read without a DBNull check, and Convert.ToDateTime throws
            // InvalidCastException on DBNull, so every row read here must have a trigger value.
            // insertDate below works the same way.
            comtrade.Trigger = Convert.ToDateTime(dr["trigger"]);
            comtrade.TriggerUtc = DBNull.Value.Equals(dr["triggerUtc"]) ? String.Empty : Convert.ToString(dr["triggerUtc"]);
            comtrade.Reason = DBNull.Value.Equals(dr["reason"]) ? String.Empty : Convert.ToString(dr["reason"]);
            comtrade.Duration = DBNull.Value.Equals(dr["duration"]) ? String.Empty : Convert.ToString(dr["duration"]);
            // A NULL type becomes String.Empty, which then goes through the same enum matching as
            // any other text.
            var type = DBNull.Value.Equals(dr["type"]) ? String.Empty : Convert.ToString(dr["type"]);
            // Scans every AvailableTypes value and assigns each one whose GetStringValue equals
            // the column text. If none matches, Type keeps whatever the new object started with.
            // If several values share that text, the last one in enum order wins.
            foreach (var availableTypes in Enum.GetValues(typeof(AvailableTypes)).Cast<AvailableTypes>().Where(availableTypes => availableTypes.GetStringValue() == type).ToList())
                comtrade.Type = availableTypes;
            comtrade.Terminal = DBNull.Value.Equals(dr["terminal"]) ? String.Empty : Convert.ToString(dr["terminal"]);
            comtrade.EquipmentId = Convert.ToInt32(DBNull.Value.Equals(dr["equipmentId"]) ? 0 : dr["equipmentId"]);
            comtrade.InsertDate = Convert.ToDateTime(dr["insertDate"]);
            comtrade.HasFault = !DBNull.Value.Equals(dr["hasFault"]) && Convert.ToBoolean(dr["hasFault"]);
            comtrade.SentFaultMail = !DBNull.Value.Equals(dr["sentFaultMail"]) && Convert.ToBoolean(dr["sentFaultMail"]);
            // Marks the object as present in the database. LoadRecordsDownloadStatus sets the same
            // flag by lookup for objects that did not come from this table.
            comtrade.LocalData = true;
            // One repository call per mapped row, made while the caller's data reader is still
            // open, so a list of N rows costs N extra calls. The List* methods use the mapper
            // below to avoid this.
            comtrade.LocationFaultLineList = locationFaultLineRepository.GetList(comtrade.Id);
        }

        /// <summary>
        /// Same column mapping and null fallbacks as LoadData, except that LocationFaultLineList is
        /// left as the new object had it. The List* queries use it so that a long listing makes no
        /// repository call per row.
        /// </summary>
        private void LoadDataReaderWithoutLocationFaultLine(Domain.Model.Comtrade.Comtrade comtrade, IDataRecord dr)
        {
            comtrade.Id = Convert.ToInt32(DBNull.Value.Equals(dr["id"]) ? 0 : dr["id"]);
            comtrade.Name = DBNull.Value.Equals(dr["name"]) ? String.Empty : Convert.ToString(dr["name"]);
            comtrade.Trigger = Convert.ToDateTime(dr["trigger"]);
            comtrade.TriggerUtc = DBNull.Value.Equals(dr["triggerUtc"]) ? String.Empty : Convert.ToString(dr["triggerUtc"]);
            comtrade.Reason = DBNull.Value.Equals(dr["reason"]) ? String.Empty : Convert.ToString(dr["reason"]);
            comtrade.Duration = DBNull.Value.Equals(dr["duration"]) ? String.Empty : Convert.ToString(dr["duration"]);
            var type = DBNull.Value.Equals(dr["type"]) ? String.Empty : Convert.ToString(dr["type"]);
            foreach (var availableTypes in Enum.GetValues(typeof(AvailableTypes)).Cast<AvailableTypes>().Where(availableTypes => availableTypes.GetStringValue() == type).ToList())
                comtrade.Type = availableTypes;
            comtrade.Terminal = DBNull.Value.Equals(dr["terminal"]) ? String.Empty : Convert.ToString(dr["terminal"]);
            comtrade.EquipmentId = Convert.ToInt32(DBNull.Value.Equals(dr["equipmentId"]) ? 0 : dr["equipmentId"]);
            comtrade.InsertDate = Convert.ToDateTime(dr["insertDate"]);
            comtrade.HasFault = !DBNull.Value.Equals(dr["hasFault"]) && Convert.ToBoolean(dr["hasFault"]);
            comtrade.SentFaultMail = !DBNull.Value.Equals(dr["sentFaultMail"]) && Convert.ToBoolean(dr["sentFaultMail"]);
            comtrade.LocalData = true;
        }

        /// <summary>
        /// Binds the eleven column parameters shared by the INSERT and UPDATE statements;
        /// equipmentId is not among them and is added by the caller that needs it. A null string
        /// property is bound as DBNull, so the column stores SQL NULL. On read, LoadData turns that
        /// NULL into String.Empty, so a null Name comes back as "".
        /// </summary>
        public void LoadCommand(Domain.Model.Comtrade.Comtrade comtrade, NpgsqlCommand npgsqlCommand)
        {
            // @id is always bound, although the INSERT texts in Create do not reference it; only
            // Update's WHERE clause uses it.
            npgsqlCommand.Parameters.AddWithValue("@id", comtrade.Id);
            npgsqlCommand.Parameters.AddWithValue("@name", (object)comtrade.Name ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@trigger", comtrade.Trigger);
            npgsqlCommand.Parameters.AddWithValue("@reason", (object)comtrade.Reason ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@duration", (object)comtrade.Duration ?? DBNull.Value);
            // Type is stored as its GetStringValue text, the same text that the mappers compare
            // against when they rebuild the enum on read.
            npgsqlCommand.Parameters.AddWithValue("@type", comtrade.Type.GetStringValue());
            npgsqlCommand.Parameters.AddWithValue("@terminal", (object)comtrade.Terminal ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@insertDate", comtrade.InsertDate);
            npgsqlCommand.Parameters.AddWithValue("@triggerUtc", (object)comtrade.TriggerUtc ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@hasFault", comtrade.HasFault);
            npgsqlCommand.Parameters.AddWithValue("@sentFaultMail", comtrade.SentFaultMail);
        }

        /// <summary>
        /// Inserts a record with no equipmentId column in the statement, so that column gets
        /// whatever the table gives an unlisted column. The id generated by RETURNING is written
        /// back into comtrade.Id.
        /// </summary>
        public void Create(Domain.Model.Comtrade.Comtrade comtrade)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var npgsqlCommand = new NpgsqlCommand("INSERT INTO \"Comtrade\" (name, trigger, reason, duration, type, terminal, \"insertDate\", \"triggerUtc\", \r\n                    \"hasFault\", \"sentFaultMail\")  VALUES (@name, @trigger, @reason, @duration, @type, \r\n                    @terminal, @insertDate, @triggerUtc, @hasFault, @sentFaultMail) RETURNING id;", conn.Conn);
                    // Replaces the caller's InsertDate with the local DateTime.Now before binding,
                    // so the object and the stored row hold the same insert time.
                    comtrade.InsertDate = DateTime.Now;
                    LoadCommand(comtrade, npgsqlCommand);
                    // ExecuteScalar yields the RETURNING id as an object. It is turned into text
                    // and parsed back into an int below.
                    var id = npgsqlCommand.ExecuteScalar().ToString();
                    npgsqlCommand.Dispose();
                    comtrade.Id = int.Parse(id);
                }
            }
            catch (Exception ex)
            {
                // A null comtrade makes the code above throw before any SQL runs. This guard keeps
                // the log message itself from throwing a second NullReferenceException.
                var name = comtrade != null ? comtrade.Name : String.Empty;
                Logger.ErrorException(String.Format("Error adding the record {0} on database.", name), ex);
                // A bare throw rethrows the original exception with its stack trace, so callers
                // see the database error and not a wrapper.
                throw;
            }
        }
        /// <summary>
        /// Updates the row whose id equals comtrade.Id. hasFault, sentFaultMail and equipmentId are
        /// not in the SET list, so they keep their stored values; those flags change only through
        /// UpdateComtradeFaultAlarm and MarkComtradeWithFaultAsSent. The affected-row count is not
        /// checked, so an id that matches nothing completes without error.
        /// </summary>
        public void Update(Domain.Model.Comtrade.Comtrade comtrade)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var npgsqlCommand = new NpgsqlCommand("UPDATE \"Comtrade\" SET name = @name, trigger = @trigger, reason = @reason, duration = @duration, type = @type, terminal = @terminal, \r\n                    \"insertDate\" = @insertDate, \"triggerUtc\" = @triggerUtc WHERE id = @id;", conn.Conn);
                    LoadCommand(comtrade, npgsqlCommand);
                    npgsqlCommand.ExecuteNonQuery();
                    npgsqlCommand.Dispose();
                }

            }
            catch (Exception ex)
            {
                var name = comtrade != null ? comtrade.Name : String.Empty;
                Logger.ErrorException(String.Format("Error updating the record {0} on database.", name), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns the record with the given id, with its fault-line locations loaded, or an
        /// unloaded new object when no row matches.
        /// </summary>
        public Domain.Model.Comtrade.Comtrade Get(int id)
        {
            try
            {
                Domain.Model.Comtrade.Comtrade data;
                using (var conn = new Connection(connectionString))
                {
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" WHERE id = @id ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@id", id);
                    // The object is created before the read, so a missing id returns a freshly
                    // constructed object rather than null. Callers cannot use null to detect a
                    // missing row.
                    data = new Domain.Model.Comtrade.Comtrade();
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        // Only the first row returned is mapped.
                        if (dr.Read())
                        {
                            LoadData(data, dr);
                        }
                    }
                    npgsqlCommand.Dispose();
                }
                return data;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting record ID {0} from database.", id), ex);
                throw;
            }
        }

        /// <summary>
        /// Inserts a record linked to an equipment row, but only after checking that the equipment
        /// row exists.
        /// </summary>
        public void Create(Domain.Model.Comtrade.Comtrade comtrade, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    // equipmentId is an int, so String.Format writes it into the SQL text as plain
                    // digits. The EXISTS query returns a boolean, whose ToString text ("True" or
                    // "False") Boolean.Parse reads back.
                    var npgsqlCommand = new NpgsqlCommand(String.Format("SELECT exists(select 1 from \"{0}\" where id={1})", "Equipment", equipmentId), conn.Conn);
                    var result = npgsqlCommand.ExecuteScalar().ToString();
                    // When the equipment does not exist, nothing is inserted and no exception is
                    // raised, and comtrade.Id and InsertDate keep their previous values.
                    if (Boolean.Parse(result))
                    {
                        npgsqlCommand = new NpgsqlCommand("INSERT INTO \"Comtrade\" (name, trigger, reason, duration, type, terminal, \"equipmentId\", \"insertDate\", \"triggerUtc\", \r\n                    \"hasFault\", \"sentFaultMail\") \r\n                    VALUES (@name, @trigger, @reason, @duration, @type, @terminal, @equipmentId, @insertDate, @triggerUtc, @hasFault, \r\n                    @sentFaultMail) RETURNING id; ", conn.Conn);
                        // As in the other Create, the insert time is stamped with local time just
                        // before binding.
                        comtrade.InsertDate = DateTime.Now;
                        LoadCommand(comtrade, npgsqlCommand);
                        // Added after LoadCommand because LoadCommand never binds equipmentId; the
                        // INSERT text refers to @equipmentId, so both steps are needed.
                        npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                        result = npgsqlCommand.ExecuteScalar().ToString();
                        // Reuses result for the RETURNING id; by this point it no longer holds the
                        // EXISTS text.
                        comtrade.Id = int.Parse(result);
                    }
                    npgsqlCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                var name = comtrade != null ? comtrade.Name : String.Empty;
                Logger.ErrorException(String.Format("Error adding the record {0} with equipment ID {1} on database.", name, equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Deletes by comtrade.Id alone. A null comtrade runs no statement and raises no error; an
        /// id with no row deletes nothing.
        /// </summary>
        public void Delete(Domain.Model.Comtrade.Comtrade comtrade)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    // Null check happens after the connection is created, so even a null argument
                    // goes through connection setup.
                    if (comtrade != null)
                    {
                        var npgsqlCommand = new NpgsqlCommand("DELETE FROM \"Comtrade\" WHERE id = @id ", conn.Conn);
                        npgsqlCommand.Parameters.AddWithValue("@id", comtrade.Id);
                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }
                    Logger.Debug("_subs == null");
                }
            }
            catch (Exception ex)
            {

                var name = comtrade != null ? comtrade.Name : String.Empty;
                Logger.ErrorException(String.Format("Error deleting the record {0} on database.", name), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns true when at least one row has the same name and equipmentId; comtrade.Id plays
        /// no part. ExecuteScalar returns null when the query yields no row, which gives false.
        /// </summary>
        public bool Exists(Domain.Model.Comtrade.Comtrade comtrade, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var npgsqlCommand = new NpgsqlCommand("SELECT id FROM \"Comtrade\" WHERE name = @name AND \"equipmentId\" = @equipmentId ", conn.Conn);
                    // A null comtrade throws here; the exception is logged with the equipment id
                    // and rethrown.
                    npgsqlCommand.Parameters.AddWithValue("@name", comtrade.Name);
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    var value = npgsqlCommand.ExecuteScalar() != null;
                    npgsqlCommand.Dispose();
                    return value;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error checking records by equipment ID {0}.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Sets LocalData on each given record to whether the table already holds a row with its
        /// name for this equipment. It runs one COUNT query per record over a single connection.
        /// </summary>
        public void LoadRecordsDownloadStatus(List<Domain.Model.Comtrade.Comtrade> records, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    // ToList iterates a copy of the list, but the items are the caller's own
                    // objects, so LocalData changes land on them in place.
                    foreach (var comtrade in records.ToList())
                    {
                        var npgsqlCommand = new NpgsqlCommand("SELECT COUNT(*) FROM \"Comtrade\" WHERE name = @name AND \"equipmentId\" = @equipmentId ", conn.Conn);
                        npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                        npgsqlCommand.Parameters.AddWithValue("@name", comtrade.Name);
                        // COUNT(*) returns a 64-bit value; it is turned into text and parsed as an
                        // int. For example, a count of 3 sets LocalData true and a count of 0 sets
                        // it false.
                        var value = int.Parse(npgsqlCommand.ExecuteScalar().ToString());
                        comtrade.LocalData = value > 0;
                        npgsqlCommand.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error loading records by equipment ID {0}.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns how many records this equipment has whose trigger lies within the last seven
        /// days by the database clock. Only equipment.Id is read. For example, a record triggered
        /// six days ago counts and one triggered eight days ago does not.
        /// </summary>
        public int CheckFaultAndManyRecords(Domain.Model.Equipment.Equipment equipment)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    // The seven-day bound is inclusive: a trigger exactly seven days before NOW()
                    // still counts.
                    var npgsqlCommand = new NpgsqlCommand("SELECT COUNT(*) FROM \"Comtrade\" WHERE ((NOW() - trigger) <= interval '7 day') AND \"equipmentId\" = @equipmentId ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipment.Id);
                    var value = npgsqlCommand.ExecuteScalar().ToString();
                    npgsqlCommand.Dispose();
                    return int.Parse(value);
                }
            }
            catch (Exception ex)
            {

                Logger.ErrorException("Error getting number of records in 7 days.", ex);
                throw;
            }
        }
        /// <summary>
        /// Sets hasFault to true on every row that has this name and equipmentId, so duplicate rows
        /// with that name are all flagged; comtrade.Id is ignored. The in-memory comtrade.HasFault
        /// is not changed.
        /// </summary>
        public void UpdateComtradeFaultAlarm(Domain.Model.Comtrade.Comtrade comtrade, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var npgsqlCommand = new NpgsqlCommand("UPDATE \"Comtrade\" SET \"hasFault\" = true WHERE \"equipmentId\" = @equipmentId AND name = @name ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@name", comtrade.Name);
                    npgsqlCommand.ExecuteNonQuery();
                    npgsqlCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error updating if record has fault by equipment ID {0}.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Sets sentFaultMail to true for each listed record, one UPDATE per record on a single
        /// connection.
        /// </summary>
        public void MarkComtradeWithFaultAsSent(List<Domain.Model.Comtrade.Comtrade> comtradeList)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    // Builds every command text first, with the id written in invariant-culture
                    // digits, then creates all commands through ToList before running them in list
                    // order. An empty list runs nothing.
                    foreach (var npgsqlCommand in comtradeList.Select(comtrade => "UPDATE \"Comtrade\" SET \"sentFaultMail\" = true WHERE id = " + comtrade.Id.ToString(CultureInfo.InvariantCulture)).Select(commandText => new NpgsqlCommand(commandText, conn.Conn)).ToList())
                    {
                        // No transaction wraps the loop. If the third update fails, the first two
                        // stay committed and the rest are not run.
                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller sees no failure, and
                // records that were not marked will be returned again by GetHasFaultRecords.
                Logger.ErrorException("Error setting records as sent by email on database.", ex);
            }
        }

        /// <summary>
        /// Single-record version of the list overload, matched by Id. The in-memory SentFaultMail
        /// is left unchanged.
        /// </summary>
        public void MarkComtradeWithFaultAsSent(Domain.Model.Comtrade.Comtrade comtrade)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var npgsqlCommand = new NpgsqlCommand("UPDATE \"Comtrade\" SET \"sentFaultMail\" = true WHERE Id = @Id ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@Id", comtrade.Id);
                    npgsqlCommand.ExecuteNonQuery();
                    npgsqlCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // As with the list overload, a failure is only logged; the method returns
                // normally.
                Logger.ErrorException("Error setting record as sent by email on database.", ex);
            }
        }

        /// <summary>
        /// Returns every row in ascending insertDate order. Each row goes through LoadData, so the
        /// fault-line repository is called once per row.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetList()
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" ORDER BY \"insertDate\"", conn.Conn);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting list of records from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns at most limit rows, newest trigger first, each with fault lines loaded.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetRecordsWithLimit(string where, int limit)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    // The where text is placed as-is between the table name and ORDER BY, so it
                    // must be either empty or a complete clause that begins with WHERE.
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" " + where + " ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }

            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting list of records by limit {0} from database.", limit), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every row whose name and equipmentId match exactly, newest trigger first, with
        /// fault lines loaded. The list is empty when nothing matches.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetRecords(string name, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" WHERE name = @name AND \"equipmentId\" = @equipmentId ORDER BY trigger DESC ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@name", name);
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting record {0} by equipment ID {1} from database.", name, equipmentId), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns unsent faults, meaning rows with hasFault true and sentFaultMail false, whose
        /// trigger is less than two hours before the database's now(), newest first. Once
        /// MarkComtradeWithFaultAsSent flags a row, this query stops returning it. A fault older
        /// than two hours is never returned, whether or not it was sent.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetHasFaultRecords()
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\"\r\n                    WHERE \"sentFaultMail\" = false AND \"hasFault\" = true AND ((now() - trigger) < interval '2 hour') ORDER BY trigger DESC ", conn.Conn);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting records that have fault.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns up to limit TravelingWave1 or TravelingWave2 records for one equipment, newest
        /// trigger first, without fault lines.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListTravelingWaveRecords(int limit, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE (type = @availableTypes2 OR type = @availableTypes23) AND \"equipmentId\" = @equipmentId \r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes2", AvailableTypes.TravelingWave1.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes23", AvailableTypes.TravelingWave2.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting TW records by equipment ID {0} from database.", equipmentId), ex);
                throw;
            }
        }

        /// <summary>
        /// Same as the two-argument overload, but also requires an exact terminal match.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListTravelingWaveRecords(int limit, int equipmentId, string terminal)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE (type = @availableTypes2 OR type = @availableTypes23) AND \"equipmentId\" = @equipmentId AND terminal = @terminal\r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes2", AvailableTypes.TravelingWave1.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes23", AvailableTypes.TravelingWave2.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@terminal", terminal);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting TW records by equipment ID {0} and terminal {1} from database.", equipmentId, terminal), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns records whose terminal matches and whose type column holds the literal text
        /// 'tw', across all equipment, with fault lines loaded. There is no ORDER BY, so rows come
        /// in whatever order the database returns them.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetTravelingWaveRecords(string terminal, DateTime startInterval, DateTime stopInterval)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    // triggerUtc is stored as text. Its first 19 characters are parsed with the
                    // pattern YYYY-MM-DD"T"HH24:MI:SS, so fractional seconds or an offset after
                    // them are dropped and the comparison works on whole seconds. Both interval
                    // bounds are inclusive.
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE to_timestamp(SUBSTRING(\"triggerUtc\",1,19),'YYYY-MM-DD\"T\"HH24:MI:SS')>=@startInterval AND \r\n                    to_timestamp(SUBSTRING(\"triggerUtc\",1,19),'YYYY-MM-DD\"T\"HH24:MI:SS')<=@stopInterval AND\r\n                    \"terminal\" = @terminal AND type = 'tw'", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@terminal", terminal);
                    npgsqlCommand.Parameters.AddWithValue("@startInterval", startInterval);
                    npgsqlCommand.Parameters.AddWithValue("@stopInterval", stopInterval);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting TW records by terminal {0} from database.", terminal), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns up to limit Fault or WaveForm records for one equipment, newest trigger first,
        /// without fault lines.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListWaveFormRecords(int limit, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE (type = @availableTypes0 OR type = @availableTypes21) AND \"equipmentId\" = @equipmentId \r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes0", AvailableTypes.Fault.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes21", AvailableTypes.WaveForm.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting waveform records by equipment ID {0} from database.", equipmentId), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns Fault or WaveForm records for one equipment whose triggerUtc falls within the
        /// inclusive interval, with fault lines loaded and no ORDER BY.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetFaultRecords(int equipmentId, DateTime startInterval, DateTime stopInterval)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    // Uses the same 19-character text-to-timestamp parsing as
                    // GetTravelingWaveRecords, so both methods treat interval edges the same way.
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE to_timestamp(SUBSTRING(\"triggerUtc\",1,19),'YYYY-MM-DD\"T\"HH24:MI:SS')>=@startInterval AND \r\n                    to_timestamp(SUBSTRING(\"triggerUtc\",1,19),'YYYY-MM-DD\"T\"HH24:MI:SS')<=@stopInterval AND\r\n                    \"equipmentId\" = @equipmentId AND (type = @availableTypes0 OR type = @availableTypes21)", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes0", AvailableTypes.Fault.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes21", AvailableTypes.WaveForm.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@startInterval", startInterval);
                    npgsqlCommand.Parameters.AddWithValue("@stopInterval", stopInterval);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting waveform records by equipment ID {0} and start/stop interval from database.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns up to limit SequenceOfEvents records for one equipment, newest trigger first,
        /// without fault lines.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListSequenceOfEventsRecords(int limit, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE type = @availableTypes4 AND \"equipmentId\" = @equipmentId \r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes4", AvailableTypes.SequenceOfEvents.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting SOE records by equipment ID {0} from database.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns up to limit Disturbance or Syncrophasors records for one equipment, newest
        /// trigger first, without fault lines.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListDisturbanceRecords(int limit, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE (type = @availableTypes1 OR type = @availableTypes22) AND \"equipmentId\" = @equipmentId \r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes1", AvailableTypes.Disturbance.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes22", AvailableTypes.Syncrophasors.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting disturbance records by equipment ID {0} from database.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns up to limit DisturbanceContinuous records for one equipment, newest trigger
        /// first. This is the type that GetRecordsHistory leaves out.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListDisturbanceContinuousRecords(int limit, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" \r\n                    WHERE type = @availableTypes5 AND \"equipmentId\" = @equipmentId \r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes5", AvailableTypes.DisturbanceContinuous.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting disturbance continuous records by equipment ID {0} from database.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns up to limit records of sixteen types for one equipment: SteadyState plus Plt,
        /// Pst, Avgs and the twelve Oharmp and Eharmp types. Results are newest trigger first,
        /// without fault lines.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> ListSteadyStateRecords(int limit, int equipmentId)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    // Each parameter placeholder here is bound below to exactly one enum value.
                    // Adding a type means changing both the SQL text and the bindings.
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" WHERE (type = @availableTypes3 OR type = @availableTypes6 \r\n                    OR type = @availableTypes7 OR type = @availableTypes8\r\n                    OR type = @availableTypes9 OR type = @availableTypes10\r\n                    OR type = @availableTypes11 OR type = @availableTypes12\r\n                    OR type = @availableTypes13 OR type = @availableTypes14\r\n                    OR type = @availableTypes15 OR type = @availableTypes16\r\n                    OR type = @availableTypes17 OR type = @availableTypes18\r\n                    OR type = @availableTypes19 OR type = @availableTypes20) \r\n                    AND \"equipmentId\" = @equipmentId \r\n                    ORDER BY trigger DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes3", AvailableTypes.SteadyState.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes6", AvailableTypes.Plt.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes7", AvailableTypes.Pst.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes8", AvailableTypes.Avgs.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes9", AvailableTypes.Oharmp01.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes10", AvailableTypes.Oharmp10.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes11", AvailableTypes.Oharmp50.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes12", AvailableTypes.Oharmp90.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes13", AvailableTypes.Oharmp95.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes14", AvailableTypes.Oharmp99.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes15", AvailableTypes.Eharmp01.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes16", AvailableTypes.Eharmp10.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes17", AvailableTypes.Eharmp50.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes18", AvailableTypes.Eharmp90.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes19", AvailableTypes.Eharmp95.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes20", AvailableTypes.Eharmp99.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadDataReaderWithoutLocationFaultLine(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting steady state records by equipment ID {0} from database.", equipmentId), ex);
                throw;
            }
        }
        /// <summary>
        /// Returns up to limit records of any type except DisturbanceContinuous, most recently
        /// inserted first, with fault lines loaded.
        /// </summary>
        public List<Domain.Model.Comtrade.Comtrade> GetRecordsHistory(int limit)
        {
            try
            {
                using (var conn = new Connection(connectionString))
                {
                    var lst = new List<Domain.Model.Comtrade.Comtrade>();
                    // In SQL, != against a NULL type yields NULL rather than true, so rows with a
                    // NULL type are left out as well.
                    var npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Comtrade\" WHERE type != @availableTypes5 ORDER BY \"insertDate\" DESC LIMIT @limit ", conn.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@availableTypes5", AvailableTypes.DisturbanceContinuous.GetStringValue());
                    npgsqlCommand.Parameters.AddWithValue("@limit", limit);
                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var comtrade = new Domain.Model.Comtrade.Comtrade();
                            LoadData(comtrade, dr);
                            lst.Add(comtrade);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Format("Error getting records from database [limit = {0}].", limit), ex);
                throw;
            }
        }
    }
}
