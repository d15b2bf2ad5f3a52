/*
 * Declares a factory contract whose one method supplies SqlConnection objects.
 */
namespace AlsaNex.Shared.DBRepository
{
    using System.Data.SqlClient;
    using AlsaNex.Shared.Services.Interfaces;

    public interface IDBConnectionFactory
    {
        SqlConnection GetSqlConnection();
    }
}
