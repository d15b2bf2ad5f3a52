/*
 * Runs setup-time SQL Server work through the injected repository handler. It checks whether a
 * database exists or can be read, reads version, site and profile values, runs script files, and
 * writes profile rows. Each method builds a T-SQL string, binds SPParameter values where it has
 * any, and passes the command to the handler's GetItem, GetItemsByDataReader or ExecuteNonQuery.
 * The folder overload of ExecSqlScripts calls the stored procedure that PreInstallSqlObjects
 * creates, so that procedure must already exist in the target database. UpdateZzProfile creates
 * and fills the zzProfile table, and IsInitInstallation reads it.
 */
using AlsaNex.Setup.Shared.Helper;
using AlsaNex.Shared.DBRepository;
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace AlsaNex.Shared.Services
{
    public class DataRepositoryService : IDataRepositoryService
    {
        private readonly ILog _log;
        private readonly IDataRepositoryHandler _wSDBRepositoryHandler;
        private readonly IHostingSystem _hostingSystem;
        public DataRepositoryService(IDataRepositoryHandler wSDBRepositoryHandler, IHostingSystem hostingSystem, ILog log)
        {
            _wSDBRepositoryHandler = wSDBRepositoryHandler;
            _log = log;
            _hostingSystem = hostingSystem;
        }


        /// <summary>
        /// Counts the rows in the named database's own INFORMATION_SCHEMA.TABLES, so the query
        /// depends on the connection being able to open that database. Closing brackets are doubled
        /// so the name stays inside one bracketed identifier: "a]b" becomes [a]]b]. A null name
        /// gives empty brackets. The result is true only when the count is at least one, so a
        /// database with no tables also returns false.
        /// </summary>
        public bool CheckAccess(string dbName)
        {
            
            string query =
                      "SELECT Count(*) FROM [" + (dbName ?? string.Empty).Replace("]", "]]") + "].[INFORMATION_SCHEMA].[TABLES]";

            return _wSDBRepositoryHandler.GetItem<int>(query,
                      CommandType.Text) >=1;
        }

        public bool DatabaseExists(string dbName)
        {

            // DB_ID gives the id of the named database or NULL when there is no such name. An id
            // of 1 or more counts as existing.
            string query =
                      "SELECT DB_ID(@DbName)";
            var parameters = new List<SPParameter>() { new SPParameter() { ParamName = "@DbName", Value = dbName ?? string.Empty } };
            return _wSDBRepositoryHandler.GetItem<int>(query,
                      CommandType.Text, parameters.ToArray()) >= 1;
        }

        /// <summary>
        /// The Hashtable values are cast to string. A missing key yields null, which becomes an
        /// empty string parameter. A value of another type makes the cast throw before any logging.
        /// </summary>
        public void ExecSqlScripts(string scriptsFolder, string appCode, Hashtable SrvData)
        {
            var dbname = (string)SrvData["DBName"];
            var dbUsername = (string)SrvData["DBUserName"];
            var dbPassword = (string)SrvData["DBPassword"];
            _log.Write("Scripts   Folder: " + scriptsFolder) ;
            var updateFolder = AppHelper.GetUNCPath(scriptsFolder);
            // A second path conversion is tried only when the first one returned the folder
            // unchanged and the path is on drive C.
            if (scriptsFolder == updateFolder && updateFolder.ToUpper().StartsWith(@"C:\"))
            {
                updateFolder = AppHelper.GetUNCPath2(scriptsFolder);
            }
            _log.Write("Scripts UNC Path: " + updateFolder);
            // The existence check runs in this process against the converted path. The stored
            // procedure later lists the same path from the database server.
            if (Directory.Exists(updateFolder))
            {
                // Calls the procedure created by PreInstallSqlObjects. It runs every file in the
                // folder whose name starts with appCode, in name order.
                var cmdStr = "EXEC [dbo].[run_sql_scripts_from_directory_v3] @directoryPath =  @DirPath, @username = @DbUser, @password = @DbPassword, @database = @DbName,  @AppCode = @Code";
                var parameters = new List<SPParameter>()
                {
                    new SPParameter() { ParamName = "@DirPath", Value = updateFolder ?? string.Empty },
                    new SPParameter() { ParamName = "@DbUser", Value = dbUsername ?? string.Empty },
                    new SPParameter() { ParamName = "@DbPassword", Value = dbPassword ?? string.Empty },
                    new SPParameter() { ParamName = "@DbName", Value = dbname ?? string.Empty },
                    new SPParameter() { ParamName = "@Code", Value = appCode ?? string.Empty }
                };
                var messages = _wSDBRepositoryHandler.GetItemsByDataReader(cmdStr, CommandType.Text, parameters.ToArray());

                // Only enumerating and logging the returned rows is guarded. An exception from the
                // GetItemsByDataReader call above propagates to the caller.
                try
                {
                    foreach(var message in messages)
                    {
                        _log.Write(message);
                    }
                }
                catch (Exception e)
                {
                    // This logs the command text with parameter names only, not the bound values.
                    _log.Write("ExecSqlScripts: " + cmdStr);
                    _log.Write("ExecSqlScripts: " + e.Message);
                }
            }
            else
            {
                _log.Write("Scripts Folder does not exist: " + updateFolder);
            }
        }

        /// <summary>
        /// Runs a script file as separate batches split on GO lines and reports success as a bool.
        /// Failures are logged, not thrown.
        /// </summary>
        public bool ExecSqlScripts(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                _log.Write("File Path of SQL Script could not be null");
                return false;
            }
            if (!_hostingSystem.FileExist(filePath))
            {
                _log.Write("File: " + filePath + " does not exist");
                return false;
            }
            try
            {
                string query = string.Empty;
                var sqlFileContent = _hostingSystem.ReadAllText(filePath);
                // Splitting on both "\r" and "\n" with RemoveEmptyEntries handles CRLF files and
                // drops blank lines, and each kept line gets "\n" appended. Example: "CREATE TABLE
                // T(x int)\r\nGO\r\nINSERT T VALUES(1)" sends "CREATE TABLE T(x int)\n" at the GO
                // line, then "INSERT T VALUES(1)\n" after the loop. A line such as "GO 5" is not a
                // separator and stays in the batch.
                var queries = sqlFileContent.Split(new[] { "\n","\r" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in queries)
                {
                    if (item.ToUpperInvariant().Trim().Equals("GO"))//split on new query, always look for "GO" keyword in SQL File 
                    {
                        _wSDBRepositoryHandler.ExecuteNonQuery(query, CommandType.Text);
                        query = string.Empty;
                    }
                    else
                        query += item + "\n";
                }
                // Sends any text after the last GO. A remainder that is only whitespace is
                // skipped.
                if (!string.IsNullOrWhiteSpace(query))
                {
                    _wSDBRepositoryHandler.ExecuteNonQuery(query, CommandType.Text);
                }
                // Each batch is sent on its own with no surrounding transaction, so batches that
                // ran before a failing one stay applied when false is returned.
                return true;
            }
            catch (Exception e)
            {
                _log.Write("Error to execute SQL script: " + _hostingSystem.GetFileName(filePath) + ", Message: " + e.Message);
                return false;
            }
        }

        

        public string GetAccountCode()
        {
            // Takes the SiteID of the most recently modified settings row in a fixed, named
            // database, not the one passed to other methods.
            string sqlCmd = "SELECT TOP 1 SiteID FROM [FennotraConstructionDM].[dbo].[ADM_CompanySettings] ORDER BY ETLDateModified DESC";
            
           string siteId = _wSDBRepositoryHandler.GetItem<string>(sqlCmd, CommandType.Text);
            return siteId;
        }

        public int GetLatestSqlVersionHistory(string targetSchema)
        {
            // When _VersionHistory exists, ISNULL turns "no rows for this schema" into 0. When the
            // table is missing, the batch selects nothing, and the returned value is whatever the
            // handler's GetItem gives for an empty result.
            string cmdText = @"IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[_VersionHistory]') AND type in (N'U'))
                                BEGIN
	                                SELECT ISNULL(Max(Version), 0) FROM dbo.[_VersionHistory] WHERE TargetSchema = @TargetSchema
                                END";
            var parameters = new List<SPParameter>() { new SPParameter() { ParamName = "@TargetSchema", Value = targetSchema } };
            int version = _wSDBRepositoryHandler.GetItem<int>(cmdText, CommandType.Text, parameters.ToArray());
            return version;
        }

        /// <summary>
        /// Returns true when zzProfile does not exist. Otherwise it returns true only if a row has
        /// Name equal to appCode and Value equal to 0. Value is varchar, so SQL Server converts it
        /// to int for this comparison. Example: a row (appCode, '0') gives true, while a row
        /// (appCode, '1') or no row gives false.
        /// </summary>
        public bool IsInitInstallation(string appCode)
        {
            var isInitializing = true;
            string query = "SELECT Count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[zzProfile]') AND type in (N'U')";
            var count = _wSDBRepositoryHandler.GetItem<int>(query, CommandType.Text);
            if(count > 0)
            {
                query = "SELECT COUNT(*) From [dbo].[zzProfile] WHERE Name=@Name and Value=0";
                var parameters = new List<SPParameter>() { new SPParameter() { ParamName = "@Name", Value = appCode ?? string.Empty } };
                isInitializing = _wSDBRepositoryHandler.GetItem<int>(query, CommandType.Text, parameters.ToArray()) > 0;
            }
            return isInitializing;
        }


        public void PreInstallSqlObjects(string dbName)
        {
            const string procedureName = "RUN_SQL_SCRIPTS_FROM_DIRECTORY_V3";
            const string schema = "DBO";
            // INFORMATION_SCHEMA.ROUTINES lists only routines of the connection's current
            // database. The count is therefore non-zero only when dbName names that database and
            // the procedure is already there. The constant names are formatted into the text, and
            // dbName is bound as a parameter.
            string query = string.Format("Select count(*) From INFORMATION_SCHEMA.ROUTINES Where ROUTINE_NAME = '{0}' and ROUTINE_SCHEMA = '{1}' and ROUTINE_CATALOG = @DbName", procedureName, schema);
            var parameters = new List<SPParameter>() { new SPParameter() { ParamName = "@DbName", Value = dbName ?? string.Empty } };
            var count = _wSDBRepositoryHandler.GetItem<int>(query, CommandType.Text, parameters.ToArray());
            if (count == 0)
            {
                // The procedure turns on xp_cmdshell through sp_configure and lists the folder
                // with "dir /b" into the global temp table ##SQLFiles. It then walks the distinct
                // names whose upper-cased form starts with @AppCode, in name order, for example
                // APP001.sql before APP002.sql. Each file runs through sqlcmd against this server
                // with the given login and database. Double quotes in those arguments are doubled
                // so each stays inside its quoted argument. The "" pairs in this verbatim string
                // become single " characters in the SQL.
                string queryCreate = @"
                                                  CREATE PROCEDURE [dbo].[run_sql_scripts_from_directory_v3](
                                                    @directoryPath varchar(2000),
                                                    @username varchar(100),
                                                    @password varchar(100),
                                                    @database varchar(100),
                                                    @AppCode nvarchar(10)
                                                    )
                                                AS
 
                                                    -- To allow advanced options to be changed.
                                                EXEC sp_configure 'show advanced options', 1
 
                                                RECONFIGURE
 
                                                -- To enable the feature.
                                                EXEC sp_configure 'xp_cmdshell', 1
 
                                                -- To update the currently configured value for this feature.
                                                RECONFIGURE
 
                                                declare @commandPath varchar(200)
                                                set @commandPath='dir /b ""' + @directoryPath  + '""'

                                                    BEGIN TRANSACTION
                                                        CREATE TABLE ##SQLFiles ( SQLFileName VARCHAR(2000))
                                                        INSERT INTO ##SQLFiles
                                                        EXECUTE master.dbo.xp_cmdshell @commandPath 

                                                        DECLARE cFiles CURSOR LOCAL FOR
                                                                SELECT DISTINCT[SQLFileName]
                                                                FROM ##SQLFiles
                                                                WHERE[SQLFileName] IS NOT NULL AND
                                                                        [SQLFileName] != 'NULL'
                                                                     AND 
                                                                     UPPER([SQLFileName]) LIKE (@AppCode+'%')
                                                                ORDER BY[SQLFileName]


                                                        DECLARE @vFileName            VARCHAR(200)
                                                        DECLARE @vSQLStmt             VARCHAR(4000)


                                                        OPEN cFiles
                                                        FETCH NEXT FROM cFiles INTO @vFileName
                                                        WHILE @@FETCH_STATUS = 0
                                                        BEGIN
                                                                Declare @hostName varchar(50)
                                                                select @hostName = @@SERVERNAME

                                                                SET @vSQLStmt = 'sqlcmd -S ' + @hostName + ' -U ""' + REPLACE(@username, '""', '""""') + '"" -P ""' + REPLACE(@password, '""', '""""') + '"" -d ""' + REPLACE(@database, '""', '""""') + '"" -i ""' + @directoryPath + '\' + @vFileName + '""'
                                                                EXECUTE master.dbo.xp_cmdshell @vSQLStmt

                                                                FETCH NEXT FROM cFiles INTO @vFileName
                                                        END

                                                        CLOSE cFiles
                                                        DEALLOCATE cFiles

                                                        DROP TABLE ##SQLFiles
                                                COMMIT TRANSACTION";
                _wSDBRepositoryHandler.ExecuteNonQuery(queryCreate, CommandType.Text);
            }
        }

        /// <summary>
        /// Writes three computed keys into the caller's dictionary before saving it, so the caller
        /// sees them afterwards.
        /// </summary>
        public void UpdateZzProfile(SortedDictionary<string, string> appProfile, string httpPort)
        {
            appProfile["FennotraServer"] = System.Net.Dns.GetHostEntry("").HostName;
            appProfile["HTTPPort"] = string.IsNullOrWhiteSpace(httpPort) ? "" : httpPort;
            appProfile["FennotraServerUrl"] = string.Format(@"http://{0}:{1}", appProfile["FennotraServer"], appProfile["HTTPPort"]);
            // Creates zzProfile only when it is missing. Name is the primary key, up to 50
            // characters, and Value holds up to 500.
            string query = @"
                                       IF  NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[zzProfile]') AND type in (N'U'))
                                       CREATE TABLE [dbo].[zzProfile](
                                          [Name] [varchar](50) NOT NULL,
                                          [Value] [varchar](500) NULL,
                                       CONSTRAINT [PK_zzProfile] PRIMARY KEY CLUSTERED
                                          (
                                             [Name] ASC
                                           )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                           ) ON [PRIMARY]
                                               ";
            
            // This runs outside the try, so a failure creating the table propagates to the caller.
            _wSDBRepositoryHandler.ExecuteNonQuery(query, CommandType.Text);
            try
            {
                foreach (KeyValuePair<string, string> entry in appProfile)
                {
                    if (!(entry.Key == "IsValid" || entry.Key == "Message"))
                    {
                        var parameters = new List<SPParameter>()
                        {
                            new SPParameter() { ParamName = "@Name", Value = entry.Key },
                            new SPParameter() { ParamName = "@Value", Value = entry.Value ?? string.Empty }
                        };
                        // Upsert by update-then-insert: an insert follows only when the update
                        // reports zero affected rows. The IsValid and Message keys are never
                        // stored, and null values are stored as empty strings.
                        var updateQuery = "UPDATE [dbo].[zzProfile] SET [Value]=@Value WHERE [Name]=@Name;";
                        var rowAffected = _wSDBRepositoryHandler.ExecuteNonQuery(updateQuery, CommandType.Text, parameters.ToArray());
                        if (rowAffected == 0)
                        {
                            var insertQuery = "INSERT INTO [dbo].[zzProfile] ([Name],[Value]) VALUES(@Name,@Value);";
                            _wSDBRepositoryHandler.ExecuteNonQuery(insertQuery, CommandType.Text, parameters.ToArray());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop. Entries written before it stay saved, and the
                // remaining entries are skipped with only this log line.
                _log.Write("UpdateZzProfile: " + e.Message);
            }
        }
    }
}
