/*
 * Checks the schema EF builds from WorkingHoursDBContext, and the salting of password hashes. The
 * schema test writes the model as EDMX without a server, takes its storage schema, and asks the
 * SQL Server provider for a create script. It then looks for two tables and a foreign key in that
 * script.
 */
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using WorkingHours.DAL;
using WorkingHours.Services;
using Xunit;

namespace WorkingHours.Tests
{
    public class DataTests
    {
        [Fact]
        public void CreateScriptHoldsTheTablesTheRawSqlNames()
        {
            // Never opened: the provider and its manifest token are given, so EF does not connect
            AppSettings.sql = "Data Source=nowhere;Initial Catalog=WorkingHoursDB;User ID=sa;Password=none";
            // The same token, 2008, is passed to CreateDatabaseScript below, so the model and the
            // script target the same server version.
            var info = new DbContextInfo(typeof(WorkingHoursDBContext), new DbProviderInfo("System.Data.SqlClient", "2008"));
            var edmx = new StringWriter();
            using (var context = info.CreateInstance())
            using (var writer = XmlWriter.Create(edmx))
            {
                EdmxWriter.WriteEdmx(context, writer);
            }
            // In EDMX the storage schema is the Schema element with a Provider attribute, and the
            // conceptual schema has none.
            var ssdl = XDocument.Parse(edmx.ToString()).Descendants().First(e => e.Name.LocalName == "Schema" && e.Attribute("Provider") != null);
            var script = SqlProviderServices.Instance.CreateDatabaseScript("2008", new StoreItemCollection(new[] { ssdl.CreateReader() }));

            Assert.Contains("create table [dbo].[Events]", script);
            Assert.Contains("create table [dbo].[EventWorkingSchedules]", script);
            // TRUNCATE TABLE EventWorkingSchedules needs no foreign key to point at it
            Assert.Contains("alter table [dbo].[EventWorkingSchedules] add constraint [Event_WorkingSchedule] foreign key ([Id]) references [dbo].[Events]([Id])", script);
        }

        [Fact]
        public void PasswordHashesOfTheSamePasswordDifferAndBothVerify()
        {
            byte[] first = UserService.GenerateSaltedHash("admin"), second = UserService.GenerateSaltedHash("admin");

            // Each call draws a new random salt, so two hashes of one password differ. Each still
            // verifies with its own salt, and a different password fails.
            Assert.False(UserService.CompareByteArrays(first, second));
            Assert.True(UserService.VerifyPassword("admin", first) && UserService.VerifyPassword("admin", second));
            Assert.False(UserService.VerifyPassword("admin1", first));
        }
    }
}
