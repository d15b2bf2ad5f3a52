/*
 * Adds to the repository handler contract a reader query that returns plain string lists.
 */
using System.Collections.Generic;
using System.Data;
using AlsaNex.Shared.Models;

namespace AlsaNex.Shared.DBRepository
{
    public interface IDataRepositoryHandler : IWSDBRepositoryHandler {
        List<string> GetItemsByDataReader(string sql, CommandType type, params SPParameter[] spparameters);
    }
}
