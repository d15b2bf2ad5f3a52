/*
 * Drives DataRepositoryService against RecordingHandler instead of a database, so each test
 * asserts on the SQL text and parameters the service would send. The tests cover splitting a
 * script on GO lines and refusing an empty or missing path with two log lines. They also cover
 * writing a profile as an UPDATE per entry followed by an INSERT, where the handler's UpdatedRows
 * decides whether the INSERT is sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlsaNex.Shared.DBRepository;
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    public class DataRepositoryServiceTests
    {
        /// <summary>Records each command in place of SQL Server; an UPDATE touches the rows it is told.</summary>
        private class RecordingHandler : IDataRepositoryHandler
        {
            /// <summary>
            /// Commands are kept in the order sent, with their parameter arrays as passed.
            /// </summary>
            public List<(string Sql, SPParameter[] Parameters)> Commands { get; } = new List<(string, SPParameter[])>();
            public int UpdatedRows { get; set; }

            public int ExecuteNonQuery(string sql, CommandType type, params SPParameter[] spparameters)
            {
                Commands.Add((sql, spparameters));
                // Every UPDATE reports UpdatedRows (0 unless a test sets it), and any other
                // command reports -1.
                return sql.StartsWith("UPDATE") ? UpdatedRows : -1;
            }

            /// <summary>
            /// These tests must not read from the database, so every read throws.
            /// </summary>
            public T GetItem<T>(string sql, CommandType type, params SPParameter[] spparameters) => throw new NotSupportedException();
            public List<T> GetItemsByDataReader<T>(string sql, CommandType type, params SPParameter[] spparameters) where T : IWSDataReaderMapper<T>, new() => throw new NotSupportedException();
            public List<string> GetItemsByDataReader(string sql, CommandType type, params SPParameter[] spparameters) => throw new NotSupportedException();
        }

        private readonly RecordingHandler _handler = new RecordingHandler();
        private readonly RecordingLog _log = new RecordingLog();

        private DataRepositoryService CreateService() => new DataRepositoryService(_handler, new HostingSystem(), _log);

        [Fact]
        public void SqlScriptIsSentInBatchesSplitOnGoLines()
        {
            using (var folder = new TempFolder())
            {
                // This script mixes CRLF and LF line endings, a lowercase go and a GO padded with
                // blanks. The expected batches show that the carriage returns are dropped and
                // lines are joined with \n. They also show that GO is matched regardless of case
                // and surrounding blanks, and that a trailing GO yields no empty batch.
                var script = folder.Write("update.sql", "CREATE TABLE a (x int)\r\ngo\r\nINSERT INTO a VALUES (1)\nINSERT INTO a VALUES (2)\n  GO  \n");

                Assert.True(CreateService().ExecSqlScripts(script));

                Assert.Equal(new[] { "CREATE TABLE a (x int)\n", "INSERT INTO a VALUES (1)\nINSERT INTO a VALUES (2)\n" }, _handler.Commands.Select(c => c.Sql));

                _handler.Commands.Clear();
                // This script ends without GO, and its last batch must still be sent.
                Assert.True(CreateService().ExecSqlScripts(folder.Write("last.sql", "CREATE TABLE b (x int)\nGO\nINSERT INTO b VALUES (1)\n")));
                Assert.Equal(new[] { "CREATE TABLE b (x int)\n", "INSERT INTO b VALUES (1)\n" }, _handler.Commands.Select(c => c.Sql));
            }
        }

        [Fact]
        public void SqlScriptWithoutPathOrFileIsRefused()
        {
            // Both calls must fail before the handler sees any command, and they must log exactly
            // these two lines, in this order.
            Assert.False(CreateService().ExecSqlScripts(""));
            Assert.False(CreateService().ExecSqlScripts("/no/such/script.sql"));

            Assert.Empty(_handler.Commands);
            Assert.Equal(new[] { "File Path of SQL Script could not be null", "File: /no/such/script.sql does not exist" }, _log.Lines);
        }

        [Fact]
        public void ProfileIsInsertedWhereTheUpdateTouchedNoRowAndSkipsValidityEntries()
        {
            var profile = new SortedDictionary<string, string> { { "CompanyName", "Fennotra Test" }, { "IsValid", "true" }, { "Message", "ok" } };

            CreateService().UpdateZzProfile(profile, "8351");

            // The first command is the CREATE TABLE. Each later command is reduced to its keyword
            // plus parameter 0 = parameter 1, for example "UPDATE CompanyName=Fennotra Test".
            var written = _handler.Commands.Skip(1).Select(c => c.Sql.Split(' ')[0] + " " + c.Parameters[0].Value + "=" + c.Parameters[1].Value).ToList();
            Assert.Contains("CREATE TABLE [dbo].[zzProfile]", _handler.Commands[0].Sql);
            // With UpdatedRows at 0, each UPDATE is followed by an INSERT of the same pair. The
            // dictionary is sorted, so CompanyName comes first.
            Assert.Equal(new[] { "UPDATE CompanyName=Fennotra Test", "INSERT CompanyName=Fennotra Test" }, written.Take(2));
            Assert.Contains("UPDATE HTTPPort=8351", written);
            // Reading profile["FennotraServer"] after the call requires the service to have added
            // that key to the dictionary passed in; otherwise this line throws
            // KeyNotFoundException. The URL joins that value with port 8351.
            Assert.Contains("INSERT FennotraServerUrl=http://" + profile["FennotraServer"] + ":8351", written);
            // The IsValid and Message entries must be neither updated nor inserted.
            Assert.DoesNotContain(written, w => w.Contains("IsValid") || w.Contains("Message"));
        }

        [Fact]
        public void ProfileEntryThatTheUpdateTouchedIsNotInsertedAgain()
        {
            // Each UPDATE now reports one row touched, so no entry needs an INSERT.
            _handler.UpdatedRows = 1;

            CreateService().UpdateZzProfile(new SortedDictionary<string, string> { { "CompanyName", "Fennotra Test" } }, "");

            Assert.DoesNotContain(_handler.Commands, c => c.Sql.StartsWith("INSERT"));
        }
    }
}
