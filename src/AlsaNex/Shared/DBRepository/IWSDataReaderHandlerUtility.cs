/*
 * Declares a typed read of one named column from a data reader.
 */
namespace AlsaNex.Shared.DBRepository
{
    using System.Data;

    public interface IWSDataReaderHandlerUtility
    {
        T GetDataFromReader<T>(IDataReader reader, string columnName);
    }
}
