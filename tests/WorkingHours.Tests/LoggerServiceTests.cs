/*
 * Checks that LoggerService writes Debug entries only for loggers in the chosen areas, while Error
 * entries are written regardless.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using System.Linq;
using WorkingHours.Services;
using Xunit;

namespace WorkingHours.Tests
{
    public class LoggerServiceTests
    {
        [Fact]
        public void DebugIsWrittenOnlyForTheChosenAreas()
        {
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LoggerServiceTests).Assembly), appender);
            // availableAreas is static, so it is emptied, limited to Reports, and emptied again
            // afterwards.
            LoggerService.availableAreas.Clear();
            LoggerService.availableAreas.Add(LoggerAreas.Reports);

            new LoggerService(LogManager.GetLogger("SerialCommunication")).Debug("Send", "admin", "Packet:01", "Success");
            new LoggerService(LogManager.GetLogger("DailyReportWindow")).Debug("Show", "admin", null, "Success");
            new LoggerService(LogManager.GetLogger("HomeWindow")).Error("Load", "admin", null, "", new System.Exception("x"));

            string[] loggers = { "SerialCommunication", "DailyReportWindow", "HomeWindow" };
            // Filtering by logger name drops unrelated events. The SerialCommunication debug entry
            // must be absent. Fields are joined by semicolons, a null field becomes empty, and the
            // exception is left out of the message.
            string[] lines = appender.GetEvents().Where(e => loggers.Contains(e.LoggerName)).Select(e => e.LoggerName + ":" + e.RenderedMessage).ToArray();
            Assert.Equal(new[] { "DailyReportWindow:Show;admin;;Success", "HomeWindow:Load;admin;;" }, lines);
            LoggerService.availableAreas.Clear();
        }
    }
}
