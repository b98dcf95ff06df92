/*
 * Wraps one Npgsql connection that is opened as soon as the object is built and closed when it is
 * disposed. Each repository method creates one inside a using block, runs its commands through
 * Conn and lets Dispose close it, so every operation gets its own short-lived connection.
 */
using System;
using System.Data;
using Npgsql;
using NLog;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure
{
    /// <summary>
    /// Classe responsável pela conexão com o banco de dados. A mesma recebe a string de conexão com os valores do servidor.
    /// </summary>    
    public class Connection: IDisposable, LanreTor.Domain.Repository.IRepositoryConnection
    {
        /// <summary>
        /// Objeto responsável pelo log;
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Variavel onde é instanciada a conexão NPGSQL.
        /// </summary>       
        private NpgsqlConnection connection = null;

        public NpgsqlConnection Conn { get { return connection; } }

        /// <summary>
        /// String de conexão com o banco de dados.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Construtor da classe.
        /// </summary>
        /// <param name="connectionString">String de Conexão.</param>
        public Connection(string connectionString)
        {
            ConnectionString = connectionString;
            // Opening here means a constructed object always holds an open connection; if opening
            // fails the constructor throws, and no object exists to dispose.
            Open();
        }

        /// <summary>
        /// Abre a conexão com o banco de dados
        /// </summary>
        private void Open()
        {
            try
            {                
                connection = new NpgsqlConnection(ConnectionString);
                connection.Open();                
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error while opening a connection to database.", ex);
                // Rethrown after logging, so a caller's using block never receives a connection
                // that failed to open.
                throw;
            }            
        }     

        /// <summary>
        /// Fecha a conexão com o banco de dados.
        /// </summary>
        public void Dispose()
        {
            // Close runs only when the full state is exactly Open; other states, such as Broken,
            // are left as they are.
            if (connection.FullState == ConnectionState.Open)
            {
                connection.Close();
            }                
        }
    }
}
