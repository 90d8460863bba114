/*
 * Appends timestamped plain-text log entries to files under a configured directory, with one
 * folder per local day and one file per level. Every public logging call builds the entry text and
 * a file name, then passes both to Write. Write drops any entry whose level is below LogLevel,
 * builds the path through GetLogFilePath, and makes up to three attempts to append. Calls that
 * carry an exception go to a separate file named after that exception's type.
 */
namespace Quartz
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;


    /// <summary>
    /// A log provider that logs to a simple log file.
    /// </summary>
    public class TextLog : ILog
    {
        public TextLog()
        {
            // The ?? only falls back when the LogPath key is absent; an empty LogPath value stays
            // empty and then falls to the default folder "Log" under the application base
            // directory.
            LogDirectory=System.Configuration.ConfigurationManager.AppSettings["LogPath"]
                ?? System.Configuration.ConfigurationManager.AppSettings["ExceptionLogPath"];

            if (string.IsNullOrEmpty(LogDirectory))
                LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

            // Enum.Parse here is case-sensitive, so the value must match a LogType name exactly
            // (or be a number); other text throws ArgumentException from the constructor. With no
            // value, Debug, Trace and Info entries are suppressed.
            string level = System.Configuration.ConfigurationManager.AppSettings["QuartzLogLevel"];
            if (string.IsNullOrEmpty(level))
                LogLevel = LogType.Warn;
            else
                LogLevel = (LogType)Enum.Parse(typeof(LogType), level);
        }

        /// <summary>
        /// LogLevel is left at default(LogType), which is 0 and below Debug (1), so this instance
        /// writes every level.
        /// </summary>
        public TextLog(string logDirectory)
        {
            LogDirectory = logDirectory;
        }

        /// <summary>
        /// 日志目录
        /// </summary>
        public string LogDirectory { get; set; }

        /// <summary>
        /// 日志级别
        /// </summary>
        public LogType LogLevel { get; set; }

        #region ILog Members

        /// <summary>
        /// All Is*Enabled properties return true whatever LogLevel is; level filtering only happens
        /// inside Write.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return true; }
        }

        public bool IsErrorEnabled
        {
            get { return true; }
        }

        public bool IsFatalEnabled
        {
            get { return true; }
        }

        public bool IsInfoEnabled
        {
            get { return true; }
        }

        public bool IsTraceEnabled
        {
            get { return true; }
        }

        public bool IsWarnEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// message.ToString() runs before Write checks the level, so a null message throws even
        /// when the entry would have been filtered out.
        /// </summary>
        public void Debug(object message)
        {
            Write(LogType.Debug, GetLogFileName(LogType.Debug), message.ToString());
        }

        public void Debug(object message, Exception exception)
        {
            // The entry text is the message, a newline, then exception.ToString(), and the file
            // name includes the exception's type name.
            Write(LogType.Debug, GetLogFileName(LogType.Debug, exception), message.ToString() + Environment.NewLine + exception.ToString());
        }

        public void Error(object message)
        {
            Write(LogType.Error, GetLogFileName(LogType.Error), message.ToString());
        }

        public void Error(object message, Exception exception)
        {
            Write(LogType.Error, GetLogFileName(LogType.Error, exception), message.ToString() + Environment.NewLine + exception.ToString());
        }

        public void Fatal(object message)
        {
            Write(LogType.Fatal, GetLogFileName(LogType.Fatal), message.ToString());
        }

        public void Fatal(object message, Exception exception)
        {
            Write(LogType.Fatal, GetLogFileName(LogType.Fatal, exception), message.ToString() + Environment.NewLine + exception.ToString());
        }

        public void Info(object message)
        {
            Write(LogType.Info, GetLogFileName(LogType.Info), message.ToString());
        }

        public void Info(object message, Exception exception)
        {
            Write(LogType.Info, GetLogFileName(LogType.Info, exception), message.ToString() + Environment.NewLine + exception.ToString());
        }

        public void Trace(object message)
        {
            Write(LogType.Trace, GetLogFileName(LogType.Trace), message.ToString());
        }

        public void Trace(object message, Exception exception)
        {
            Write(LogType.Trace, GetLogFileName(LogType.Trace, exception), message.ToString() + Environment.NewLine + exception.ToString());
        }

        public void Warn(object message)
        {
            Write(LogType.Warn, GetLogFileName(LogType.Warn), message.ToString());
        }

        public void Warn(object message, Exception exception)
        {
            Write(LogType.Warn, GetLogFileName(LogType.Warn, exception), message.ToString() + Environment.NewLine + exception.ToString());
        }
        #endregion

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="logName">日志名称</param>
        /// <param name="msg">格式信息</param>
        /// <param name="args">数据</param>
        private void Write(LogType logType, string logName, string msg, params object[] args)
        {
            // Comparison uses the enum's numeric values: with LogLevel Warn (4), Info (3) returns
            // here while Error (5) is written.
            if (logType < LogLevel)
                return;

            string filePath = GetLogFilePath(logName);

            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // The file is opened in append mode and closed after each entry, so every call
                    // reopens it.
                    using (StreamWriter sw = new StreamWriter(filePath, true, System.Text.Encoding.UTF8))
                    {
                        sw.WriteLine(DateTime.Now.ToString());
                        sw.WriteLine("------------------------------------------");
                        sw.WriteLine("LogType: {0}", logType);
                        // No caller passes args, so msg is written verbatim and braces in it are
                        // never treated as format placeholders.
                        if (args == null || args.Length == 0)
                            sw.WriteLine(msg);
                        else
                            sw.WriteLine(msg, args);
                        sw.WriteLine();
                    }
                    break;
                }
                catch(Exception)
                {
                    // After the third failure the entry is dropped silently and no exception
                    // reaches the caller.
                    if (i == 2)
                    {
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromMilliseconds(500)); // 休息片刻后，重试
                }
            }
        }

        private string GetLogFilePath(string logName)
        {
            // The day folder is created outside Write's retry loop, so a failure here propagates
            // to the logging caller.
            string dayDirectory = Path.Combine(LogDirectory, DateTime.Now.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(dayDirectory))
                Directory.CreateDirectory(dayDirectory);
            string filePath = Path.Combine(dayDirectory, logName);
            return filePath;
        }

        /// <summary>
        /// 根据日志类型获取日志文件名
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <returns>日志名称</returns>
        private string GetLogFileName(LogType logType)
        {
            // For example, Warn yields "Quartz.Warn.log".
            return string.Format("Quartz.{0}.log", logType);
        }

        /// <summary>
        /// 根据日志类型获取日志文件名
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <returns>日志名称</returns>
        private string GetLogFileName(LogType logType, Exception ex)
        {
            // For example, Error with an IOException yields "Quartz.Error.IOException.log"; Name
            // has no namespace, so same-named exception types share one file.
            return string.Format("Quartz.{0}.{1}.log", logType, ex.GetType().Name);
        }
    }

    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// These numeric values set the order used by the level check in Write, with Debug the
        /// lowest.
        /// </summary>
        Debug = 1,
        Trace = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Fatal = 6
    }
}
