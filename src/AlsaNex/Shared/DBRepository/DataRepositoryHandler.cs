/*
 * Runs SQL text or stored procedures against SQL Server, each call on its own connection from the
 * factory. Every public method hands Run a delegate that does the actual execution. Run builds the
 * command, binds the parameters, opens the connection, calls the delegate and then disposes of
 * command and connection, so all results must be read inside the delegate. Failures are logged and
 * rethrown unchanged. Typed rows are built by T's own mapper, which is given the reader utility.
 */
namespace AlsaNex.Shared.DBRepository
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using AlsaNex.Shared.Models;
    using AlsaNex.Shared.Services.Log;

    public class DataRepositoryHandler : IDataRepositoryHandler
    {
        private readonly IDBConnectionFactory _connectionFactory;
        private readonly IWSDataReaderHandlerUtility _dataReaderHandlerUtility;
        private readonly ILog _log;

        public DataRepositoryHandler(IDBConnectionFactory connectionFactory, IWSDataReaderHandlerUtility dataReaderHandlerUtility, ILog log)
        {
            _connectionFactory = connectionFactory;
            _dataReaderHandlerUtility = dataReaderHandlerUtility;
            _log = log;
        }

        public int ExecuteNonQuery(string sql, CommandType type, params SPParameter[] spparameters)
        {
            // The result is SqlCommand's rows-affected count, which is -1 for statements such as
            // CREATE TABLE.
            return Run(sql, type, spparameters, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row, converted to T; default when there is no row or it is NULL.
        /// </summary>
        public T GetItem<T>(string sql, CommandType type, params SPParameter[] spparameters)
        {
            return Run(sql, type, spparameters, command =>
            {
                var value = command.ExecuteScalar();
                // ChangeType throws when the value cannot become T (the text "abc" as int), and
                // Run logs and rethrows that exception. For T = int, a missing row gives 0, the
                // same as a stored 0.
                return value == null || value == DBNull.Value ? default : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            });
        }

        public List<T> GetItemsByDataReader<T>(string sql, CommandType type, params SPParameter[] spparameters) where T : IWSDataReaderMapper<T>, new()
        {
            return Run(sql, type, spparameters, command =>
            {
                var items = new List<T>();
                using (var reader = command.ExecuteReader())
                {
                    // Only the first result set is read here, unlike the string overload below.
                    while (reader.Read())
                    {
                        // A fresh T is made for each row, and the object its mapper returns is
                        // what goes into the list.
                        items.Add(new T().GetDataReaderMappedObject(_dataReaderHandlerUtility, reader));
                    }
                }
                return items;
            });
        }

        /// <summary>
        /// The first column of every row of every result set, as text.
        /// </summary>
        public List<string> GetItemsByDataReader(string sql, CommandType type, params SPParameter[] spparameters)
        {
            return Run(sql, type, spparameters, command =>
            {
                var items = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    // The first result set is read before NextResult is asked for. A batch with
                    // two SELECTs of 2 and 3 rows therefore yields 5 strings, and a NULL cell
                    // becomes an empty string.
                    do
                    {
                        while (reader.Read())
                        {
                            items.Add(Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture));
                        }
                    } while (reader.NextResult());
                }
                return items;
            });
        }

        private TResult Run<TResult>(string sql, CommandType type, SPParameter[] spparameters, Func<SqlCommand, TResult> action)
        {
            try
            {
                // The delegate runs inside these usings, so readers are consumed before the
                // connection closes.
                using (var connection = _connectionFactory.GetSqlConnection())
                using (var command = new SqlCommand(sql, connection) { CommandType = type })
                {
                    foreach (var parameter in spparameters)
                    {
                        // A null value is sent as DBNull.Value because SqlClient treats a
                        // parameter whose Value is null as not supplied. AddWithValue infers the
                        // SQL type from the CLR value.
                        command.Parameters.AddWithValue(parameter.ParamName, (object)parameter.Value ?? DBNull.Value);
                    }
                    // The connection opens only after the parameters are bound, so open failures
                    // such as a wrong server name also reach the catch below.
                    connection.Open();
                    return action(command);
                }
            }
            catch (Exception ex)
            {
                _log.Write("Database command failed:", ex);
                // The bare throw keeps the original exception and stack trace, for example a
                // SqlException, for the caller.
                throw;
            }
        }
    }
}
