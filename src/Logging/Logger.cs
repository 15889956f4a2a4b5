/*
 * Sets up log4net in code so that every message is appended as one formatted line to a file under
 * the data tree's log folder. Write forwards at Info level and Debug at Debug level, both to the
 * logger named for the type passed to Initialize. Initialize must run before either call, because
 * both use log.
 */
using System;
using System.IO;

using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;

namespace PrineNo.Logging
{
    /// <summary>
    /// ILog over log4net: every message goes to LOG_FILE_NAME in the data tree's log folder.
    /// </summary>
    public class Logger : ILog
    {
        public const string LOG_FILE_NAME = "melteren-updates.log";

        private log4net.ILog log;

        public void Initialize(Type t)
        {
            // %-5level pads the level name to five characters, which is why an info line reads
            // "INFO  PrineNo..." with two spaces before the logger name.
            PatternLayout layout = new PatternLayout("%date %-5level %logger - %message%newline");
            layout.ActivateOptions();
            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(PrineNoUtil.GetAppDataHome(), PrineNoConstants.LOG_HOME, LOG_FILE_NAME);
            appender.Layout = layout;
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            log = LogManager.GetLogger(t);
        }

        public void Write(Object message)
        {
            log.Info(message);
        }

        public void Debug(Object message)
        {
            log.Debug(message);
        }
    }
}
