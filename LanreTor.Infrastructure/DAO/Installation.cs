/*
 * Maps rows of the PostgreSQL "Installation" table to domain Installation objects and back. It
 * reads by id, by equipment through a join with "Equipment", as a name-count existence check, or
 * all rows ordered by name, and it inserts, updates and deletes rows. Each public method opens its
 * own Connection from the stored connection string in a using block, runs a parameterized
 * NpgsqlCommand, and logs then rethrows any exception. LoadDataReader copies a row into an object
 * and LoadCommand copies an object into command parameters. Every domain Installation built here
 * receives the two repositories set through the setters, which are null if the setters were not
 * called first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    public class Installation : IInstallationRepository
    {
        #region Variables

        /// <summary>
        /// Static, so one logger serves every instance; writes log at debug level and every failure
        /// is logged at error level before being rethrown.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The database connection string
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Not set by the constructor; it stays null until SetEquipmentRepository is called and is
        /// passed into every domain Installation created by the read methods.
        /// </summary>
        private IEquipmentRepository equipmentRepository;
        private IContactInstallationRepository contactInstallationRepository;

        #endregion

        public Installation(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void SetEquipmentRepository(IEquipmentRepository equipmentRepository)
        {
            this.equipmentRepository = equipmentRepository;
        }

        public void SetContactInstallationRepository(IContactInstallationRepository contactInstallationRepository)
        {
            this.contactInstallationRepository = contactInstallationRepository;
        }

        public void LoadDataReader(Domain.Model.Installation installation, IDataRecord dr)
        {
            // Columns are read by name, so this works for both SELECT * and ins.* results; NULL
            // columns become 0 and an empty string instead of making Convert fail.
            installation.Id = DBNull.Value.Equals(dr["id"]) ? 0 : Convert.ToInt32(dr["id"]);
            installation.Name = DBNull.Value.Equals(dr["name"]) ? string.Empty : Convert.ToString(dr["name"]);
        }

        public void LoadCommand(Domain.Model.Installation installation, NpgsqlCommand npgsqlCommand)
        {
            npgsqlCommand.Parameters.AddWithValue("@id", installation.Id);
            npgsqlCommand.Parameters.AddWithValue("@name", installation.Name);
        }

        /// <summary>
        /// Retrieves and creates a new Installation by checking its id.
        /// </summary>
        /// <param name="id">the installation id to be searched</param>
        /// <returns>a new installation filled with the found installation by its id</returns>
        public Domain.Model.Installation Get(int id)
        {
            try
            {
                // The object is built before the query, so when no row matches, the caller still
                // gets an Installation, left as the domain constructor set it, rather than null.
                var installation = new Domain.Model.Installation(equipmentRepository, contactInstallationRepository);
                using (var connection = new Connection(connectionString))
                {
                    var command = new NpgsqlCommand("SELECT * FROM \"Installation\" WHERE id = @id ", connection.Conn);
                    command.Parameters.AddWithValue("@id", id);
                    using (var dr = command.ExecuteReader())
                    {
                        // Only the first row is read, since id is expected to identify a single
                        // row.
                        if (dr.Read())
                        {
                            LoadDataReader(installation, dr);
                        }
                    }
                    command.Dispose();
                    return installation;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error getting instalation from database.", e);
                throw;
            }
        }

        /// <summary>
        /// Checks if an installation name exists on database.
        /// </summary>
        /// <param name="name">the installation name to be searched</param>
        public bool InstallationExists(string name)
        {
            try
            {
                using (var connection = new Connection(connectionString))
                {
                    var command = new NpgsqlCommand("SELECT COUNT(*) FROM \"Installation\" WHERE name = @name ", connection.Conn);
                    command.Parameters.AddWithValue("@name", name);
                    // The COUNT(*) scalar is turned into text and parsed as an int. For example,
                    // two rows named "Main" give 2, so the method returns true; no rows give 0 and
                    // false.
                    var count = int.Parse(command.ExecuteScalar().ToString());
                    command.Dispose();
                    return count > 0;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error checking if the installation {name} exists.", e);
                throw;
            }
        }

        public Domain.Model.Installation GetInstallationByEquipment(int equipmentId)
        {
            try
            {
                var installation = new Domain.Model.Installation(equipmentRepository, contactInstallationRepository);
                using (var connection = new Connection(connectionString))
                {
                    // Because of the inner join, an equipment id with no row, or one whose
                    // installationId matches no installation, yields no row, and the empty object
                    // from above is returned.
                    var command = new NpgsqlCommand(@"SELECT ins.* 
                    FROM ""Installation"" ins
                    INNER JOIN ""Equipment"" eq ON ins.id = eq.""installationId""
                    WHERE eq.id = @id ", connection.Conn);

                    command.Parameters.AddWithValue("@id", equipmentId);
                    using (var dr = command.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            LoadDataReader(installation, dr);
                        }
                    }
                    command.Dispose();
                    return installation;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting installation by equipment ID {equipmentId}.", e);
                throw;
            }
        }

        public void Create(Domain.Model.Installation installation)
        {
            try
            {
                using (var connection = new Connection(connectionString))
                {
                    // A null argument is only logged at debug level and skipped without an
                    // exception, although a connection has already been opened.
                    if (installation != null)
                    {
                        // RETURNING id makes the database-generated key the scalar result. For
                        // example, if the database assigns 42, ExecuteScalar gives 42, its text
                        // "42" is parsed, and the caller's object ends up with Id 42.
                        var command = new NpgsqlCommand(@"INSERT INTO ""Installation"" (name) VALUES (@name) RETURNING id; ", connection.Conn);
                        LoadCommand(installation, command);

                        var id = command.ExecuteScalar().ToString();

                        command.Dispose();

                        installation.Id = int.Parse(id);
                        Logger.Debug("Installation - " + installation.Name + " - added.");
                    }
                    else
                        Logger.Debug("_installation == null");
                }
            }
            catch (Exception e)
            {
                // The argument may be null here, so the log message falls back to an empty name.
                var name = installation != null ? installation.Name : string.Empty;
                Logger.ErrorException($"Error creating the installation {name} on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Updates an Installation on database
        /// </summary>
        /// <param name="installation">the Installation to be updated</param>
        public void Update(Domain.Model.Installation installation)
        {
            try
            {
                using (var connection = new Connection(connectionString))
                {
                    if (installation != null)
                    {
                        // Rows are matched by Id only. If no row has that id, zero rows change and
                        // no error is raised, because the affected count is not checked.
                        var command = new NpgsqlCommand(@"UPDATE ""Installation"" SET name = @name WHERE id = @id ", connection.Conn);

                        LoadCommand(installation, command);

                        command.ExecuteNonQuery();
                        command.Dispose();

                        Logger.Debug("Installation - " + installation.Name + " - updated.");
                    }
                    else
                        Logger.Debug("_installation == null");
                }
            }
            catch (Exception e)
            {
                var name = installation != null ? installation.Name : string.Empty;
                Logger.ErrorException($"Error updating the installation {name} on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Deletes a Installation.
        /// </summary>
        /// <param name="installation">the Installation to be deleted</param>
        public void Delete(Domain.Model.Installation installation)
        {
            try
            {
                using (var connection = new Connection(connectionString))
                {
                    if (installation != null)
                    {
                        // Only Id decides which row is removed; Name is used just for the debug
                        // message below.
                        var command = new NpgsqlCommand(@"DELETE FROM ""Installation"" WHERE id = @id ", connection.Conn);

                        LoadCommand(installation, command);

                        command.ExecuteNonQuery();
                        command.Dispose();

                        Logger.Debug("Installation - " + installation.Name + " - deleted.");
                    }
                    else
                        Logger.Debug("_installation == null");
                }
            }
            catch (Exception e)
            {
                var name = installation != null ? installation.Name : string.Empty;
                Logger.ErrorException($"Error deleting the installation {name} on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Retrieves all Installations by converting to a list.
        /// </summary>
        /// <returns>a list of installations</returns>
        public List<Domain.Model.Installation> GetList()
        {
            try
            {
                var installations = new List<Domain.Model.Installation>();

                using (var connection = new Connection(connectionString))
                {
                    // Each row gets its own domain object with the shared repositories, and rows
                    // come back sorted by name; an empty table yields an empty list, not null.
                    var command = new NpgsqlCommand("SELECT * FROM \"Installation\" ORDER BY name ", connection.Conn);

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var installation = new Domain.Model.Installation(equipmentRepository, contactInstallationRepository);
                            LoadDataReader(installation, dr);
                            installations.Add(installation);
                        }
                    }

                    command.Dispose();
                    return installations;
                }
            }
            catch (Exception e)
            {
                // A bare throw rethrows the original exception with its stack trace after logging,
                // so callers see the real database error.
                Logger.ErrorException("Error getting a list of installation on database.", e);
                throw;
            }
        }
    }
}
