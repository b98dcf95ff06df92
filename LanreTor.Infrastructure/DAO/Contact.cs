/*
 * Reads and writes rows of the PostgreSQL "Contact" table and maps them to and from domain Contact
 * objects. Each public operation opens its own Connection from the stored connection string, runs
 * one parameterised command and disposes both. LoadDataReader and LoadCommand hold the column
 * mapping that the queries and writes share. Contacts handed out carry whatever
 * contact-installation repository was given to SetContactInstallationRepository. Failures are
 * logged and then rethrown to the caller.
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
    public class Contact : IContactRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Not readonly because it is injected after construction; until
        /// SetContactInstallationRepository runs it stays null, and that null is what Get and
        /// GetList pass into each contact they build.
        /// </summary>
        private IContactInstallationRepository contactInstallationRepository;
        private readonly string connectionString;

        public Contact(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Setter injection, to be called before Get or GetList so the contacts they return carry a
        /// usable repository.
        /// </summary>
        public void SetContactInstallationRepository(IContactInstallationRepository contactInstallationRepository)
        {
            this.contactInstallationRepository = contactInstallationRepository;
        }

        /// <summary>
        /// Fills a contact from one row by column name. SQL NULL becomes 0 for the id and an empty
        /// string for the text fields, so a contact stored with a NULL telephone comes back with ""
        /// and is written back as "" by a later Update.
        /// </summary>
        public void LoadDataReader(Domain.Contact contact, IDataRecord dr)
        {
            contact.Id = (DBNull.Value.Equals(dr["id"])) ? 0 : Convert.ToInt32(dr["id"]);
            contact.Name = (DBNull.Value.Equals(dr["name"])) ? string.Empty : Convert.ToString(dr["name"]);
            contact.Telephone = (DBNull.Value.Equals(dr["telephone"])) ? string.Empty : Convert.ToString(dr["telephone"]);
            contact.Email = (DBNull.Value.Equals(dr["email"])) ? string.Empty : Convert.ToString(dr["email"]);
        }

        public void LoadCommand(Domain.Contact contact, NpgsqlCommand npgsqlCommand)
        {
            npgsqlCommand.Parameters.AddWithValue("@Id", contact.Id);
            npgsqlCommand.Parameters.AddWithValue("@name", (object)contact.Name ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@telephone", (object)contact.Telephone ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@email", (object)contact.Email ?? DBNull.Value);
        }

        /// <summary>
        /// Returns at most one contact. When no row matches, LoadDataReader is never called and the
        /// caller gets the freshly constructed contact with none of its fields filled from the
        /// database, not null.
        /// </summary>
        public Domain.Contact Get(int id)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Contact"" WHERE id = @id ", connection.Conn);
                    npgsqlCommand.Parameters.AddWithValue("@id", id);

                    Domain.Contact contact = new Domain.Contact(contactInstallationRepository);
                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())
                        if (dr.Read())
                            LoadDataReader(contact, dr);

                    npgsqlCommand.Dispose();

                    return contact;
                }
            }
            catch (Exception e)
            {
                // The bare throw rethrows with the original stack trace after logging.
                Logger.ErrorException($"Error getting contact ID {id} from database.", e);
                throw;
            }
        }

        /// <summary>
        /// Builds one contact per row, ordered by name; an empty table yields an empty list.
        /// </summary>
        public List<Domain.Contact> GetList()
        {
            try
            {
                List<Domain.Contact> contactList = new List<Domain.Contact>();

                using (Connection connection = new Connection(connectionString))
                {
                    NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"SELECT * FROM ""Contact"" ORDER BY name ", connection.Conn);

                    using (NpgsqlDataReader dr = npgsqlCommand.ExecuteReader())

                        while (dr.Read())
                        {
                            Domain.Contact contact = new Domain.Contact(contactInstallationRepository);
                            LoadDataReader(contact, dr);
                            contactList.Add(contact);
                        }

                    npgsqlCommand.Dispose();

                    return contactList;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error getting list of contacts from database.", e);
                throw;
            }
        }

        /// <summary>
        /// Inserts a contact and writes the generated key back into contact.Id. A null contact is
        /// skipped silently and nothing is written.
        /// </summary>
        public void Create(Domain.Contact contact)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    if (contact != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"INSERT INTO ""Contact"" (name, telephone, email)
                        VALUES (@name, @telephone, @email) RETURNING id; ", connection.Conn);

                        LoadCommand(contact, npgsqlCommand);

                        // RETURNING id makes the insert yield the new key as a scalar; for example
                        // a returned 42 becomes "42" and then 42 in contact.Id.
                        string newId = npgsqlCommand.ExecuteScalar().ToString();
                        npgsqlCommand.Dispose();

                        contact.Id = int.Parse(newId);

                        Logger.Debug("Contact - " + contact.Name + " - added.");
                    }

                    Logger.Debug("_rpv == null");
                }
            }
            catch (Exception e)
            {
                // The contact may be null here, so the log falls back to an empty name.
                string name = (contact != null) ? contact.Name : string.Empty;
                Logger.ErrorException($"Error adding the contact {name} on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Overwrites name, telephone and email of the row whose id equals contact.Id; if no row
        /// has that id, nothing changes and no error is raised.
        /// </summary>
        public void Update(Domain.Contact contact)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    if (contact != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"UPDATE ""Contact"" 
                        SET name = @name, telephone = @telephone, email = @email
                        WHERE id = @Id ", connection.Conn);

                        LoadCommand(contact, npgsqlCommand);

                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();

                        Logger.Debug("Contact - " + contact.Name + " - updated.");
                    }

                    Logger.Debug("_contact == null");
                }
            }
            catch (Exception e)
            {
                string name = (contact != null) ? contact.Name : string.Empty;
                Logger.ErrorException($"Error updating the contact {name} on database.", e);
                throw;
            }
        }

        /// <summary>
        /// Only contact.Id is bound, so the other fields of the contact have no effect on which row
        /// is removed.
        /// </summary>
        public void Delete(Domain.Contact contact)
        {
            try
            {
                using (Connection connection = new Connection(connectionString))
                {
                    if (contact != null)
                    {
                        NpgsqlCommand npgsqlCommand = new NpgsqlCommand(@"DELETE FROM ""Contact"" WHERE id = @id ", connection.Conn);
                        npgsqlCommand.Parameters.AddWithValue("@id", contact.Id);

                        npgsqlCommand.ExecuteNonQuery();
                        npgsqlCommand.Dispose();

                        Logger.Debug("Contact - " + contact.Name + " - deleted.");
                    }

                    Logger.Debug("_contact == null");
                }
            }
            catch (Exception e)
            {
                string name = (contact != null) ? contact.Name : string.Empty;
                Logger.ErrorException($"Error deleting the contact {name} on database.", e);
                throw;
            }
        }
    }
}
