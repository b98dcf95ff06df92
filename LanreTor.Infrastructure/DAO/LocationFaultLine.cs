/*
 * Reads and inserts the fault-location results that belong to one COMTRADE record, stored in the
 * "LocationFaultLine" table under a comtradeId column. GetList(int) loads every line for one
 * record, using LoadDataReader to map each row. InsertFaultLocationInfo writes each entry in a
 * Comtrade's LocationFaultLineList, but only while the parent "Comtrade" row exists, and writes
 * each generated id back onto its entry. The other interface members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    public class LocationFaultLine : ILocationFaultLineRepository
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used to open a new Connection for each method call, and no connection is held between
        /// calls.
        /// </summary>
        private readonly string connectionString;

        public LocationFaultLine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Lookup by id, the parameterless list, and Create, Update and Delete are not implemented.
        /// Rows are only read by COMTRADE id and written through InsertFaultLocationInfo.
        /// </summary>
        public Domain.Model.LocationFaultLine Get(int id)
        {
            throw new NotSupportedException();
        }

        public List<Domain.Model.LocationFaultLine> GetList()
        {
            throw new NotSupportedException();
        }

        public void Create(Domain.Model.LocationFaultLine locationFaultLine)
        {
            throw new NotSupportedException();
        }

        public void Update(Domain.Model.LocationFaultLine locationFaultLine)
        {
            throw new NotSupportedException();
        }

        public void Delete(Domain.Model.LocationFaultLine locationFaultLine)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// NULL columns become 0 or an empty string. The table column "range" fills the property
        /// Length and is read as text, not as a number.
        /// </summary>
        private static void LoadDataReader(Domain.Model.LocationFaultLine locationFaultLine, System.Data.IDataRecord dr)
        {   
            locationFaultLine.Id = DBNull.Value.Equals(dr["id"]) ? 0 : Convert.ToInt32(dr["id"]);
            locationFaultLine.Circuit = DBNull.Value.Equals(dr["circuit"]) ? string.Empty : Convert.ToString(dr["circuit"]);
            locationFaultLine.Type = DBNull.Value.Equals(dr["type"]) ? 0 : Convert.ToInt32(dr["type"]);
            locationFaultLine.Length = DBNull.Value.Equals(dr["range"]) ? string.Empty : Convert.ToString(dr["range"]);
            locationFaultLine.ComtradeId = DBNull.Value.Equals(dr["comtradeId"]) ? 0 : Convert.ToInt32(dr["comtradeId"]);
        }

        /// <summary>
        /// Returns every row whose comtradeId matches, in no set order. If none match, the list is
        /// empty rather than null.
        /// </summary>
        public List<Domain.Model.LocationFaultLine> GetList(int comtradeId)
        {
            try
            {
                List<Domain.Model.LocationFaultLine> locationList = new List<Domain.Model.LocationFaultLine>();
                using(var conn = new Connection(connectionString))
                {
                    var command = new NpgsqlCommand("SELECT * FROM \"LocationFaultLine\" WHERE \"comtradeId\" = @comtradeId ", conn.Conn);
                    command.Parameters.AddWithValue("@comtradeId", comtradeId);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            Domain.Model.LocationFaultLine locationFaultLine = new Domain.Model.LocationFaultLine();
                            LoadDataReader(locationFaultLine, reader);
                            locationList.Add(locationFaultLine);
                        }
                    }
                    command.Dispose();
                    return locationList;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting list of location fault by COMTRADE ID {comtradeId}.", e);
                throw;
            }
        }

        public void InsertFaultLocationInfo(Domain.Model.Comtrade.Comtrade comtrade)
        {
            try
            {
                using(var conn = new Connection(connectionString))
                {

                    // ToList iterates over a copy of the list, so the entries' Id properties can
                    // be set inside the loop without changing the collection being enumerated.
                    foreach (var locFaultLine in comtrade.LocationFaultLineList.ToList())
                    {
                        // The parent Comtrade row is checked before each insert. If it is missing,
                        // the loop stops, and entries already inserted in earlier passes stay in
                        // the table. An empty list sends no query at all.
                        string sql = "SELECT exists(select 1 from \"Comtrade\" where id=@id)";
                        NpgsqlCommand command = new NpgsqlCommand(sql, conn.Conn);
                        command.Parameters.AddWithValue("@id", comtrade.Id);

                        // The SQL exists() result comes back as a boolean, and its text form
                        // "True" or "False" is what bool.Parse accepts.
                        bool exists = bool.Parse(command.ExecuteScalar().ToString());

                        if(exists)
                        {
                            var cmd = "INSERT INTO \"LocationFaultLine\" (circuit, type, range, \"comtradeId\") \r\n                        VALUES (@circuit, @type, @range, @comtradeId) RETURNING id; ";
                            command = new NpgsqlCommand(cmd, conn.Conn);
                            command.Parameters.AddWithValue("@circuit", locFaultLine.Circuit);
                            command.Parameters.AddWithValue("@type", locFaultLine.Type);
                            command.Parameters.AddWithValue("@range", locFaultLine.Length);
                            command.Parameters.AddWithValue("@comtradeId", comtrade.Id);
                            string result = command.ExecuteScalar().ToString();
                            command.Dispose();
                            // The id returned by RETURNING id is stored on the entry, so after the
                            // call the caller's list holds the database keys.
                            locFaultLine.Id = int.Parse(result);
                        }
                        else
                        {
                            command.Dispose();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error adding location fault on database.", e);
                throw;
            }
        }
    }
}
