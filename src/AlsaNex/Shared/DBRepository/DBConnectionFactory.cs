/*
 * Each call turns the stored connection string into a new, unopened SqlConnection; the caller
 * opens it and disposes of it.
 */
namespace AlsaNex.Shared.DBRepository
{
    using System.Data.SqlClient;

    public class DBConnectionFactory : IDBConnectionFactory
    {
        private readonly string _connectionString;

        public DBConnectionFactory(string connectionString)
        {
            _connectionString = connectionString;
        }

        public SqlConnection GetSqlConnection()
        {
            return new SqlConnection(_connectionString);
        }
    }
}
