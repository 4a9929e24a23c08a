/*
 * Wraps a log4net logger so each entry is one line of member name, user name, values and message
 * joined by semicolons. The constructor derives the logger's area once from its name. Info, Warn
 * and Error always write, while Debug writes only when that area is in the shared static
 * availableAreas set. Any exception thrown while building or writing a line is swallowed, so a
 * logging call cannot break its caller.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace WorkingHours.Services
{
    public class LoggerService
    {
        /// <summary>
        /// Shared by every instance: adding an area turns on Debug output for all loggers mapped to
        /// it, and while the set is empty every Debug call writes nothing.
        /// </summary>
        public static HashSet<LoggerAreas> availableAreas = new HashSet<LoggerAreas>();

        private readonly ILog log;
        private readonly LoggerAreas? area;

        public LoggerService(ILog log)
        {
            this.log = log;
            // Computed once per instance; a logger whose name matches no rule gets null and never
            // writes Debug lines.
            area = GetArea(log.Logger.Name);
        }

        public void Info(string memberName, string userName, string values = null, string customisedMessage = null)
        {
            Write(LogLevel.Info, memberName, userName, values, customisedMessage, null);
        }

        public void Warn(string memberName, string userName, string values = null, string customisedMessage = null)
        {
            Write(LogLevel.Warn, memberName, userName, values, customisedMessage, null);
        }

        public void Error(string memberName, string userName, string values = null, string customisedMessage = null, Exception exception = null)
        {
            Write(LogLevel.Error, memberName, userName, values, customisedMessage, exception);
        }

        public void Debug(string memberName, string userName, string values = null, string customisedMessage = null)
        {
            try
            {
                if (area.HasValue && availableAreas.Contains(area.Value))
                {
                    log.Debug(Line(memberName, userName, values, customisedMessage));
                }
            }
            catch
            {
            }
        }

        private void Write(LogLevel level, string memberName, string userName, string values, string customisedMessage, Exception exception)
        {
            try
            {
                string line = Line(memberName, userName, values, customisedMessage);
                switch (level)
                {
                    case LogLevel.Info:
                        log.Info(line);
                        break;
                    case LogLevel.Warn:
                        log.Warn(line);
                        break;
                    // Error and any other level land here with the exception, which may be null,
                    // in which case only the line is logged.
                    default:
                        log.Error(line, exception);
                        break;
                }
            }
            catch
            {
            }
        }

        private static string Line(string memberName, string userName, string values, string customisedMessage)
        {
            // Null parts become empty fields, e.g. Line("Save", "admin", null, "Done") gives
            // "Save;admin;;Done".
            return $"{memberName};{userName};{values};{customisedMessage}";
        }

        private static LoggerAreas? GetArea(string loggerName)
        {
            // Rules are tried in this order and the first match wins, so a name ending in
            // Communication is Communication even if it also starts with ControllerAR.
            if (loggerName.EndsWith("Communication"))
            {
                return LoggerAreas.Communication;
            }
            if (loggerName.StartsWith("ControllerAR") || loggerName == "ControllerCommon")
            {
                return LoggerAreas.Controllers;
            }
            if (loggerName.EndsWith("ReportWindow"))
            {
                return LoggerAreas.Reports;
            }
            if (loggerName == "EventService")
            {
                return LoggerAreas.Events;
            }
            return null;
        }
    }
}
