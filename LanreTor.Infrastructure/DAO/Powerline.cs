/*
 * Maps power lines between two pieces of equipment, the A and B ends, to and from the PostgreSQL
 * "Powerline" table. Each row has, for both ends, an equipment id, a terminal and a current
 * circuit name, along with lengths, section factors and a threshold. Reading methods build a
 * Domain.Model.Powerline with the three injected repositories and fill it through LoadDataReader,
 * which also looks up the installation at each end. Writing methods fill parameters through
 * LoadCommand. Several queries search both orientations, A to B and B to A, so callers can find a
 * line whichever end they start from.
 */
using Npgsql;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    public class Powerline : IPowerlineRepository
    {
        /// <summary>
        /// These three repositories are passed into every Powerline domain object that this class
        /// builds. The installation repository is also called directly while each row is mapped.
        /// </summary>
        private readonly IInstallationRepository installationRepository;
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IAdvancedPowerLineParametersRepository advancedPowerLineParametersRepository;

        private readonly string connectionString;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keeps the collaborators and the connection string. No connection is opened until a
        /// method runs.
        /// </summary>
        public Powerline(IEquipmentRepository equipmentRepository, IInstallationRepository installationRepository, 
                            IAdvancedPowerLineParametersRepository advancedPowerLineParametersRepository, string connectionString)
        {
            this.connectionString = connectionString;
            this.equipmentRepository = equipmentRepository;
            this.installationRepository = installationRepository;
            this.advancedPowerLineParametersRepository = advancedPowerLineParametersRepository;
        }

        /// <summary>
        /// Maps one row and turns NULL into 0 or an empty string. Lengths, section factors and the
        /// threshold are read as decimal.
        /// </summary>
        private void LoadDataReader(Domain.Model.Powerline powerline, IDataRecord dr)
        {
            powerline.Id = dr["id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["id"]);
            powerline.EquipmentAId = dr["equipmentAId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["equipmentAId"]);
            powerline.EquipmentBId = dr["equipmentBId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["equipmentBId"]);
            // For each row mapped, these are two extra repository calls, made while the calling
            // method's data reader is still open. If an equipment id is 0 because its column was
            // NULL, the lookup is made with 0.
            powerline.InstallationA = installationRepository.GetInstallationByEquipment(powerline.EquipmentAId);
            powerline.InstallationB = installationRepository.GetInstallationByEquipment(powerline.EquipmentBId);
            powerline.LineName = dr["lineName"] == DBNull.Value ? string.Empty : Convert.ToString(dr["lineName"]);
            powerline.Length = dr["length"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["length"]);
            powerline.LengthSectionA = dr["lengthSectionA"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["lengthSectionA"]);
            powerline.KSectionA = dr["kSectionA"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["kSectionA"]);
            powerline.LengthSectionB = dr["lengthSectionB"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["lengthSectionB"]);
            powerline.KSectionB = dr["kSectionB"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["kSectionB"]);
            powerline.Threshold = dr["threshold"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["threshold"]);
            powerline.TerminalA = dr["terminalA"] == DBNull.Value ? string.Empty : Convert.ToString(dr["terminalA"]);
            powerline.TerminalB = dr["terminalB"] == DBNull.Value ? string.Empty : Convert.ToString(dr["terminalB"]);
            powerline.CurrentCircuitNameA = dr["currentCircuitNameA"] == DBNull.Value ? string.Empty : Convert.ToString(dr["currentCircuitNameA"]);
            powerline.CurrentCircuitNameB = dr["currentCircuitNameB"] == DBNull.Value ? string.Empty : Convert.ToString(dr["currentCircuitNameB"]);
        }

        public void LoadCommand(Domain.Model.Powerline powerline, NpgsqlCommand npgsqlCommand)
        {
            npgsqlCommand.Parameters.AddWithValue("@id", powerline.Id);
            npgsqlCommand.Parameters.AddWithValue("@equipmentAId", powerline.EquipmentAId);
            npgsqlCommand.Parameters.AddWithValue("@equipmentBId", powerline.EquipmentBId);
            npgsqlCommand.Parameters.AddWithValue("@lineName", powerline.LineName);
            npgsqlCommand.Parameters.AddWithValue("@length", powerline.Length);
            npgsqlCommand.Parameters.AddWithValue("@lengthSectionA", powerline.LengthSectionA);
            npgsqlCommand.Parameters.AddWithValue("@kSectionA", powerline.KSectionA);
            npgsqlCommand.Parameters.AddWithValue("@lengthSectionB", powerline.LengthSectionB);
            npgsqlCommand.Parameters.AddWithValue("@kSectionB", powerline.KSectionB);
            npgsqlCommand.Parameters.AddWithValue("@threshold", powerline.Threshold);
            npgsqlCommand.Parameters.AddWithValue("@terminalA", powerline.TerminalA);
            npgsqlCommand.Parameters.AddWithValue("@terminalB", powerline.TerminalB);
            npgsqlCommand.Parameters.AddWithValue("@currentCircuitNameA", powerline.CurrentCircuitNameA);
            npgsqlCommand.Parameters.AddWithValue("@currentCircuitNameB", powerline.CurrentCircuitNameB);
        }

        /// <summary>
        /// Returns the line with the given id. When no row matches, the object built beforehand is
        /// discarded and null is returned.
        /// </summary>
        public Domain.Model.Powerline Get(int id)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Powerline"" WHERE id = @id ", c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@id", id);
                    Domain.Model.Powerline powerline = new Domain.Model.Powerline(equipmentRepository, installationRepository, advancedPowerLineParametersRepository);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            LoadDataReader(powerline, dr);
                        }
                        else
                        {
                            powerline = null;
                        }
                    }
                    npgsqlCommand.Dispose();
                    return powerline;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting the powerline ID {id} from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads every line, ordered by the A-side equipment id. Each row costs two installation
        /// lookups in LoadDataReader, so the work grows with the table size.
        /// </summary>
        public List<Domain.Model.Powerline> GetList()
        {
            try
            {
                List<Domain.Model.Powerline> powerlineList = new List<Domain.Model.Powerline>();
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Powerline"" ORDER BY ""equipmentAId""", c.Conn);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Powerline powerline = new Domain.Model.Powerline(equipmentRepository, installationRepository, advancedPowerLineParametersRepository);
                            LoadDataReader(powerline, dr);
                            powerlineList.Add(powerline);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return powerlineList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting Powerlines from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// A null argument does nothing. The database assigns the id, and RETURNING id sends it
        /// back.
        /// </summary>
        public void Create(Domain.Model.Powerline powerline)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    if (powerline != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"INSERT INTO ""Powerline"" (
                            ""equipmentAId"", ""equipmentBId"", ""lineName"", length, ""lengthSectionA"", ""kSectionA"", 
                            ""lengthSectionB"", ""kSectionB"", threshold, ""terminalA"", ""terminalB"", 
                            ""currentCircuitNameA"", ""currentCircuitNameB"") VALUES (
                            @equipmentAId, @equipmentBId, @lineName, @length, @lengthSectionA, @kSectionA, 
                            @lengthSectionB, @kSectionB, @threshold, @terminalA, @terminalB, 
                            @currentCircuitNameA, @currentCircuitNameB) RETURNING id; ", c.Conn);
                        LoadCommand(powerline, npgsqlCommand);
                        string addId = npgsqlCommand.ExecuteScalar().ToString();
                        npgsqlCommand.Dispose();
                        // The new key is stored on the caller's object so it can be used for
                        // Update or Delete afterwards.
                        powerline.Id = int.Parse(addId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch block guards against a null argument when it builds the log message,
                // and then it rethrows.
                string line = powerline != null ? powerline.LineName : string.Empty;
                Logger.ErrorException($"Error creating the powerline '{line}' on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Overwrites every column of the row whose id equals powerline.Id. A missing id updates
        /// nothing without raising an error. A null argument does nothing.
        /// </summary>
        public void Update(Domain.Model.Powerline powerline)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    if (powerline != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"UPDATE ""Powerline"" 
                        SET ""equipmentAId"" = @equipmentAId, ""equipmentBId"" = @equipmentBId, ""lineName"" = @lineName,
                        length = @length, ""lengthSectionA"" = @lengthSectionA, ""kSectionA"" = @kSectionA, ""lengthSectionB"" = @lengthSectionB, 
                        ""kSectionB"" = @kSectionB, threshold = @threshold, 
                        ""terminalA"" = @terminalA, ""terminalB"" = @terminalB, ""currentCircuitNameA"" = @currentCircuitNameA, 
                        ""currentCircuitNameB"" = @currentCircuitNameB WHERE id = @id ", c.Conn);
                        LoadCommand(powerline, npgsqlCommand);
                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                string id = powerline != null ? powerline.Id.ToString() : string.Empty;
                Logger.ErrorException($"Error updating the powerline ID '{id}' on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Removes only the row with the object's id. No other table is changed by this method.
        /// </summary>
        public void Delete(Domain.Model.Powerline powerline)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    if (powerline != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"DELETE FROM ""Powerline"" WHERE id = @id ", c.Conn);
                        npgsqlCommand.Parameters.AddWithValue("@id", powerline.Id);
                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                string id = powerline != null ? powerline.Id.ToString() : string.Empty;
                Logger.ErrorException($"Error deleting the powerline ID '{id}' on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// True when a line joins the two devices in either orientation: a row with A=3, B=8 is
        /// found both for (3, 8) and for (8, 3). Terminals and circuit names are not compared here.
        /// </summary>
        public bool VerifyIfPowerlineExists(int deviceAId, int deviceBId)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Powerline"" 
                    WHERE (""equipmentAId"" = @deviceAId AND ""equipmentBId"" = @deviceBId) 
                        OR (""equipmentAId"" = @deviceBId AND ""equipmentBId"" = @deviceAId) ", c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@deviceAId", deviceAId);
                    npgsqlCommand.Parameters.AddWithValue("@deviceBId", deviceBId);
                    // ExecuteScalar returns null when the query yields no rows, and otherwise
                    // returns the first column of the first row, so a non-null result means at
                    // least one match.
                    bool exists = npgsqlCommand.ExecuteScalar() != null;
                    npgsqlCommand.Dispose();
                    return exists;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error verifying if powerline exists.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every line that already uses either end of the proposed line, where an end is a
        /// device, terminal and circuit name together, on either side of the stored row. For
        /// example, with end A given as (3, "T1", "C1"), a stored row whose B side is equipment 3,
        /// terminal "T1" and circuit "C1" is returned by the fourth clause. A match on one end is
        /// enough, so the result can hold lines that lead to other devices.
        /// </summary>
        public List<Domain.Model.Powerline> VerifyIfPowerlineExists(int deviceAId, string terminalA, string circuitNameA, int deviceBId, string terminalB, string circuitNameB)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Powerline"" 
                    WHERE (""equipmentAId"" = @deviceAId AND ""terminalA"" = @terminalA AND ""currentCircuitNameA"" = @circuitNameA) OR 
                          (""equipmentBId"" = @deviceBId AND ""terminalB"" = @terminalB AND ""currentCircuitNameB"" = @circuitNameB) OR 
                          (""equipmentAId"" = @deviceBId AND ""terminalA"" = @terminalB AND ""currentCircuitNameA"" = @circuitNameB) OR 
                          (""equipmentBId"" = @deviceAId AND ""terminalB"" = @terminalA AND ""currentCircuitNameB"" = @circuitNameA)", c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@deviceAId", deviceAId);
                    npgsqlCommand.Parameters.AddWithValue("@terminalA", terminalA);
                    npgsqlCommand.Parameters.AddWithValue("@circuitNameA", circuitNameA);
                    npgsqlCommand.Parameters.AddWithValue("@deviceBId", deviceBId);
                    npgsqlCommand.Parameters.AddWithValue("@terminalB", terminalB);
                    npgsqlCommand.Parameters.AddWithValue("@circuitNameB", circuitNameB);

                    List<Domain.Model.Powerline> powerlines = new List<Domain.Model.Powerline>();
                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Powerline powerline = new Domain.Model.Powerline(equipmentRepository, installationRepository, advancedPowerLineParametersRepository);
                            LoadDataReader(powerline, dr);
                            powerlines.Add(powerline);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return powerlines;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting a list of powerlines.", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Counts the lines whose A or B side uses either given device-and-terminal pair, without
        /// comparing circuit names. For example, with (5, "T1") and (7, "T2"), a row with A=9/"X"
        /// and B=5/"T1" is counted by the last clause. A row is counted once even when it matches
        /// several clauses.
        /// </summary>
        public int CountPowerline(int deviceAId, string terminalA, int deviceBId, string terminalB)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT COUNT(id) FROM ""Powerline"" 
                         WHERE (""equipmentAId"" = @deviceAId AND ""terminalA"" = @terminalA) OR (""equipmentBId"" = @deviceBId AND ""terminalB"" = @terminalB) 
                        OR (""equipmentAId"" = @deviceBId AND ""terminalA"" = @terminalB) OR (""equipmentBId"" = @deviceAId AND ""terminalB"" = @terminalA)", c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@deviceAId", deviceAId);
                    npgsqlCommand.Parameters.AddWithValue("@terminalA", terminalA);
                    npgsqlCommand.Parameters.AddWithValue("@deviceBId", deviceBId);
                    npgsqlCommand.Parameters.AddWithValue("@terminalB", terminalB);

                    // COUNT always returns exactly one row, so the scalar is never null and parses
                    // to an int, which is 0 when nothing matches.
                    int count = int.Parse(npgsqlCommand.ExecuteScalar().ToString());
                    npgsqlCommand.Dispose();
                    return count;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting the number of powerlines of the same devices and terminals.", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Despite its name, this checks the Powerline table only: it returns true when at least
        /// one line references the equipment at either end.
        /// </summary>
        public bool EquipmentExists(int equipmentId)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT COUNT(id) FROM ""Powerline"" WHERE ""equipmentAId"" = @equipmentId or ""equipmentBId"" = @equipmentId ", c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);
                    int result = int.Parse(npgsqlCommand.ExecuteScalar().ToString());
                    npgsqlCommand.Dispose();
                    return result > 0;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error checking the number of powerlines by equipment.", ex);
                throw;
            }
        }

        /// <summary>
        /// Searches only the A side. The shared helper returns the first matching row, or null.
        /// </summary>
        public Domain.Model.Powerline GetByEquipmentA(int id)
        {
            return GetByEquipment(@"SELECT * FROM ""Powerline"" WHERE ""equipmentAId"" = @id ", id);
        }

        /// <summary>
        /// The same lookup as GetByEquipmentA, but on the B side.
        /// </summary>
        public Domain.Model.Powerline GetByEquipmentB(int id)
        {
            return GetByEquipment(@"SELECT * FROM ""Powerline"" WHERE ""equipmentBId"" = @id ", id);
        }

        public Domain.Model.Powerline GetByEquipment(string text, int id)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(text, c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@id", id);
                    Domain.Model.Powerline powerline = new Domain.Model.Powerline(equipmentRepository, installationRepository, advancedPowerLineParametersRepository);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            LoadDataReader(powerline, dr);
                        }
                        else
                        {
                            powerline = null;
                        }
                    }
                    npgsqlCommand.Dispose();
                    return powerline;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting powerline by the equipment ID {id}.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns all lines whose A side has this equipment and terminal. The helper gives an
        /// empty list when none match.
        /// </summary>
        public List<Domain.Model.Powerline> GetByEquipmentAAndTerminalA(int equipmentId, string terminal)
        {
            return GetByEquipmentAndTerminal(@"SELECT * FROM ""Powerline"" WHERE ""equipmentAId"" = @id AND ""terminalA"" = @terminal", equipmentId, terminal);
        }

        /// <summary>
        /// The same lookup as GetByEquipmentAAndTerminalA, but on the B side.
        /// </summary>
        public List<Domain.Model.Powerline> GetByEquipmentBAndTerminalB(int equipmentId, string terminal)
        {
            return GetByEquipmentAndTerminal(@"SELECT * FROM ""Powerline"" WHERE ""equipmentBId"" = @id AND ""terminalB"" = @terminal", equipmentId, terminal);
        }

        private List<Domain.Model.Powerline> GetByEquipmentAndTerminal(string text, int id, string terminal)
        {
            try
            {
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(text, c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@id", id);
                    npgsqlCommand.Parameters.AddWithValue("@terminal", terminal);
                    List<Domain.Model.Powerline> powerlineList = new List<Domain.Model.Powerline>();

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                    {
                        while(dr.Read())
                        {
                            Domain.Model.Powerline powerline = new Domain.Model.Powerline(equipmentRepository, installationRepository, advancedPowerLineParametersRepository);
                            LoadDataReader(powerline, dr);
                            powerlineList.Add(powerline);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return powerlineList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting powerline by equipment ID {id} and terminal {terminal}.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every line that has the equipment at either end, ordered by the A-side equipment
        /// id. A line between the equipment and itself appears only once.
        /// </summary>
        public List<Domain.Model.Powerline> GetListByEquipmentId(int equipmentId)
        {
            try
            {
                List<Domain.Model.Powerline> powerlineList = new List<Domain.Model.Powerline>();
                using (Connection c = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Powerline"" WHERE ""equipmentAId"" = @equipmentId or ""equipmentBId"" = @equipmentId ORDER BY ""equipmentAId"" ", c.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@equipmentId", equipmentId);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Powerline powerline = new Domain.Model.Powerline(equipmentRepository, installationRepository, advancedPowerLineParametersRepository);
                            LoadDataReader(powerline, dr);
                            powerlineList.Add(powerline);
                        }
                    }
                    npgsqlCommand.Dispose();
                    return powerlineList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error getting list of powerline by equipment ID {equipmentId}.", ex);
                throw;
            }
        }
        
    }
}
