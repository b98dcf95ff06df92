/*
 * Stores rows of the PostgreSQL "Equipment" table and keeps one process-wide list of loaded
 * equipment objects that all read paths share. List reads query the database first, then
 * PopulateCacheList swaps each new object for any cached object with the same Id, and CloneList
 * returns a fresh list holding those same objects. Get checks the cached list before querying,
 * Create adds the newly inserted object, and both Delete overloads take objects out.
 * SetInstallationRepository must be called before any read, because every loaded row asks that
 * repository for its installation.
 */
using NLog;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    /// <summary>
    /// Implements IEquipmentRepository over Npgsql; each database method opens its own Connection
    /// in a using block, so no connection is kept between calls.
    /// </summary>
    public class Equipment : IEquipmentRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance of this class shares one cached list. It is only read or
        /// changed while holding mutex, and AddEquipmentInCache, its only writer of new items,
        /// keeps at most one object per Id and only Ids above 0.
        /// </summary>
        private static List<Domain.Model.Equipment.Equipment> Equipments = new List<Domain.Model.Equipment.Equipment>();
        /// <summary>
        /// Guards Equipments across threads. A Mutex can be acquired again by the thread that
        /// already owns it, which lets PopulateCacheList call AddEquipmentInCache while holding it;
        /// each WaitOne must be matched by exactly one ReleaseMutex on the same thread.
        /// </summary>
        private static Mutex mutex = new Mutex();
        /// <summary>
        /// Not set by the constructor; it stays null until SetInstallationRepository runs, and it
        /// is used by LoadDataReader and passed into every Equipment built here.
        /// </summary>
        private IInstallationRepository installationRepository;
        /// <summary>
        /// Handed to the constructor of every Equipment object this class builds.
        /// </summary>
        private IComtradeRepository comtradeRepository;
        private readonly String connectionString;

        /// <summary>
        /// Takes the repository given to loaded equipment and the connection string each method
        /// uses to open its own Connection; the installation repository is supplied afterwards.
        /// </summary>
        public Equipment(IComtradeRepository comtradeRepository, String connectionString)
        {
            this.connectionString = connectionString;
            this.comtradeRepository = comtradeRepository;
        }

        /// <summary>
        /// Lets the installation repository be set after construction; it must run before any
        /// loading method, because LoadDataReader calls it for every row.
        /// </summary>
        public void SetInstallationRepository(IInstallationRepository installationRepository)
        {
            this.installationRepository = installationRepository;
        }

        #region .: Load :.

        /// <summary>
        /// Carrega o DataReader para o objeto Equipment.
        /// </summary>
        /// <param name="equipment">Objeto Equipment.</param>
        /// <param name="dr">DataReader.</param>
        private void LoadDataReader(Domain.Model.Equipment.Equipment equipment, IDataRecord dr)
        {
            // Each column maps NULL to a default: 0 for ids, an empty string for text, false for
            // the two flags. An all-NULL row would give Id 0, empty strings, DeviceModel "RPV" and
            // both flags false.
            equipment.Id = DBNull.Value.Equals(dr["id"]) ? 0 : Convert.ToInt32(dr["id"]);
            equipment.HostOrIp = DBNull.Value.Equals(dr["ip"]) ? string.Empty : Convert.ToString(dr["ip"]);
            // A NULL model reads as "RPV", which matches the RPV queries below that select rows
            // where model is NULL or equals 'RPV'.
            equipment.DeviceModel = DBNull.Value.Equals(dr["model"]) ? "RPV" : Convert.ToString(dr["model"]);
            equipment.WebUser = DBNull.Value.Equals(dr["webUser"]) ? string.Empty : Convert.ToString(dr["webUser"]);
            equipment.WebPassword = DBNull.Value.Equals(dr["webPassword"]) ? string.Empty : Convert.ToString(dr["webPassword"]);
            equipment.Name = DBNull.Value.Equals(dr["name"]) ? string.Empty : Convert.ToString(dr["name"]);
            equipment.Location = DBNull.Value.Equals(dr["location"]) ? string.Empty : Convert.ToString(dr["location"]);
            equipment.Owner = DBNull.Value.Equals(dr["owner"]) ? string.Empty : Convert.ToString(dr["owner"]);
            // The && short-circuits, so Convert.ToBoolean only runs when the column is not NULL.
            equipment.AutoPollingEnabled = !DBNull.Value.Equals(dr["autoPoolEnabled"]) && Convert.ToBoolean(dr["autoPoolEnabled"]);
            equipment.AutoRefreshEnabled = !DBNull.Value.Equals(dr["autoRefreshEnabled"]) && Convert.ToBoolean(dr["autoRefreshEnabled"]);
            equipment.InstallationId = DBNull.Value.Equals(dr["installationId"]) ? 0 : Convert.ToInt32(dr["installationId"]);

            // One extra repository lookup per row, keyed by the Id set above, so Id must be loaded
            // first; with no installation repository set, this line throws NullReferenceException.
            equipment.Installation = installationRepository.GetInstallationByEquipment(equipment.Id);
            // Called only after every field and Installation have been filled.
            equipment.SetConfiguration();
        }

        /// <summary>
        /// Carrega o Command para o objeto Equipment.
        /// </summary>
        /// <param name="equipment">Objeto Equipment.</param>
        /// <param name="npgsqlCommand">Command.</param>
        private void LoadCommand(Domain.Model.Equipment.Equipment equipment, NpgsqlCommand npgsqlCommand)
        {
            // Fills every parameter Create and Update use, @id included; each name must match a
            // placeholder in their SQL text.
            npgsqlCommand.Parameters.AddWithValue("@id", equipment.Id);
            npgsqlCommand.Parameters.AddWithValue("@ip", equipment.HostOrIp);
            npgsqlCommand.Parameters.AddWithValue("@model", equipment.DeviceModel);
            npgsqlCommand.Parameters.AddWithValue("@webUser", equipment.WebUser);
            npgsqlCommand.Parameters.AddWithValue("@name", equipment.Name);
            npgsqlCommand.Parameters.AddWithValue("@installationId", equipment.InstallationId);
            npgsqlCommand.Parameters.AddWithValue("@location", equipment.Location);
            npgsqlCommand.Parameters.AddWithValue("@webPassword", equipment.WebPassword);
            npgsqlCommand.Parameters.AddWithValue("@autoPoolEnabled", equipment.AutoPollingEnabled);
            npgsqlCommand.Parameters.AddWithValue("@owner", equipment.Owner);
            npgsqlCommand.Parameters.AddWithValue("@autoRefreshEnabled", equipment.AutoRefreshEnabled);

        }
        #endregion

        /// <summary>
        /// Select pelo id da tabela Equipment.
        /// </summary>
        /// <param name="id">Id da Equipment selecionada.</param>
        /// <returns>Equipment encontrado.</returns>
        public Domain.Model.Equipment.Equipment Get(Int32 id)
        {
            mutex.WaitOne();
            // Cache lookup first; the mutex is released before the database call, so other threads
            // are not blocked while the query runs.
            Domain.Model.Equipment.Equipment result = Equipments.FirstOrDefault(u => u.Id == id);
            mutex.ReleaseMutex();

            if (result == null)
            {
                // Cache miss: read the row directly. A null result means no row has this id, and
                // null is returned without caching anything.
                result = GetFromDatabase(id);

                if (result != null)
                {
                    // If another thread cached the same id between the lookup and here,
                    // AddEquipmentInCache skips the add and this call returns its own object
                    // rather than the cached one.
                    AddEquipmentInCache(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the object only when no cached object has its Id and its Id is above 0, so unsaved
        /// objects with Id 0 are never cached.
        /// </summary>
        private void AddEquipmentInCache(Domain.Model.Equipment.Equipment equipment)
        {
            mutex.WaitOne();
            if (Equipments.FirstOrDefault(u => u.Id == equipment.Id) == null && equipment != null && equipment.Id > 0)
            {
                Equipments.Add(equipment);
            }
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Removes the first cached element that List.Remove judges equal to the given object;
        /// nothing changes if none matches.
        /// </summary>
        private void DeleteEquipmentFromCache(Domain.Model.Equipment.Equipment equipment)
        {
            mutex.WaitOne();
            Equipments.Remove(equipment);
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Reads one row by id into a new Equipment without touching the cache, or returns null
        /// when no row matches. Exceptions are logged and rethrown with throw, so callers still get
        /// the original failure.
        /// </summary>
        public Domain.Model.Equipment.Equipment GetFromDatabase(Int32 id)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Equipment\" WHERE id = @id ORDER BY name ", connection.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@id", id);
                    var equipament = new Domain.Model.Equipment.Equipment(comtradeRepository, installationRepository);

                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        // Read is called once, so at most one row is loaded.
                        if (dr.Read())
                        {
                            LoadDataReader(equipament, dr);
                        }
                        else
                        {
                            // No row: the prepared object is dropped so the caller receives null.
                            equipament = null;
                        }
                    }

                    npgsqlCommand.Dispose();
                    return equipament;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting device from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Always queries the whole table, then merges with the cache and copies the list; rows
        /// absent from the database are absent from the result, but this path never removes
        /// anything from the cache.
        /// </summary>
        public List<Domain.Model.Equipment.Equipment> GetList()
        {
            List<Domain.Model.Equipment.Equipment> equipmentListOld = GetListFromDatabase();

            // For an Id already cached, the object just read is discarded and the cached one is
            // returned, so the cached object's field values win over the values just read.
            List<Domain.Model.Equipment.Equipment> equipmentList = PopulateCacheList(equipmentListOld);

            // The returned list is new, but its elements are the shared cached objects, so
            // changing an element changes what every other caller of this class sees.
            return CloneList(equipmentList);
        }

        /// <summary>
        /// Same flow as GetList, limited to rows whose model is NULL or 'RPV'.
        /// </summary>
        public List<Domain.Model.Equipment.Equipment> GetRPVList()
        {
            List<Domain.Model.Equipment.Equipment> equipmentListOld = GetRPVListFromDatabase();

            List<Domain.Model.Equipment.Equipment> equipmentList = PopulateCacheList(equipmentListOld);

            return CloneList(equipmentList);
        }

        /// <summary>
        /// Holds the mutex for the whole loop, so one list's lookups and inserts are not
        /// interleaved with other threads. Example: loaded ids [3, 5] with 5 already cached gives
        /// [new 3, cached 5], and 3 is cached from then on.
        /// </summary>
        private List<Domain.Model.Equipment.Equipment> PopulateCacheList(List<Domain.Model.Equipment.Equipment> equipmentList)
        {
            List<Domain.Model.Equipment.Equipment> result = new List<Domain.Model.Equipment.Equipment>();
            mutex.WaitOne();

            foreach (var equipment in equipmentList.ToList())
            {
                Domain.Model.Equipment.Equipment cachedData = Equipments.FirstOrDefault(u => u.Id == equipment.Id);

                if (cachedData == null)
                {
                    // Re-enters the mutex this thread already owns; the Id > 0 rule there still
                    // applies, so an object with Id 0 is returned but not cached.
                    AddEquipmentInCache(equipment);
                    result.Add(equipment);
                }
                else
                {
                    result.Add(cachedData);
                }
            }

            mutex.ReleaseMutex();
            return result;
        }


        /// <summary>
        /// Copies references into a new list under the mutex; callers can add or remove items in
        /// the result without affecting the cache or the input list.
        /// </summary>
        private List<Domain.Model.Equipment.Equipment> CloneList(List<Domain.Model.Equipment.Equipment> equipmentListOld)
        {
            List<Domain.Model.Equipment.Equipment> equipmentList = new List<Domain.Model.Equipment.Equipment>();
            mutex.WaitOne();

            foreach (var equipment in equipmentListOld.ToList())
            {
                equipmentList.Add(equipment);
            }

            mutex.ReleaseMutex();

            return equipmentList;
        }

        /// <summary>
        /// Loads every row sorted by name, one Equipment per row, with no cache involvement; each
        /// row also costs an installation lookup in LoadDataReader.
        /// </summary>
        public List<Domain.Model.Equipment.Equipment> GetListFromDatabase()
        {
            try
            {
                List<Domain.Model.Equipment.Equipment> equipamentList = new List<Domain.Model.Equipment.Equipment>();
                using (Connection conn = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Equipment\" ORDER BY name ", conn.Conn);

                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Equipment.Equipment equipament = new Domain.Model.Equipment.Equipment(comtradeRepository, installationRepository);

                            LoadDataReader(equipament, dr);
                            equipamentList.Add(equipament);
                        }
                    }

                    npgsqlCommand.Dispose();
                    return equipamentList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting devices list from database.", ex);
                throw;
            }
        }

        public List<Domain.Model.Equipment.Equipment> GetRPVListFromDatabase()
        {
            try
            {
                List<Domain.Model.Equipment.Equipment> equipamentList = new List<Domain.Model.Equipment.Equipment>();
                using (Connection conn = new Connection(connectionString))
                {
                    // NULL models are included because LoadDataReader turns them into "RPV".
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Equipment\" where model is NULL OR model = \'RPV\' ORDER BY name", conn.Conn);

                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Equipment.Equipment equipament = new Domain.Model.Equipment.Equipment(comtradeRepository, installationRepository);

                            LoadDataReader(equipament, dr);
                            equipamentList.Add(equipament);
                        }
                    }

                    npgsqlCommand.Dispose();
                    return equipamentList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting RPV list from database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Insere um novo devices no banco de dados.
        /// </summary>
        /// <param name="equipment">Novo objeto.</param>
        public void Create(Domain.Model.Equipment.Equipment equipment)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // A null argument only writes a debug log; no exception is raised and nothing
                    // is cached.
                    if (equipment != null)
                    {
                        // RETURNING id makes ExecuteScalar give the generated key; ToString and
                        // int.Parse turn it into the Id, e.g. a returned 42 becomes Id 42.
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"INSERT INTO ""Equipment"" (ip, ""webUser"", name, model, location, ""webPassword"", ""autoPoolEnabled"", ""installationId"", owner, ""autoRefreshEnabled"") 
                        VALUES (@ip, @webUser, @name, @model, @location, @webPassword, @autoPoolEnabled, @installationId, @owner, @autoRefreshEnabled) RETURNING id; ", conn.Conn);

                        LoadCommand(equipment, npgsqlCommand);

                        var result = npgsqlCommand.ExecuteScalar().ToString();
                        npgsqlCommand.Dispose();

                        // The Id must be set before caching, since AddEquipmentInCache refuses Id
                        // 0; the caller's own object becomes the cached instance.
                        equipment.Id = int.Parse(result);
                        AddEquipmentInCache(equipment);
                        Logger.Debug("Equipment - " + equipment.HostOrIp + " - added.");
                    }
                    else
                    {
                        Logger.Debug("_equipment == null");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error adding new device on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Atualiza um devices no banco de dados.
        /// </summary>
        /// <param name="equipment">Objeto para atualizar.</param>
        public void Update(Domain.Model.Equipment.Equipment equipment)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Writes all columns by id. The cache list is not touched, so the cached
                    // object for this id shows the new values only if it is the same instance
                    // passed here. A null argument does nothing.
                    if (equipment != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"UPDATE ""Equipment"" 
                        SET ip = @ip , ""webUser"" = @webUser, name = @name, model = @model, location = @location,""webPassword"" = @webPassword, owner = @owner,
                        ""autoPoolEnabled"" = @autoPoolEnabled, ""installationId"" = @installationId, ""autoRefreshEnabled"" = @autoRefreshEnabled
                        WHERE id = @id ", conn.Conn);

                        LoadCommand(equipment, npgsqlCommand);

                        // The affected-row count is ignored, so an id that matches no row raises
                        // no error.
                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();

                        Logger.Debug("Equipment - " + equipment.HostOrIp + " - updated.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error updating device on database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Deleta um devices no banco de dados.
        /// </summary>
        /// <param name="equipment">Objeto para deletar.</param>
        public void Delete(Domain.Model.Equipment.Equipment equipment)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    if (equipment != null)
                    {
                        // Deletes by the Id of the object passed.
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"DELETE FROM ""Equipment"" WHERE id = @id ", conn.Conn);

                        npgsqlCommand.Parameters.AddWithValue("@id", equipment.Id);

                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }
                    // Cache removal goes through List.Remove with the object passed, unlike
                    // Delete(Int32), which searches the cache by Id.
                    DeleteEquipmentFromCache(equipment);
                    Logger.Info("Device {0} was removed.", equipment.HostOrIp);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error deleting device on database.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deleta um device no banco de dados pelo Id.
        /// </summary>
        /// <param name="id">Id.</param>
        public void Delete(Int32 id)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Id 0 skips the database delete; the cache search below still runs and finds
                    // nothing, since cached ids are always above 0.
                    if (id != 0)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand("DELETE FROM \"Equipment\" WHERE id = @id ", conn.Conn);

                        npgsqlCommand.Parameters.AddWithValue("@id", id);

                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }

                    // Finds the cached object by Id under the mutex, so whichever instance holds
                    // this Id is removed, whatever object the caller has.
                    mutex.WaitOne();
                    Domain.Model.Equipment.Equipment equipment = Equipments.FirstOrDefault(x => x.Id == id);

                    if (equipment != null)
                    {
                        Equipments.Remove(equipment);
                        Logger.Info("Device {0} was removed.", equipment.HostOrIp);
                    }
                    mutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(string.Format("Error deleting device {0} on database.", id), ex);
                throw;
            }
        }

        /// <summary>
        /// Informa se existe algum Device associado a uma Installation.
        /// </summary>
        /// <param name="installationId">Id da Installation.</param>
        /// <returns>True se exitir, false se não.</returns>
        public Boolean InstallationExists(Int32 installationId)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // PostgreSQL returns COUNT(*) as bigint; ToString and int.Parse convert it for
                    // the > 0 test.
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand("SELECT COUNT(*) FROM \"Equipment\" WHERE \"installationId\" = @installationId ", conn.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@installationId", installationId);

                    var count = int.Parse(npgsqlCommand.ExecuteScalar().ToString());
                    npgsqlCommand.Dispose();

                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(string.Format("Error checking if the installation {0} exists.", installationId), ex);
                throw;
            }
        }

        /// <summary>
        /// Retorna uma List<Device> de uma installation.
        /// </summary>
        /// <returns>List<Device> </returns>
        public List<Domain.Model.Equipment.Equipment> GetListByInstallation(Int32 installationId)
        {
            // Same database-then-cache-then-copy flow as GetList, filtered by installation id.
            List<Domain.Model.Equipment.Equipment> equipmentListOld = GetListByInstallationFromDatabase(installationId);

            List<Domain.Model.Equipment.Equipment> equipmentList = PopulateCacheList(equipmentListOld);

            return CloneList(equipmentList);
        }

        /// <summary>
        /// Retorna uma List<Device> de uma installation.
        /// </summary>
        /// <returns>List<Device> </returns>
        public List<Domain.Model.Equipment.Equipment> GetListByInstallationFromDatabase(Int32 installationId)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    List<Domain.Model.Equipment.Equipment> equipmentList = new List<Domain.Model.Equipment.Equipment>();

                    // Rows whose installationId is NULL never match, because NULL = value is not
                    // true in SQL.
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand("SELECT * FROM \"Equipment\" WHERE \"installationId\" = @installationId ORDER BY name ", conn.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@installationId", installationId);

                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Equipment.Equipment equipment = new Domain.Model.Equipment.Equipment(comtradeRepository, installationRepository);

                            LoadDataReader(equipment, dr);
                            equipmentList.Add(equipment);
                        }
                    }

                    npgsqlCommand.Dispose();
                    return equipmentList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting devices list by installation id.", ex);
                throw;
            }
        }

        /// <summary>
        /// Retorna uma List<Device> de uma installation.
        /// </summary>
        /// <returns>List<Device> </returns>
        public List<Domain.Model.Equipment.Equipment> GetListByInstallation(string name)
        {
            // Filters by installation name through a join instead of by id, then merges with the
            // cache and copies.
            List<Domain.Model.Equipment.Equipment> equipmentListOld = GetListByInstallationFromDatabase(name);

            List<Domain.Model.Equipment.Equipment> equipmentList = PopulateCacheList(equipmentListOld);

            return CloneList(equipmentList);
        }

        /// <summary>
        /// Retorna uma List<Device> de uma installation.
        /// </summary>
        /// <returns>List<Device> </returns>
        public List<Domain.Model.Equipment.Equipment> GetListByInstallationFromDatabase(string name)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    List<Domain.Model.Equipment.Equipment> equipmentList = new List<Domain.Model.Equipment.Equipment>();

                    // INNER JOIN drops equipment without a matching installation; if several
                    // installations share the name, equipment of all of them is returned. ORDER BY
                    // name resolves to the name output column that comes from eq.*.
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT eq.* FROM ""Equipment"" eq 
                    INNER JOIN ""Installation"" ins ON eq.""installationId"" = ins.Id
                    WHERE ins.name = @name ORDER BY name ", conn.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@name", name);

                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Equipment.Equipment equipment = new Domain.Model.Equipment.Equipment(comtradeRepository, installationRepository);

                            LoadDataReader(equipment, dr);
                            equipmentList.Add(equipment);
                        }
                    }

                    npgsqlCommand.Dispose();
                    return equipmentList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting devices list by installation name.", ex);
                throw;
            }
        }

        /// <summary>
        /// Retorna uma List<Device> de uma installation.
        /// </summary>
        /// <returns>List<Device> </returns>
        public List<Domain.Model.Equipment.Equipment> GetRPVListByInstallation(string name)
        {
            // Combines the installation-name filter with the RPV model filter, then the same cache
            // merge and copy.
            List<Domain.Model.Equipment.Equipment> equipmentListOld = GetRPVListByInstallationFromDatabase(name);

            List<Domain.Model.Equipment.Equipment> equipmentList = PopulateCacheList(equipmentListOld);

            return CloneList(equipmentList);
        }

        /// <summary>
        /// Retorna uma List<Device> de uma installation.
        /// </summary>
        /// <returns>List<Device> </returns>
        public List<Domain.Model.Equipment.Equipment> GetRPVListByInstallationFromDatabase(string name)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    List<Domain.Model.Equipment.Equipment> equipmentList = new List<Domain.Model.Equipment.Equipment>();

                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT eq.* FROM ""Equipment"" eq 
                    INNER JOIN ""Installation"" ins ON eq.""installationId"" = ins.Id
                    WHERE ins.name = @name AND (eq.model is NULL OR eq.model = 'RPV') ORDER BY name ", conn.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@name", name);

                    using (var dr = npgsqlCommand.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Domain.Model.Equipment.Equipment equipment = new Domain.Model.Equipment.Equipment(comtradeRepository, installationRepository);

                            LoadDataReader(equipment, dr);
                            equipmentList.Add(equipment);
                        }
                    }

                    npgsqlCommand.Dispose();
                    return equipmentList;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting RPV list by installation id.", ex);
                throw;
            }
        }


        /// <summary>
        /// Informa se já existe um device com um determinado IP.
        /// </summary>
        /// <param name="hostOrIp">Endereço IP do device.</param>
        /// <returns>True se exitir, false se não.</returns>
        public Boolean EquipmentExistsByIp(string hostOrIp)
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    // Exact text comparison on the ip column, so the same host written differently
                    // counts as a different value.
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand("SELECT COUNT(*) FROM \"Equipment\" WHERE ip = @ip ", conn.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@ip", hostOrIp);
                    var count = int.Parse(npgsqlCommand.ExecuteScalar().ToString());
                    npgsqlCommand.Dispose();

                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error checking if device exists by IP.", ex);
                throw;
            }
        }

        /// <summary>
        /// Retorna o DataTable dos devices.
        /// </summary>
        /// <returns>DataTable.</returns>
        public DataTable GetDataTableEquipmentAndInstallation()
        {
            try
            {
                using (Connection conn = new Connection(connectionString))
                {
                    NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter();

                    // Aliases rename columns for consumers of the table, e.g. ip becomes hostOrIp
                    // and the two names become equipmentName and installationName; both eq.id and
                    // ins.id are selected. The INNER JOIN leaves out equipment without a matching
                    // installation, and rows are sorted by installation name, then equipment name.
                    npgsqlDataAdapter.SelectCommand = new NpgsqlCommand(@"SELECT eq.id, eq.ip AS ""hostOrIp"", eq.""webUser"", eq.name AS ""equipmentName"", eq.model, eq.location, eq.""webPassword"", eq.""autoPoolEnabled"", eq.""installationId"",
                    ins.id, ins.name AS ""installationName""
                    FROM ""Equipment"" eq 
                    INNER JOIN ""Installation"" ins ON eq.""installationId"" = ins.Id
                    ORDER BY ins.name, eq.name ", conn.Conn);

                    DataSet dataSet = new DataSet();

                    // Fill reads every row into the DataSet under the given table name, so the
                    // returned table stays usable after the connection is disposed.
                    npgsqlDataAdapter.Fill(dataSet, "EquipmentAndInstallation");

                    // Tables[0] is the EquipmentAndInstallation table just filled, the only table
                    // in this new DataSet.
                    return dataSet.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting Device and Installation data tables.", ex);
                throw;
            }
        }
    }
}
