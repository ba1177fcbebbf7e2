/*
 * Configures log4net in code on first use and wraps one logger for info and error messages, which
 * all callers share through this singleton.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace HighWayIot.Log4net
{
    /// <summary>
    /// 日志：按天滚动写入程序目录下的logs文件夹
    /// </summary>
    public sealed class LogHelper
    {
        private static readonly Lazy<LogHelper> lazy = new Lazy<LogHelper>(() => new LogHelper());

        public static LogHelper Instance
        {
            get { return lazy.Value; }
        }

        private readonly ILog log;

        private LogHelper()
        {
            // Each line carries the date, thread and padded level; %exception appends the
            // exception text only when one is passed.
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
            layout.ActivateOptions();
            // MinimalLock holds the file only while writing, so other programs can open the log in
            // between writes; date rolling with the yyyyMMdd pattern starts a new file each day.
            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(AppContext.BaseDirectory, "logs", "log.txt"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "yyyyMMdd",
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            // ActivateOptions on the layout and on the appender must run before Configure,
            // otherwise their settings are not applied.
            appender.ActivateOptions();
            // Attaches the appender to this assembly's repository, so the logger obtained next
            // writes to the rolling file.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
            log = LogManager.GetLogger(typeof(LogHelper));
        }

        public void Info(string msg)
        {
            log.Info(msg);
        }

        public void Error(string msg)
        {
            log.Error(msg);
        }

        public void Error(string msg, Exception ex)
        {
            log.Error(msg, ex);
        }
    }
}
