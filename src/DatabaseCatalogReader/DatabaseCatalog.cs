/*
 * Reads stored procedure metadata from the database's INFORMATION_SCHEMA views through a provider
 * chosen at run time. The constructor picks a DbProviderFactory and connection string from
 * environment variables and tries to open one connection. Callers check IsConnected before
 * querying. GetStoredProcedures then lists every procedure and, for each one, runs a second query
 * through GetParameters on the same connection, building SqlStoredProcedure objects whose
 * parameters are in ordinal order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DatabaseCatalogReader
{
    public class DatabaseCatalog
    {
        private DbConnection Connection;

        public string ConnectionString { get; }

        public string Name
        {
            get { return Connection.Database; }
        }

        public DatabaseCatalog()
        {
            // The value has the form "type, assembly"; when the variable is unset the SqlClient
            // factory is used.
            string provider = Environment.GetEnvironmentVariable("CATALOG_PROVIDER")
                ?? "System.Data.SqlClient.SqlClientFactory, System.Data.SqlClient";
            // Provider factories expose their singleton through a public static Instance field,
            // read here by reflection; an unloadable type throws because throwOnError is true.
            DbProviderFactory factory = (DbProviderFactory)Type.GetType(provider, true).GetField("Instance").GetValue(null);
            ConnectionString = Environment.GetEnvironmentVariable("CATALOG_CONNECTION");
            Connection = factory.CreateConnection();
            // A failed open is caught, which leaves the connection closed so that IsConnected
            // returns false instead of the constructor throwing.
            try
            {
                Connection.ConnectionString = ConnectionString;
                Connection.Open();
            }
            catch(Exception)
            {
            }
        }

        public bool IsConnected()
        {
            return Connection.State == ConnectionState.Open;
        }

        public List<SqlStoredProcedure> GetStoredProcedures()
        {
            // All rows are read and the reader disposed before GetParameters runs its own command,
            // because a connection generally allows only one open reader at a time.
            List<string[]> routines = new List<string[]>();
            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT ROUTINE_NAME, SPECIFIC_NAME, ROUTINE_DEFINITION FROM INFORMATION_SCHEMA.ROUTINES " +
                "WHERE ROUTINE_TYPE = 'PROCEDURE' ORDER BY ROUTINE_NAME";
            using(DbDataReader reader = cmd.ExecuteReader())
            {
                while(reader.Read())
                    routines.Add(new string[] { reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2) });
            }

            List<SqlStoredProcedure> procs = new List<SqlStoredProcedure>();
            foreach(string[] routine in routines)
                procs.Add(new SqlStoredProcedure(routine[0], routine[2], GetParameters(routine[1])));
            return procs;
        }

        private ProcParameter[] GetParameters(string specificName)
        {
            List<ProcParameter> parameters = new List<ProcParameter>();
            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT PARAMETER_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, PARAMETER_MODE FROM INFORMATION_SCHEMA.PARAMETERS " +
                "WHERE SPECIFIC_NAME = @name ORDER BY ORDINAL_POSITION";
            DbParameter name = cmd.CreateParameter();
            name.ParameterName = "@name";
            name.Value = specificName;
            cmd.Parameters.Add(name);
            using(DbDataReader reader = cmd.ExecuteReader())
            {
                while(reader.Read())
                    parameters.Add(new ProcParameter(reader.GetString(0), reader.GetString(1),
                        reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2)), reader.GetString(3)));
            }
            return parameters.ToArray();
        }
    }
}
