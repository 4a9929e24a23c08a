/*
 * Backs up and restores a SQL Server database to and from a file path on the server. Both public
 * methods hand their statement to Execute, which connects to master on the given server and binds
 * the database name and file path as parameters. Each logs success or failure with
 * UserService.username and rethrows the error.
 */
using System;
using System.Data.SqlClient;

namespace WorkingHours.Services
{
    public static class BackupRestore
    {
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(BackupRestore)));

        public static void BackupDatabase(string serverName, string databaseName, string filePath)
        {
            try
            {
                Execute(serverName, "BACKUP DATABASE @database TO DISK = @file", databaseName, filePath);
                log.Info(nameof(BackupDatabase), UserService.username, $"Server:{serverName};Database:{databaseName};File:{filePath}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(BackupDatabase), UserService.username, $"Server:{serverName};Database:{databaseName};File:{filePath}", "", ex);
                throw ex;
            }
        }

        public static void RestoreDatabase(string serverName, string databaseName, string backupFilePath)
        {
            try
            {
                // The name is used in ALTER DATABASE as an identifier, which cannot be a
                // parameter, so it is bracketed with each ] doubled; for example a]b becomes
                // [a]]b].
                string name = "[" + databaseName.Replace("]", "]]") + "]";
                // Single-user mode with immediate rollback drops other connections so RESTORE WITH
                // REPLACE can overwrite the database, and multi-user mode is set again after it.
                Execute(serverName, $"ALTER DATABASE {name} SET SINGLE_USER WITH ROLLBACK IMMEDIATE; " +
                    "RESTORE DATABASE @database FROM DISK = @file WITH REPLACE; " +
                    $"ALTER DATABASE {name} SET MULTI_USER", databaseName, backupFilePath);
                log.Info(nameof(RestoreDatabase), UserService.username, $"Server:{serverName};Database:{databaseName};File:{backupFilePath}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(RestoreDatabase), UserService.username, $"Server:{serverName};Database:{databaseName};File:{backupFilePath}", "", ex);
                throw ex;
            }
        }

        private static void Execute(string serverName, string sql, string databaseName, string filePath)
        {
            // Other settings come from AppSettings.sql. Only the server changes, and the catalog
            // becomes master, so the connection does not hold the database being restored.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(AppSettings.sql)
            {
                DataSource = serverName,
                InitialCatalog = "master"
            };
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // Zero means no time limit, so a long backup or restore is not cut off.
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@database", databaseName);
                command.Parameters.AddWithValue("@file", filePath);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
