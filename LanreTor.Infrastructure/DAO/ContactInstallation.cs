/*
 * Manages the "ContactInstallation" link table, which pairs a contact with an installation and
 * stores three alarm flags for that pair. Every operation opens its own Connection, runs one
 * parameterised command and disposes it, and failures are logged and rethrown. The mapping helpers
 * turn rows into domain link objects and bind their fields as parameters. The class also answers
 * queries across the link: installations for a contact, contacts for an installation, a flattened
 * display table, and whether a given pair exists. To map Installation and Contact rows it builds
 * the other DAOs from the same connection string, and it passes itself as the link repository into
 * the domain objects it creates.
 */
using Npgsql;
using NLog;
using LanreTor.Domain.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LanreTor.Infrastructure.DAO
{
    using Domain = LanreTor.Domain.Model;
    public partial class ContactInstallation : IContactInstallationRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Handed to each domain ContactInstallation built by GetList, together with
        /// contactRepository.
        /// </summary>
        private readonly IInstallationRepository installationRepository;
        private readonly IContactRepository contactRepository;
        /// <summary>
        /// Passed only into the domain Installation objects built by GetInstallationListByContact.
        /// </summary>
        private readonly IEquipmentRepository equipmentRepository;
        private readonly string connectionString;

        public ContactInstallation(IInstallationRepository installationRepository, IContactRepository contactRepository, IEquipmentRepository equipmentRepository, string connectionString)
        {
            this.connectionString = connectionString;
            this.installationRepository = installationRepository;
            this.contactRepository = contactRepository;
            this.equipmentRepository = equipmentRepository;
        }

        /// <summary>
        /// A NULL id becomes 0, and a NULL flag becomes false because the &amp;&amp; short-circuits
        /// before Convert.ToBoolean is reached.
        /// </summary>
        public void LoadDataReader(Domain.ContactInstallation contactInstallation, IDataRecord dr)
        {
            contactInstallation.ContactId = (DBNull.Value.Equals(dr["contactId"])) ? 0 : Convert.ToInt32(dr["contactId"]);
            contactInstallation.InstallationId = (DBNull.Value.Equals(dr["installationId"])) ? 0 : Convert.ToInt32(dr["installationId"]);
            contactInstallation.SendFault = !DBNull.Value.Equals(dr["sendFault"]) && Convert.ToBoolean(dr["sendFault"]);
            contactInstallation.MailEquipmentAlarm = !DBNull.Value.Equals(dr["mailEquipmentAlarm"]) && Convert.ToBoolean(dr["mailEquipmentAlarm"]);
            contactInstallation.AttachComtrade = !DBNull.Value.Equals(dr["attachComtrade"]) && Convert.ToBoolean(dr["attachComtrade"]);
        }

        /// <summary>
        /// Binds all five fields by name, so the order of columns in a statement does not need to
        /// match the order here.
        /// </summary>
        public void LoadCommand(Domain.ContactInstallation contactInstallation, NpgsqlCommand npgsqlCommand)
        {
            npgsqlCommand.Parameters.AddWithValue("@contactId", contactInstallation.ContactId);
            npgsqlCommand.Parameters.AddWithValue("@installationId", contactInstallation.InstallationId);
            npgsqlCommand.Parameters.AddWithValue("@sendFault", contactInstallation.SendFault);
            npgsqlCommand.Parameters.AddWithValue("@mailEquipmentAlarm", contactInstallation.MailEquipmentAlarm);
            npgsqlCommand.Parameters.AddWithValue("@attachComtrade", contactInstallation.AttachComtrade);
        }

        /// <summary>
        /// Joins Installation with ContactInstallation using SELECT *, and LoadDataReader then
        /// picks only the link columns by name. Since the join makes ins.id equal to
        /// cs.installationId, the result is effectively ordered by installation. Installations with
        /// no contacts do not appear.
        /// </summary>
        public List<Domain.ContactInstallation> GetList()
        {
            try
            {
                List<Domain.ContactInstallation> contactInstallationList = new List<Domain.ContactInstallation>();

                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Installation"" ins INNER JOIN "
                        + @"""ContactInstallation"" cs ON ins.id = cs.""installationId"" ORDER BY ins.id, cs.""installationId"" ", connection.Conn);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())

                        while (dr.Read())
                        {
                            Domain.ContactInstallation contactInstallation = new Domain.ContactInstallation(installationRepository, contactRepository);
                            LoadDataReader(contactInstallation, dr);
                            contactInstallationList.Add(contactInstallation);
                        }

                    npgsqlCommand.Dispose();

                    return contactInstallationList;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting contact installations.", e);
                throw;
            }
        }

        /// <summary>
        /// A null argument writes nothing and raises no error. Inserting a pair that already exists
        /// behaves as the table's constraints dictate.
        /// </summary>
        public void Create(Domain.ContactInstallation contactInstallation)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    if (contactInstallation != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"INSERT INTO ""ContactInstallation"" (""installationId"", ""contactId"", ""sendFault"", ""mailEquipmentAlarm"", ""attachComtrade"")
                        VALUES (@installationId, @contactId, @sendFault, @mailEquipmentAlarm, @attachComtrade) ", connection.Conn);

                        LoadCommand(contactInstallation, npgsqlCommand);

                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();
                    }

                    Logger.Debug("_equipment == null");
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error creating a new contact installation.", e);
                throw;
            }
        }

        /// <summary>
        /// Can reassign a link to another contact: the row is located by its installation and
        /// oldContactId, then contactId and the flags are overwritten. For example, with
        /// InstallationId 7, ContactId 5 and oldContactId 3, the row (7, 3) becomes (7, 5). The
        /// installation of a link cannot change this way. A null argument fails inside LoadCommand
        /// and is logged and rethrown.
        /// </summary>
        public void Update(Domain.ContactInstallation contactInstallation, int oldContactId)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"UPDATE ""ContactInstallation"" 
                    SET ""contactId"" = @contactId, ""sendFault"" = @sendFault, ""mailEquipmentAlarm"" = @mailEquipmentAlarm,
                    ""attachComtrade"" = @attachComtrade 
                    WHERE ""installationId"" = @installationId and ""contactId"" = @oldContactId", connection.Conn);

                    LoadCommand(contactInstallation, npgsqlCommand);
                    npgsqlCommand.Parameters.AddWithValue("@oldContactId", oldContactId);

                    npgsqlCommand.ExecuteNonQuery();
                    npgsqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error updating contact installation.", e);
                throw;
            }
        }

        /// <summary>
        /// Removes a single pair identified by contactId and installationId. The flag parameters
        /// are bound but not referenced by the SQL.
        /// </summary>
        public void Delete(Domain.ContactInstallation contactInstallation)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"DELETE FROM ""ContactInstallation"" WHERE ""contactId"" = @contactId AND ""installationId"" = @installationId ", connection.Conn);

                    LoadCommand(contactInstallation, npgsqlCommand);

                    npgsqlCommand.ExecuteNonQuery();
                    npgsqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error deleting contact installation.", e);
                throw;
            }
        }

        /// <summary>
        /// Returns a display-ready table with one row per link, with installation and contact names
        /// resolved and a count of enabled flags. For example, sendFault true, mailEquipmentAlarm
        /// false and attachComtrade true gives alarmQuantity 2. Quoted aliases keep their case in
        /// PostgreSQL, so callers must read "contactId", "InstallationId" and "alarmQuantity"
        /// exactly as written, while the unquoted aliases come back as installation and contact.
        /// </summary>
        public DataTable GetContactInstallationList()
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlDataAdapter Adapter = new NpgsqlDataAdapter();

                    Adapter.SelectCommand = new NpgsqlCommand(
                    "SELECT cs.\"contactId\" AS \"contactId\", cs.\"installationId\" AS \"InstallationId\", ins.name AS installation, co.name AS contact, " +
                    "CAST(cs.\"sendFault\" AS INT) + CAST(cs.\"mailEquipmentAlarm\" AS INT) + CAST(cs.\"attachComtrade\" AS INT) As \"alarmQuantity\"" +
                    "		FROM \"Installation\" ins" +
                    "        INNER JOIN \"ContactInstallation\" cs ON ins.id = cs.\"installationId\"" +
                    "        INNER JOIN \"Contact\" co ON cs.\"contactId\" = co.id" +
                    "        ORDER BY cs.\"installationId\", cs.\"contactId\"", connection.Conn);

                    DataSet dataSet = new DataSet();
                    Adapter.Fill(dataSet, "ContactInstallation");

                    // Only one table is filled into the new DataSet, so index 0 is the
                    // "ContactInstallation" table.
                    return dataSet.Tables[0];
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting contact installation list.", e);
                throw;
            }
        }

        /// <summary>
        /// An id of 0 skips the query and returns an empty list.
        /// </summary>
        public List<Domain.Installation> GetInstallationListByContact(int contactId)
        {
            try
            {
                List<Domain.Installation> installationList = new List<Domain.Installation>();

                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT ins.* FROM ""Installation"" ins 
                    INNER JOIN ""ContactInstallation"" cs ON ins.id = cs.""installationId""
                    WHERE cs.""contactId"" = @contactId 
                    ORDER BY cs.""installationId"", cs.""contactId""", connection.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@contactId", contactId);

                    if (contactId != 0)
                        using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())

                            while (dr.Read())
                            {
                                // Each installation receives this object as its link repository,
                                // and a fresh Installation DAO is used only for its row mapping.
                                // SELECT ins.* keeps the link table's columns out of the row.
                                Domain.Installation installation = new Domain.Installation(equipmentRepository, this);
                                Installation installationDao = new Installation(connectionString);
                                installationDao.LoadDataReader(installation, dr);
                                installationList.Add(installation);
                            }

                    npgsqlCommand.Dispose();

                    return installationList;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting installation list by contact ID {contactId}.", e);
                throw;
            }
        }

        /// <summary>
        /// Mirror of GetInstallationListByContact. An installationId of 0 returns an empty list,
        /// and SELECT co.* feeds only contact columns to the Contact DAO's mapping.
        /// </summary>
        public List<Domain.Contact> GetContactListByInstallation(int installationId)
        {
            try
            {
                List<Domain.Contact> contactList = new List<Domain.Contact>();

                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT co.* FROM ""Contact"" co 
                    INNER JOIN ""ContactInstallation"" cs ON co.id = cs.""contactId""
                    WHERE cs.""installationId"" = @installationId 
                    ORDER BY cs.""installationId"", cs.""contactId"" ", connection.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@installationId", installationId);

                    if (installationId != 0)
                        using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())

                            while (dr.Read())
                            {
                                // The contact gets this object as its contact-installation
                                // repository, rather than relying on
                                // SetContactInstallationRepository.
                                Domain.Contact contact = new Domain.Contact(this);
                                Contact contactDao = new Contact(connectionString);
                                contactDao.LoadDataReader(contact, dr);
                                contactList.Add(contact);
                            }

                    npgsqlCommand.Dispose();

                    return contactList;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting contact list by installation ID {installationId}.", e);
                throw;
            }
        }

        /// <summary>
        /// Returns true as soon as one row matches the pair, without reading any field. A null
        /// contact or installation throws when its Id is read, and that exception is logged and
        /// rethrown.
        /// </summary>
        public bool Verify(Domain.Contact contact, Domain.Installation installation)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""ContactInstallation""
                    WHERE ""installationId"" = @installationId AND ""contactId"" = @contactId 
                    ORDER BY ""installationId"", ""contactId"" ", connection.Conn);

                    npgsqlCommand.Parameters.AddWithValue("@contactId", contact.Id);
                    npgsqlCommand.Parameters.AddWithValue("@installationId", installation.Id);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())

                        if (dr.Read())
                        {
                            npgsqlCommand.Dispose();
                            return true;
                        }

                    npgsqlCommand.Dispose();

                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error checking if contact exist on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Removes every link for the installation, whatever the contact; no matching rows is not
        /// an error.
        /// </summary>
        public void DeleteByInstallation(Domain.Installation installation)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"DELETE FROM ""ContactInstallation"" WHERE ""installationId"" = @installationId ", connection.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@installationId", installation.Id);

                    npgsqlCommand.ExecuteNonQuery();
                    npgsqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error deleting contact by installation on database.", e);
                throw;
            }
        }
    }
}
