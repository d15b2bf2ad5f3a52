/*
 * Declares three database calls, each taking SQL text, a command type and parameters: a non-query
 * returning int, a single-item fetch, and a reader query whose item type maps itself.
 */
using System.Collections.Generic;
using System.Data;
using AlsaNex.Shared.Models;

namespace AlsaNex.Shared.DBRepository
{
    public interface IWSDBRepositoryHandler
    {
        int ExecuteNonQuery(string sql, CommandType type, params SPParameter[] spparameters);
        T GetItem<T>(string sql, CommandType type, params SPParameter[] spparameters);
        List<T> GetItemsByDataReader<T>(string sql, CommandType type, params SPParameter[] spparameters) where T : IWSDataReaderMapper<T>, new();
    }
}
