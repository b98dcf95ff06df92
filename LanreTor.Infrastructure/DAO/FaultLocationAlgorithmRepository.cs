/*
 * Reads and updates rows of the PostgreSQL FaultLocationAlgorithm table through Npgsql. Each
 * public method opens its own Connection wrapper, runs a parameterized command and maps result
 * rows into domain objects through LoadDataModel. Single-row lookups return an untouched new
 * object rather than null when nothing matches. The three named-algorithm getters all route
 * through GetByName. Every database error is logged and then rethrown, and Create and Delete throw
 * NotSupportedException.
 */
using Npgsql;
using NLog;
using LanreTor.Domain.Repository;
using System;
using System.Collections.Generic;
using System.Data;

namespace LanreTor.Infrastructure.DAO
{
    using Domain = LanreTor.Domain.Model;
    public partial class FaultLocationAlgorithmRepository : IFaultLocationAlgorithmRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These values are matched against the name column by GetByName, so they must equal the
        /// stored names exactly.
        /// </summary>
        public const string ADVANCED_ALGORITHM_NAME = "Advanced";
        public const string BASIC_ALGORITHM_NAME = "Basic";
        public const string TIMESTAMP_ALGORITHM_NAME = "Timestamp";
        /// <summary>
        /// The table name is wrapped in double quotes inside the SQL so PostgreSQL keeps its mixed
        /// case instead of folding it to lowercase.
        /// </summary>
        public const string TABLE_NAME = "FaultLocationAlgorithm";
        private readonly string connectionString;

        public FaultLocationAlgorithmRepository(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Database NULLs become 0 or an empty string, so a row with a NULL id reads the same as no
        /// row at all. The column names must exist in the result set or the record indexer throws.
        /// </summary>
        private void LoadDataModel(Domain.FaultLocationAlgorithm faultLocationAlgorithm, IDataRecord dataRecord)
        {
            faultLocationAlgorithm.Id = (DBNull.Value.Equals(dataRecord["id"])) ? 0 : Convert.ToInt32(dataRecord["id"]);
            faultLocationAlgorithm.Name = (DBNull.Value.Equals(dataRecord["name"])) ? "" : dataRecord["name"].ToString();
            faultLocationAlgorithm.TravelingWaveCoefficient = (DBNull.Value.Equals(dataRecord["travelingWaveCoefficient"])) ? 0 : Convert.ToDouble(dataRecord["travelingWaveCoefficient"]);
            faultLocationAlgorithm.WaveFormCoefficient = (DBNull.Value.Equals(dataRecord["waveFormCoefficient"])) ? 0 : Convert.ToDouble(dataRecord["waveFormCoefficient"]);
        }

        /// <summary>
        /// All four values are always added; each SQL statement decides which placeholders it
        /// actually references.
        /// </summary>
        private void LoadCommandParameters(Domain.FaultLocationAlgorithm faultLocationAlgorithm, NpgsqlCommand command)
        {
            command.Parameters.AddWithValue("@id", faultLocationAlgorithm.Id);
            command.Parameters.AddWithValue("@travelingWaveCoefficient", faultLocationAlgorithm.TravelingWaveCoefficient);
            command.Parameters.AddWithValue("@waveFormCoefficient", faultLocationAlgorithm.WaveFormCoefficient);
            command.Parameters.AddWithValue("@name", faultLocationAlgorithm.Name);
        }

        /// <summary>
        /// Only the first row is read, and the query has no ORDER BY, so if two rows share a name
        /// either one may be returned. With no match the result is the object exactly as
        /// constructed.
        /// </summary>
        private Domain.FaultLocationAlgorithm GetByName(string name)
        {
            Domain.FaultLocationAlgorithm faultLocationAlgorithm = new Domain.FaultLocationAlgorithm();

            string commandText = $@"SELECT * FROM ""{TABLE_NAME}"" WHERE name = @name ";

            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand command = new NpgsqlCommand(commandText, connection.Conn);

                    command.Parameters.AddWithValue("@name", name);

                    // The reader is disposed before the command and the connection, because the
                    // command cannot be released while a reader is still open on it.
                    using (NpgsqlDataReader dataReader = command.ExecuteReader())
                        if (dataReader.Read())
                            LoadDataModel(faultLocationAlgorithm, dataReader);

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Using throw; instead of throw ex; keeps the original stack trace after the error
                // is logged.
                Logger.ErrorException($"Error while retrieving a record from {TABLE_NAME} table.", ex);
                throw;
            }

            return faultLocationAlgorithm;
        }

