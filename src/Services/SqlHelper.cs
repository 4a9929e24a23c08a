/*
 * Lists the local SQL Server instances by reading the value names under the registry key for SQL
 * instance names, logging the list on success or the exception on failure before rethrowing it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WorkingHours.Services
{
    public static class SqlHelper
    {
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(SqlHelper)));

        public static IEnumerable<string> ListLocalSqlInstances()
        {
            try
            {
                List<string> instances = new List<string>();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
                {
                    // When the key is missing, the result is an empty list, not an error.
                    if (key != null)
                    {
                        foreach (string name in key.GetValueNames())
                        {
                            // The default instance MSSQLSERVER becomes an empty suffix and a named
                            // instance becomes a backslash plus its name, e.g. NAMED gives \NAMED.
                            instances.Add(name == "MSSQLSERVER" ? "" : "\\" + name);
                        }
                    }
                }

                log.Info(nameof(ListLocalSqlInstances), UserService.username, "Instances:" + string.Join(",", instances), "Success");
                return instances;
            }
            catch (Exception ex)
            {
                log.Error(nameof(ListLocalSqlInstances), UserService.username, null, "", ex);
                throw ex;
            }
        }
    }
}
