/*
 * Lets type T build a T from one SqlDataReader row.
 */
namespace AlsaNex.Shared.DBRepository
{
    using System.Data.SqlClient;

    public interface IWSDataReaderMapper<T>
    {
        T GetDataReaderMappedObject(IWSDataReaderHandlerUtility datautility, SqlDataReader reader);
    }
}