        /// <summary>
        /// This uses the same pattern as GetByName but filters on id; an unknown id returns an
        /// unmodified new object.
        /// </summary>
        public Domain.FaultLocationAlgorithm Get(int id)
        {
            Domain.FaultLocationAlgorithm faultLocationAlgorithm = new Domain.FaultLocationAlgorithm();

            string commandText = $@"SELECT * FROM ""{TABLE_NAME}"" WHERE id = @id ";

            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand command = new NpgsqlCommand(commandText, connection.Conn);

                    command.Parameters.AddWithValue("@id", id);

                    using (NpgsqlDataReader dataReader = command.ExecuteReader())
                        if (dataReader.Read())
                            LoadDataModel(faultLocationAlgorithm, dataReader);

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while retrieving a record from {TABLE_NAME} table.", ex);
                throw;
            }

            return faultLocationAlgorithm;
        }

        /// <summary>
        /// Results are sorted by name, and an empty table yields an empty list rather than null.
        /// </summary>
        public List<Domain.FaultLocationAlgorithm> GetList()
        {
            string commandText = $@"SELECT * FROM ""{TABLE_NAME}"" ORDER BY name";

            List<Domain.FaultLocationAlgorithm> faultLocationAlgorithmList = new List<Domain.FaultLocationAlgorithm>();

            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand command = new NpgsqlCommand(commandText, connection.Conn);

                    using (NpgsqlDataReader dataReader = command.ExecuteReader())

                        while (dataReader.Read())
                        {
                            // A fresh instance is made for each row so that the list entries never
                            // share state.
                            Domain.FaultLocationAlgorithm faultLocationAlgorithm = new Domain.FaultLocationAlgorithm();
                            LoadDataModel(faultLocationAlgorithm, dataReader);
                            faultLocationAlgorithmList.Add(faultLocationAlgorithm);
                        }

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while retrieving records from {TABLE_NAME} table.", ex);
                throw;
            }

            return faultLocationAlgorithmList;
        }

        /// <summary>
        /// Only the two coefficients are written, so id and name stay unchanged. A null argument
        /// does nothing and logs nothing. The affected row count is not checked, which means the
        /// debug line is written even when no row matched.
        /// </summary>
        public void Update(Domain.FaultLocationAlgorithm faultLocationAlgorithm)
        {
            // Here the table name is written literally instead of using TABLE_NAME, so changing
            // that constant does not change this statement.
            string commandText = @"UPDATE ""FaultLocationAlgorithm"" 
                        SET ""travelingWaveCoefficient"" = @travelingWaveCoefficient, ""waveFormCoefficient"" = @waveFormCoefficient
                        WHERE id = @Id ";

            try
            {
                if (faultLocationAlgorithm != null)
                {
                    using (Connection connection = new Connection(connectionString))
                    {
                        NpgsqlCommand command = new NpgsqlCommand(commandText, connection.Conn);
                        LoadCommandParameters(faultLocationAlgorithm, command);
                        command.ExecuteNonQuery();
                        command.Dispose();
                        Logger.Debug($"A fault location record (ID = {faultLocationAlgorithm.Id}) has been updated.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error while updating a record in {TABLE_NAME} table.", ex);
                throw;
            }
        }

        public Domain.FaultLocationAlgorithm GetAdvancedAlgorithm()
        {
            return GetByName(ADVANCED_ALGORITHM_NAME);
        }

        public Domain.FaultLocationAlgorithm GetBasicAlgorithm()
        {
            return GetByName(BASIC_ALGORITHM_NAME);
        }

        public Domain.FaultLocationAlgorithm GetTimestampAlgorithm()
        {
            return GetByName(TIMESTAMP_ALGORITHM_NAME);
        }

        /// <summary>
        /// Creating and deleting are refused, so rows in this table can only be read and have their
        /// coefficients updated through this class.
        /// </summary>
        public void Create(Domain.FaultLocationAlgorithm faultLocationAlgorithm)
        {
            throw new NotSupportedException();
        }

        public void Delete(Domain.FaultLocationAlgorithm faultLocationAlgorithm)
        {
            throw new NotSupportedException();
        }
    }
}
