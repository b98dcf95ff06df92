/*
 * Stores and loads the outgoing mail settings, such as sender, receiver, SMTP server and port,
 * authentication and SSL flags, in the "MailConfig" table. Get reads one row into a new object,
 * Create inserts a row and returns its generated id through the object, and Update rewrites the
 * row whose id matches. Delete clears the whole table. LoadDataReader and LoadCommand hold the
 * shared column and parameter mapping, and each method opens its own Connection and rethrows any
 * failure after logging it.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    public class MailConfig : IMailConfigRepository
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly string connectionString;

        public MailConfig(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The settings are read only through the parameterless Get. Lookup by id and listing all
        /// rows throw NotSupportedException.
        /// </summary>
        public Domain.Model.MailConfig Get(int id)
        {
            throw new NotSupportedException();
        }

        public List<Domain.Model.MailConfig> GetList()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps one row and turns NULL into defaults: an empty string for text, 0 for the port and
        /// false for each flag. AuthPass is copied as it is stored.
        /// </summary>
        private static void LoadDataReader(Domain.Model.MailConfig mailConfig, System.Data.IDataRecord dr)
        {
            mailConfig.Id = DBNull.Value.Equals(dr["id"]) ? 0 : Convert.ToInt32(dr["id"]);
            mailConfig.Sender = DBNull.Value.Equals(dr["sender"]) ? string.Empty : Convert.ToString(dr["sender"]);
            mailConfig.Receiver = DBNull.Value.Equals(dr["receiver"]) ? string.Empty : Convert.ToString(dr["receiver"]);
            mailConfig.Auth = !(DBNull.Value.Equals(dr["auth"])) && Convert.ToBoolean(dr["auth"]);
            mailConfig.AuthUser = DBNull.Value.Equals(dr["authUser"]) ? string.Empty : Convert.ToString(dr["authUser"]);
            mailConfig.AuthPass = DBNull.Value.Equals(dr["authPass"]) ? string.Empty : Convert.ToString(dr["authPass"]);
            mailConfig.Ssl = !(DBNull.Value.Equals(dr["ssl"])) && Convert.ToBoolean(dr["ssl"]);
            mailConfig.Enabled = !(DBNull.Value.Equals(dr["enabled"])) && Convert.ToBoolean(dr["enabled"]);
            mailConfig.SmtpServer = DBNull.Value.Equals(dr["smtpServer"]) ? string.Empty : Convert.ToString(dr["smtpServer"]);
            mailConfig.SmtpPort = DBNull.Value.Equals(dr["smtpPort"]) ? 0 : Convert.ToInt32(dr["smtpPort"]);
            mailConfig.AttachFile = !(DBNull.Value.Equals(dr["attachFile"])) && Convert.ToBoolean(dr["attachFile"]);
        }

        private static void LoadCommand(Domain.Model.MailConfig mailConfig, NpgsqlCommand npgsqlCommand)
        {
            npgsqlCommand.Parameters.AddWithValue("@id", mailConfig.Id);
            npgsqlCommand.Parameters.AddWithValue("@sender", mailConfig.Sender);
            npgsqlCommand.Parameters.AddWithValue("@receiver", (object)mailConfig.Receiver ?? DBNull.Value);
            npgsqlCommand.Parameters.AddWithValue("@auth", mailConfig.Auth);
            npgsqlCommand.Parameters.AddWithValue("@authUser", mailConfig.AuthUser);
            npgsqlCommand.Parameters.AddWithValue("@authPass", mailConfig.AuthPass);
            npgsqlCommand.Parameters.AddWithValue("@ssl", mailConfig.Ssl);
            npgsqlCommand.Parameters.AddWithValue("@enabled", mailConfig.Enabled);
            npgsqlCommand.Parameters.AddWithValue("@smtpServer", mailConfig.SmtpServer);
            npgsqlCommand.Parameters.AddWithValue("@smtpPort", mailConfig.SmtpPort);
            npgsqlCommand.Parameters.AddWithValue("@attachFile", mailConfig.AttachFile);
        }

        /// <summary>
        /// Reads the first row that LIMIT 1 returns, with no ordering. An empty table gives an
        /// unfilled MailConfig instead of null or an exception.
        /// </summary>
        public Domain.Model.MailConfig Get()
        {
            try
            {
                Domain.Model.MailConfig mailConfig = new Domain.Model.MailConfig();
                using(var conn = new Connection(connectionString))
                {
                    var command = new NpgsqlCommand("SELECT * FROM \"MailConfig\" LIMIT 1 ", conn.Conn);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            LoadDataReader(mailConfig, reader);
                        }
                    }
                    command.Dispose();
                }
                return mailConfig;
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting mail configuration from database.", e);
                throw;
            }
        }

        /// <summary>
        /// No delete comes before this insert, so each call adds another row while Get still reads
        /// only one. A null argument does nothing. The generated id is parsed from RETURNING id and
        /// stored on the object.
        /// </summary>
        public void Create(Domain.Model.MailConfig mailConfig)
        {
            try
            {
                using(var conn = new Connection(connectionString))
                {
                    if(mailConfig != null)
                    {
                        var command = new NpgsqlCommand("INSERT INTO \"MailConfig\" (sender, receiver, auth, \"authUser\", \"authPass\", ssl, enabled, \"smtpServer\", \"smtpPort\", \"attachFile\") \r\n                        VALUES (@sender, @receiver, @auth, @authUser, @authPass, @ssl, @enabled, @smtpServer, @smtpPort, @attachFile) RETURNING id; ", conn.Conn);
                        LoadCommand(mailConfig, command);
                        string result = command.ExecuteScalar().ToString();
                        command.Dispose();
                        mailConfig.Id = int.Parse(result);

                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error adding mail on database.", e);
                throw;
            }
        }

        /// <summary>
        /// The WHERE clause writes Id without quotes, and PostgreSQL folds it to lower case, so it
        /// targets the id column. An Id that matches no row updates nothing without raising an
        /// error.
        /// </summary>
        public void Update(Domain.Model.MailConfig mailConfig)
        {
            try
            {
                using(var conn = new Connection(connectionString))
                {
                    if(mailConfig != null)
                    {
                        var command = new NpgsqlCommand("UPDATE \"MailConfig\" \r\n                        SET sender = @sender, receiver = @receiver, auth = @auth, \"authUser\" = @authUser,  \"authPass\" = @authPass, ssl = @ssl, \r\n\t                        enabled = @enabled, \"smtpServer\" = @smtpServer, \"smtpPort\" = @smtpPort, \"attachFile\" = @attachFile\r\n                        WHERE Id = @Id ", conn.Conn);
                        LoadCommand(mailConfig, command);
                        command.ExecuteNonQuery();
                        command.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error updating mail on database.", e);
                throw;
            }
        }

        /// <summary>
        /// The argument is not read, and every row of MailConfig is removed, whatever object is
        /// passed, including null.
        /// </summary>
        public void Delete(Domain.Model.MailConfig mailConfig)
        {
            try
            {
                using(var conn = new Connection(connectionString))
                {
                    var command = new NpgsqlCommand("DELETE FROM \"MailConfig\" ", conn.Conn);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error deleting mail on database.", e);
                throw;
            }
        }
    }
}
