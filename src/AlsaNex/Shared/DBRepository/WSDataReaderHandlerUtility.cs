/*
 * Reads one column by name, turning DBNull into default(T), such as 0 for int or null for string.
 */
namespace AlsaNex.Shared.DBRepository
{
    using System;
    using System.Data;

    public class WSDataReaderHandlerUtility : IWSDataReaderHandlerUtility
    {     
        public T GetDataFromReader<T>(IDataReader reader, string columnName)
        {
            if (reader[columnName] == DBNull.Value)
            {
                return default;
            }

            // This is an unboxing cast, so T must match the column's runtime type or its nullable
            // form.
            return (T)reader[columnName];
        }
    }
}
