/*
 * Defines a logger with six levels, from Trace to Fatal. Each level has an enabled flag and two
 * write calls, one of which also takes an exception.
 */
namespace Quartz
{
    using System;

    /// <summary>
    /// A logger, as handed out by <see cref="LogManager"/>.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Checking one of these flags first lets a caller skip building a message for a level that
        /// is off.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsTraceEnabled { get; }
        bool IsWarnEnabled { get; }

        /// <summary>
        /// The message is typed as object, not string.
        /// </summary>
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Trace(object message);
        void Trace(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
    }
}
