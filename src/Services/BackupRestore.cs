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
                Execute(serverName, $"BACKUP DATABASE [{databaseName}] TO DISK = @file", filePath);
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
                Execute(serverName, $"ALTER DATABASE [{databaseName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; " +
                    $"RESTORE DATABASE [{databaseName}] FROM DISK = @file WITH REPLACE; " +
                    $"ALTER DATABASE [{databaseName}] SET MULTI_USER", backupFilePath);
                log.Info(nameof(RestoreDatabase), UserService.username, $"Server:{serverName};Database:{databaseName};File:{backupFilePath}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(RestoreDatabase), UserService.username, $"Server:{serverName};Database:{databaseName};File:{backupFilePath}", "", ex);
                throw ex;
            }
        }

        private static void Execute(string serverName, string sql, string filePath)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(AppSettings.sql)
            {
                DataSource = serverName,
                InitialCatalog = "master"
            };
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@file", filePath);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
