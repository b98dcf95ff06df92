/*
 * Reads and writes fault location rows in a PostgreSQL table through Npgsql, mapping each row onto
 * a FaultLocation object. Every public method opens its own Connection inside a using block, so
 * the only state kept between calls is the connection string. The multi-row queries build a
 * parameterised command and hand it to the private List helper, which attaches a connection and
 * maps each row with LoadDataModel. Create and Update bind values through LoadCommandParameters.
 * Database failures are logged and then rethrown, so callers still receive the exception.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using Timestamp;

namespace LanreTor.Infrastructure.DAO
{
    public class FaultLocationRepository : IFaultLocationRepository
    {
        /// <summary>
        /// One logger shared by all instances; it records inserts, updates and deletes at Info
        /// level and failures at Error level.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once in the constructor; each method opens a fresh Connection from it.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Quoted in every statement because PostgreSQL folds unquoted identifiers to lower case,
        /// and the mixed-case name would then not match.
        /// </summary>
        public const string TABLE_NAME = "FaultLocation";

        public FaultLocationRepository(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Copies one row's columns into an existing object. A NULL numeric column becomes 0 or
        /// 0.0, so a stored NULL cannot be told apart from a stored zero afterwards.
        /// </summary>
        private void LoadDataModel(FaultLocation faultLocation, System.Data.IDataRecord dataRecord)
        {
            faultLocation.Id = DBNull.Value.Equals(dataRecord["id"]) ? 0 : Convert.ToInt32(dataRecord["id"]);
            faultLocation.SourceComtradeRecordId = DBNull.Value.Equals(dataRecord["sourceComtradeRecordId"]) ? 0 : Convert.ToInt32(dataRecord["sourceComtradeRecordId"]);
            faultLocation.TargetComtradeRecordId = DBNull.Value.Equals(dataRecord["targetComtradeRecordId"]) ? 0 : Convert.ToInt32(dataRecord["targetComtradeRecordId"]);
            faultLocation.PowerTransmissionLineId = DBNull.Value.Equals(dataRecord["powerTransmissionLineId"]) ? 0 : Convert.ToInt32(dataRecord["powerTransmissionLineId"]);
            faultLocation.FaultLocationAlgorithmId = DBNull.Value.Equals(dataRecord["faultLocationAlgorithmId"]) ? 0 : Convert.ToInt32(dataRecord["faultLocationAlgorithmId"]);
            faultLocation.DistanceFromSource = DBNull.Value.Equals(dataRecord["distanceFromSource"]) ? 0.0 : Convert.ToDouble(dataRecord["distanceFromSource"]);
            faultLocation.DistanceFromTarget = DBNull.Value.Equals(dataRecord["distanceFromTarget"]) ? 0.0 : Convert.ToDouble(dataRecord["distanceFromTarget"]);
            faultLocation.FaultType = DBNull.Value.Equals(dataRecord["faultType"]) ? 0 : Convert.ToInt32(dataRecord["faultType"]);
            // Timestamps are read as text and parsed only when non-blank. For example, a NULL
            // column becomes "", IsNullOrWhiteSpace returns true, and TimestampFromSource keeps
            // whatever value the passed object already had.
            string tsFromSource = DBNull.Value.Equals(dataRecord["timestampFromSource"]) ? "" : dataRecord["timestampFromSource"].ToString();
            if (!string.IsNullOrWhiteSpace(tsFromSource))
            {
                faultLocation.TimestampFromSource = new NanoDateTime(tsFromSource, false);
            }
            string tsFromTarget = DBNull.Value.Equals(dataRecord["timestampFromTarget"]) ? "" : dataRecord["timestampFromTarget"].ToString();
            if (!string.IsNullOrWhiteSpace(tsFromTarget))
            {
                faultLocation.TimestampFromTarget = new NanoDateTime(tsFromTarget, false);
            }
        }

        /// <summary>
        /// Binds every field under the parameter names that the INSERT and UPDATE statements use.
        /// Timestamps are sent as their ToString text, which is the same text form that
        /// LoadDataModel parses back.
        /// </summary>
        private void LoadCommandParameters(FaultLocation faultLocation, NpgsqlCommand command)
        {
            command.Parameters.AddWithValue("@id", faultLocation.Id);
            command.Parameters.AddWithValue("@sourceComtradeRecordId", faultLocation.SourceComtradeRecordId);
            command.Parameters.AddWithValue("@targetComtradeRecordId", faultLocation.TargetComtradeRecordId);
            command.Parameters.AddWithValue("@powerTransmissionLineId", faultLocation.PowerTransmissionLineId);
            command.Parameters.AddWithValue("@faultLocationAlgorithmId", faultLocation.FaultLocationAlgorithmId);
            command.Parameters.AddWithValue("@distanceFromSource", faultLocation.DistanceFromSource);
            command.Parameters.AddWithValue("@distanceFromTarget", faultLocation.DistanceFromTarget);
            command.Parameters.AddWithValue("@timestampFromSource", faultLocation.TimestampFromSource.ToString());
            command.Parameters.AddWithValue("@timestampFromTarget", faultLocation.TimestampFromTarget.ToString());
            command.Parameters.AddWithValue("@faultType", faultLocation.FaultType);
        }

        /// <summary>
        /// Returns a populated object when a row matches, or null when none does. Errors are
        /// rethrown, not turned into null.
        /// </summary>
        public FaultLocation Get(int id)
        {
            FaultLocation faultLocation = new FaultLocation();
            string cmd = $"SELECT * FROM \"{TABLE_NAME}\" WHERE id = @id ";
            try
            {
                using(var conn = new Connection(connectionString))
                {
                    var command = new NpgsqlCommand(cmd, conn.Conn);
                    command.Parameters.AddWithValue("@id", id);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row of the result is read.
                        if (reader.Read())
                        {
                            LoadDataModel(faultLocation, reader);
                        }
                        else
                        {
                            // Null is the not-found signal to the caller, in place of the empty
                            // object created above.
                            faultLocation = null;
                        }
                    }
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while retrieving a record from {TABLE_NAME} table.", ex);
                // A bare throw keeps the original exception and its stack trace after logging.
                throw;
            }
            return faultLocation;
        }

        /// <summary>
        /// Both ids must match the same row. Row order is whatever the database returns, because no
        /// ORDER BY is given.
        /// </summary>
        public List<FaultLocation> GetList(int sourceComtradeRecordId, int targetComtradeRecordId)
        {
            NpgsqlCommand command = new NpgsqlCommand($"SELECT * FROM \"{TABLE_NAME}\" WHERE (\"sourceComtradeRecordId\" = @sourceComtradeRecordId AND \r\n                \"targetComtradeRecordId\" = @targetComtradeRecordId)");
            command.Parameters.AddWithValue("@sourceComtradeRecordId", sourceComtradeRecordId);
            command.Parameters.AddWithValue("@targetComtradeRecordId", targetComtradeRecordId);
            return List(command);
        }

        /// <summary>
        /// recordId may sit in either the source or the target column; the parentheses make the OR
        /// apply before the AND. For example, with recordId 5 and faultType 2, rows (source 5,
        /// target 9, type 2) and (source 7, target 5, type 2) both match, while (source 5, target
        /// 9, type 3) does not.
        /// </summary>
        public List<FaultLocation> GetByFaultType(int recordId, int faultType)
        {
            NpgsqlCommand command = new NpgsqlCommand($"SELECT * FROM \"{TABLE_NAME}\" WHERE (\"sourceComtradeRecordId\" = @recordId OR\r\n                \"targetComtradeRecordId\" = @recordId) AND (\"faultType\" = @faultType)");
            command.Parameters.AddWithValue("@recordId", recordId);
            command.Parameters.AddWithValue("@faultType", faultType);
            return List(command);
        }

        /// <summary>
        /// Runs a prepared command and maps every row in the order received. It returns an empty
        /// list when nothing matches. Callers build the command without a connection, so the
        /// connection is attached here.
        /// </summary>
        private List<FaultLocation> List(NpgsqlCommand command)
        {
            var faultLocationList = new List<FaultLocation>();
            try
            {
                using(var conn = new Connection(connectionString))
                {
                    // Must happen before ExecuteReader; the command has no connection until this
                    // point.
                    command.Connection = conn.Conn;
                    using(NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            FaultLocation faultLocation = new FaultLocation();
                            LoadDataModel(faultLocation, reader);
                            faultLocationList.Add(faultLocation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while retrieving records from {TABLE_NAME} table.", ex);
                throw;
            }
            return faultLocationList;
        }

        /// <summary>
        /// The only list query that sorts, here by id ascending.
        /// </summary>
        public List<FaultLocation> GetList()
        {
            NpgsqlCommand command = new NpgsqlCommand($"SELECT * FROM \"{TABLE_NAME}\" ORDER BY id");
            return List(command);
        }

        /// <summary>
        /// Matches rows by source record id only, in the order the database returns them.
        /// </summary>
        public List<FaultLocation> ListBySourceComtradeRecordId(int id)
        {
            NpgsqlCommand command = new NpgsqlCommand($"SELECT * FROM \"{TABLE_NAME}\" WHERE \"sourceComtradeRecordId\" = @sourceComtradeRecordId ");
            command.Parameters.AddWithValue("@sourceComtradeRecordId", id);
            return List(command);
        }

        /// <summary>
        /// Same as the source lookup, but filters on the target record id column.
        /// </summary>
        public List<FaultLocation> ListByTargetComtradeRecordId(int id)
        {
            NpgsqlCommand command = new NpgsqlCommand($"SELECT * FROM \"{TABLE_NAME}\" WHERE \"targetComtradeRecordId\" = @targetComtradeRecordId ");
            command.Parameters.AddWithValue("@targetComtradeRecordId", id);
            return List(command);
        }

        /// <summary>
        /// Does nothing for a null argument. Otherwise it checks on one connection that the power
        /// line and both Comtrade records exist, then inserts only if all three do. When any check
        /// fails, the method returns without inserting, logging or throwing, and faultLocation.Id
        /// is left unchanged.
        /// </summary>
        public void Create(FaultLocation faultLocation)
        {
            string cmd = $"INSERT INTO \"{TABLE_NAME}\" (\"sourceComtradeRecordId\", \"targetComtradeRecordId\", \r\n                \"powerTransmissionLineId\", \"faultLocationAlgorithmId\", \"timestampFromSource\", \r\n                \"timestampFromTarget\", \"distanceFromSource\", \"distanceFromTarget\", \"faultType\") VALUES\r\n                (@sourceComtradeRecordId, @targetComtradeRecordId, @powerTransmissionLineId, \r\n                @faultLocationAlgorithmId, @timestampFromSource, @timestampFromTarget, @distanceFromSource, \r\n                @distanceFromTarget, @faultType) RETURNING id;";
            try
            {
                if(faultLocation != null)
                {
                    using(var conn = new Connection(connectionString))
                    {
                        string powerTransmissionLineCmd = "SELECT exists(select 1 from \"Powerline\" where id=@id)";
                        // The target and source checks run the same query against the Comtrade
                        // table, each bound to a different id.
                        string targetComtradeRecordIdCmd = "SELECT exists(select 1 from \"Comtrade\" where id=@id)"; 
                        string sourceComtradeRecordIdCmd = "SELECT exists(select 1 from \"Comtrade\" where id=@id)";

                        var command = new NpgsqlCommand(powerTransmissionLineCmd, conn.Conn);
                        command.Parameters.AddWithValue("@id", faultLocation.PowerTransmissionLineId);
                        // SELECT exists yields a boolean whose ToString is "True" or "False",
                        // which is text that bool.Parse accepts.
                        bool existsPTL = bool.Parse(command.ExecuteScalar().ToString());

                        command = new NpgsqlCommand(targetComtradeRecordIdCmd, conn.Conn);
                        command.Parameters.AddWithValue("@id", faultLocation.TargetComtradeRecordId);
                        bool existsTCR = bool.Parse(command.ExecuteScalar().ToString());

                        command = new NpgsqlCommand(sourceComtradeRecordIdCmd, conn.Conn);
                        command.Parameters.AddWithValue("@id", faultLocation.SourceComtradeRecordId);
                        bool existsSCR = bool.Parse(command.ExecuteScalar().ToString());

                        // For example, if the line and target record exist but the source record
                        // does not, existsSCR is false and the insert is skipped.
                        if(existsPTL && existsTCR && existsSCR)
                        {
                            command = new NpgsqlCommand(cmd, conn.Conn);
                            LoadCommandParameters(faultLocation, command);
                            
                            // RETURNING id makes ExecuteScalar yield the generated key. It is
                            // written back onto the passed object, so the caller sees the new Id.
                            faultLocation.Id = Int32.Parse(command.ExecuteScalar().ToString());
                            Logger.Info($"A new fault location record (ID = {faultLocation.Id}) has been added.");
                        }
                        command.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while creating a record in {TABLE_NAME} table.", ex);
                throw;
            }
        }

        /// <summary>
        /// Rewrites only the distances, timestamps, algorithm id and fault type of the row whose id
        /// equals faultLocation.Id. The record ids and the line id stay as stored. If no row has
        /// that id, nothing changes, yet the Info message is still logged.
        /// </summary>
        public void Update(FaultLocation faultLocation)
        {
            string cmd = $"UPDATE \"{TABLE_NAME}\" SET \"distanceFromSource\" = @distanceFromSource, \r\n                \"distanceFromTarget\" = @distanceFromTarget, \"timestampFromSource\" = @timestampFromSource, \r\n                \"timestampFromTarget\" = @timestampFromTarget, \"faultLocationAlgorithmId\" = @faultLocationAlgorithmId,\r\n                \"faultType\" = @faultType\r\n                WHERE id = @id ";
            try
            {
                if (faultLocation != null)
                {
                    using(var conn = new Connection(connectionString))
                    {
                        var command = new NpgsqlCommand(cmd, conn.Conn);
                        LoadCommandParameters(faultLocation, command);
                        command.ExecuteNonQuery();
                        command.Dispose();
                        Logger.Info($"A fault location record (ID = {faultLocation.Id}) has been updated.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while updating a record in {TABLE_NAME} table.", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes by Id alone; the other fields of the object are ignored. A missing id removes
        /// nothing, raises no error and is still logged as deleted.
        /// </summary>
        public void Delete(FaultLocation faultLocation)
        {
            string cmd = $"DELETE FROM \"{TABLE_NAME}\" WHERE id = @id";
            try
            {
                if (faultLocation != null)
                {
                    using (var conn = new Connection(connectionString))
                    {
                        var command = new NpgsqlCommand(cmd, conn.Conn);
                        command.Parameters.AddWithValue("@id", faultLocation.Id);
                        command.ExecuteNonQuery();
                        command.Dispose();
                        Logger.Info($"A FaultLocation record (ID = {faultLocation.Id}) has been deleted.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while deleting a record from {TABLE_NAME} table.", ex);
                throw;
            }
        }
    }
}
