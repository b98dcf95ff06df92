/*
 * Reads and writes the single configuration record for the equipment poll manager in the
 * PostgreSQL table "EquipmentPoolManagerConfig". GetConfig reads one row into a new domain object.
 * Create replaces whatever is stored with one freshly inserted row, and Update rewrites the row
 * whose id matches the object's Id. LoadDataReader and LoadCommand hold the column-to-property
 * mapping used by these methods, so a new setting has to be added to both of them and to the SQL
 * text. Each public method opens its own Connection from the stored connection string and logs any
 * failure through the shared class logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    /// <summary>
    /// Repository over a table that is treated as holding at most one row. Only GetConfig, Create
    /// and Update do any work; the id-based members of the interface throw NotSupportedException.
    /// </summary>
    public class EquipmentPoolManagerConfig : IEquipmentPoolManagerConfigRepository
    {
        #region Variables

        /// <summary>
        /// One static NLog logger is shared by every instance of this class, and each catch block
        /// writes its message to it.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The database connection string
        /// </summary>
        private readonly string connectionString;

        #endregion

        /// <summary>
        /// Only the connection string is kept, and every method opens a new Connection from it, so
        /// an instance holds no open database resources between calls.
        /// </summary>
        public EquipmentPoolManagerConfig(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Copies one result row onto the given object, replacing SQL NULL with a default: 0 for
        /// integer columns, false for flags and an empty string for the directory. A flag column
        /// that holds NULL therefore reads as false, the same as a stored false. Each column is
        /// looked up by name, so a renamed or missing column fails here when the row is read.
        /// </summary>
        private static void LoadDataReader(Domain.Model.EquipmentPoolManagerConfig equipmentPoolManagerConfig, IDataRecord dr)
        {
            equipmentPoolManagerConfig.Id = DBNull.Value.Equals(dr["id"]) ? 0 : Convert.ToInt32(dr["id"]);
            equipmentPoolManagerConfig.ManualComtradeTime = DBNull.Value.Equals(dr["manualComtradeTime"]) ? 0 : Convert.ToInt32(dr["manualComtradeTime"]);
            // The column names use "autoPool" where the property names use "AutoPolling". The
            // autoPool* columns below follow the same pattern.
            equipmentPoolManagerConfig.AutoPollingComtradeTime = DBNull.Value.Equals(dr["autoPoolComtradeTime"]) ? 0 : Convert.ToInt32(dr["autoPoolComtradeTime"]);
            equipmentPoolManagerConfig.AutoPollingFaultEnabled = !DBNull.Value.Equals(dr["autoPoolFault"]) && Convert.ToBoolean(dr["autoPoolFault"]);
            equipmentPoolManagerConfig.AutoPollingDisturbanceEnabled = !DBNull.Value.Equals(dr["autoPoolDisturbance"]) && Convert.ToBoolean(dr["autoPoolDisturbance"]);
            equipmentPoolManagerConfig.AutoPollingSequenceOfEventsEnabled = !DBNull.Value.Equals(dr["autoPoolSequenceOfEvents"]) && Convert.ToBoolean(dr["autoPoolSequenceOfEvents"]);
            equipmentPoolManagerConfig.AutoPollingSteadyStateEnabled = !DBNull.Value.Equals(dr["autoPoolSteadyState"]) && Convert.ToBoolean(dr["autoPoolSteadyState"]);
            equipmentPoolManagerConfig.AutoPollingTravelingWaveEnabled = !DBNull.Value.Equals(dr["autoPoolTravelingWave"]) && Convert.ToBoolean(dr["autoPoolTravelingWave"]);
            equipmentPoolManagerConfig.StartAutoPollingOnInitEnabled = !DBNull.Value.Equals(dr["startAutoPoolOnInit"]) && Convert.ToBoolean(dr["startAutoPoolOnInit"]);
            // The column is named comtradeDir, while the parameter that writes it in LoadCommand
            // is named @comtradeDirectory.
            equipmentPoolManagerConfig.ComtradeDirectory = DBNull.Value.Equals(dr["comtradeDir"]) ? string.Empty : Convert.ToString(dr["comtradeDir"]);
            equipmentPoolManagerConfig.AutoPollingInterval = DBNull.Value.Equals(dr["autoPoolInterval"]) ? 0 : Convert.ToInt32(dr["autoPoolInterval"]);
            equipmentPoolManagerConfig.AutoRefrehInterval = DBNull.Value.Equals(dr["autoRefreshInterval"]) ? 0 : Convert.ToInt32(dr["autoRefreshInterval"]);
            equipmentPoolManagerConfig.SqlLimit = DBNull.Value.Equals(dr["sqlLimit"]) ? 0 : Convert.ToInt32(dr["sqlLimit"]);
            equipmentPoolManagerConfig.WebServiceLimit = DBNull.Value.Equals(dr["webServiceLimit"]) ? 0 : Convert.ToInt32(dr["webServiceLimit"]);
            equipmentPoolManagerConfig.RtTimeStatus = DBNull.Value.Equals(dr["rtTimeStatus"]) ? 0 : Convert.ToInt32(dr["rtTimeStatus"]);
            equipmentPoolManagerConfig.RtTimeout = DBNull.Value.Equals(dr["rtTimeout"]) ? 0 : Convert.ToInt32(dr["rtTimeout"]);
            equipmentPoolManagerConfig.BinaryOrAscii = DBNull.Value.Equals(dr["binaryOrAscii"]) ? 0 : Convert.ToInt32(dr["binaryOrAscii"]);
            equipmentPoolManagerConfig.AutomaticallyCalculateDistanceComtrade = !DBNull.Value.Equals(dr["automaticallyCalculateDistanceComtrade"]) && Convert.ToBoolean(dr["automaticallyCalculateDistanceComtrade"]);
        }

        private static void LoadCommand(Domain.Model.EquipmentPoolManagerConfig equipmentPoolManagerConfig, NpgsqlCommand npgsqlCommand)
        {
            npgsqlCommand.Parameters.AddWithValue("@id", equipmentPoolManagerConfig.Id);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolComtradeTime", equipmentPoolManagerConfig.AutoPollingComtradeTime);
            npgsqlCommand.Parameters.AddWithValue("@manualComtradeTime", equipmentPoolManagerConfig.ManualComtradeTime);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolFault", equipmentPoolManagerConfig.AutoPollingFaultEnabled);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolDisturbance", equipmentPoolManagerConfig.AutoPollingDisturbanceEnabled);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolTravelingWave", equipmentPoolManagerConfig.AutoPollingTravelingWaveEnabled);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolSteadyState", equipmentPoolManagerConfig.AutoPollingSteadyStateEnabled);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolSequenceOfEvents", equipmentPoolManagerConfig.AutoPollingSequenceOfEventsEnabled);
            npgsqlCommand.Parameters.AddWithValue("@startAutoPoolOnInit", equipmentPoolManagerConfig.StartAutoPollingOnInitEnabled);
            npgsqlCommand.Parameters.AddWithValue("@comtradeDirectory", equipmentPoolManagerConfig.ComtradeDirectory);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolInterval", equipmentPoolManagerConfig.AutoPollingInterval);
            npgsqlCommand.Parameters.AddWithValue("@autoRefreshInterval", equipmentPoolManagerConfig.AutoRefrehInterval);
            npgsqlCommand.Parameters.AddWithValue("@sqlLimit", equipmentPoolManagerConfig.SqlLimit);
            npgsqlCommand.Parameters.AddWithValue("@webServiceLimit", equipmentPoolManagerConfig.WebServiceLimit);
            npgsqlCommand.Parameters.AddWithValue("@rtTimeStatus", equipmentPoolManagerConfig.RtTimeStatus);
            npgsqlCommand.Parameters.AddWithValue("@rtTimeout", equipmentPoolManagerConfig.RtTimeout);
            npgsqlCommand.Parameters.AddWithValue("@binaryOrAscii", equipmentPoolManagerConfig.BinaryOrAscii);
            npgsqlCommand.Parameters.AddWithValue("@automaticallyCalculateDistanceComtrade", equipmentPoolManagerConfig.AutomaticallyCalculateDistanceComtrade);
        }

        #region Methods

        /// <summary>
        /// Retrieves and creates a new EquipmentPoolManagerConfig.
        /// </summary>
        /// <returns>a new EquipmentPoolManagerConfig filled with the returned data</returns>
        public Domain.Model.EquipmentPoolManagerConfig GetConfig()
        {
            try
            {
                var equipmentPoolManagerConfig = new Domain.Model.EquipmentPoolManagerConfig();

                using (var connection = new Connection(connectionString))
                {
                    // LIMIT 1 with no ORDER BY returns an arbitrary row if several exist. Create
                    // deletes all rows before inserting, which keeps the table down to one row
                    // when it is the only writer.
                    var command = new NpgsqlCommand("SELECT * FROM \"EquipmentPoolManagerConfig\" LIMIT 1 ", connection.Conn);

                    using (var dr = command.ExecuteReader())
                    {
                        // When the table is empty, the method returns the new object untouched,
                        // with whatever defaults the model has. No exception is raised.
                        if (dr.Read())
                        {
                            LoadDataReader(equipmentPoolManagerConfig, dr);
                        }
                    }

                    command.Dispose();
                    return equipmentPoolManagerConfig;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error getting poll manager configuration.", e);
                throw;
            }
        }

        /// <summary>
        /// Creates a new EquipmentPoolManagerConfig on database.
        /// </summary>
        /// <param name="equipmentPoolManagerConfig">the EquipmentPoolManagerConfig to be created</param>
        public void Create(Domain.Model.EquipmentPoolManagerConfig equipmentPoolManagerConfig)
        {
            try
            {
                using (var connection = new Connection(connectionString))
                {
                    // A null argument does nothing, and the existing row is kept.
                    if (equipmentPoolManagerConfig != null)
                    {
                        // The delete and the insert are one transaction: if the insert fails, the
                        // stored configuration stays.
                        var transaction = connection.Conn.BeginTransaction();
                        var command = new NpgsqlCommand(
                                    @"DELETE FROM ""EquipmentPoolManagerConfig"" ", connection.Conn, transaction);

                        command.ExecuteNonQuery();
                        command.Dispose();

                        // The id column is not in the column list, so the database assigns it.
                        // RETURNING id sends that value back as the single scalar result.
                        command = new NpgsqlCommand(@"INSERT INTO ""EquipmentPoolManagerConfig"" (""autoPoolComtradeTime"", ""manualComtradeTime"", ""autoPoolFault"", ""autoPoolDisturbance"", ""autoPoolTravelingWave"", 
                        ""autoPoolSteadyState"", ""autoPoolSequenceOfEvents"", ""startAutoPoolOnInit"", ""comtradeDir"", ""autoPoolInterval"", ""autoRefreshInterval"", 
                        ""sqlLimit"", ""webServiceLimit"", ""rtTimeStatus"", ""rtTimeout"",""binaryOrAscii"",""automaticallyCalculateDistanceComtrade"") 
                        VALUES (@autoPoolComtradeTime, @manualComtradeTime, @autoPoolFault, @autoPoolDisturbance, @autoPoolTravelingWave, @autoPoolSteadyState, 
                        @autoPoolSequenceOfEvents, @startAutoPoolOnInit, @comtradeDirectory, @autoPoolInterval, @autoRefreshInterval, @sqlLimit, @webServiceLimit, 
                        @rtTimeStatus, @rtTimeout, @binaryOrAscii, @automaticallyCalculateDistanceComtrade) RETURNING id; ", connection.Conn, transaction);

                        LoadCommand(equipmentPoolManagerConfig, command);

                        // The generated key is written back onto the caller's object, so a later
                        // Update call with this object targets the new row.
                        equipmentPoolManagerConfig.Id = Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();
                        // Nothing is committed before this point, so the delete and the insert
                        // become visible together.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error creating poll manager configuration on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Updates a EquipmentPoolManagerConfig on database.
        /// </summary>
        /// <param name="equipmentPoolManagerConfig">the EquipmentPoolManagerConfig to be updated</param>
        public void Update(Domain.Model.EquipmentPoolManagerConfig equipmentPoolManagerConfig)
        {
            try
            {
                using (var connection = new Connection(connectionString))
                {
                    if (equipmentPoolManagerConfig != null)
                    {
                        // Only the row whose id equals the object's Id is changed. If the Id is 0,
                        // as it is after GetConfig read an empty table, or if it no longer exists,
                        // no row is updated and no error is raised.
                        var command = new NpgsqlCommand(@"UPDATE ""EquipmentPoolManagerConfig""
                        SET ""autoPoolComtradeTime"" = @autoPoolComtradeTime,
	                        ""manualComtradeTime"" = @manualComtradeTime, 
	                        ""autoPoolFault"" = @autoPoolFault, 
	                        ""autoPoolDisturbance"" = @autoPoolDisturbance, 
	                        ""autoPoolTravelingWave"" = @autoPoolTravelingWave, 
	                        ""autoPoolSteadyState"" = @autoPoolSteadyState, 
	                        ""autoPoolSequenceOfEvents"" = @autoPoolSequenceOfEvents, 
                            ""startAutoPoolOnInit"" = @startAutoPoolOnInit, 
	                        ""comtradeDir"" = @comtradeDirectory, 
	                        ""autoPoolInterval"" = @autoPoolInterval,
                            ""autoRefreshInterval"" = @autoRefreshInterval,
	                        ""sqlLimit"" = @sqlLimit, 
	                        ""webServiceLimit"" = @webServiceLimit,
                            ""rtTimeStatus"" = @rtTimeStatus,
                            ""rtTimeout"" = @rtTimeout,
                            ""binaryOrAscii"" = @binaryOrAscii,
                            ""automaticallyCalculateDistanceComtrade"" = @automaticallyCalculateDistanceComtrade
                        WHERE id = @id ", connection.Conn);

                        LoadCommand(equipmentPoolManagerConfig, command);

                        command.ExecuteNonQuery();
                        command.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike GetConfig and Create, this catch block logs the exception and does not
                // rethrow it, so the caller returns normally even when the update failed.
                Logger.ErrorException("Error updating poll manager configuration on database.", e);
            }
        }

        /// <summary>
        /// The configuration is addressed only through GetConfig. This method, GetList and Delete
        /// throw NotSupportedException on any call.
        /// </summary>
        public Domain.Model.EquipmentPoolManagerConfig Get(int id)
        {
            throw new NotSupportedException();
        }

        public List<Domain.Model.EquipmentPoolManagerConfig> GetList()
        {
            throw new NotSupportedException();
        }

        public void Delete(Domain.Model.EquipmentPoolManagerConfig equipmentPoolManagerConfig)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
