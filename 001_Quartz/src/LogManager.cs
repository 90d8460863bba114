namespace Quartz
{
    using System;

    /// <summary>
    /// The main class to use for getting a logger.
    /// </summary>
    public static class LogManager 
    {
        /// <summary>
        /// Get a named logger instance
        /// </summary>
        /// <param name="type">type for which to create an <see cref="ILog"/> instance</param>
        /// <returns>An <see cref="ILog"></see> instance</returns>
        public static ILog GetLogger(Type type)
        {
            // Every type gets the same shared logger, so the type argument has no effect on where
            // or how messages are written.
            return _Log;
        }

        /// <summary>
        /// Created once per process, so the application settings are read a single time, at first
        /// use of this class.
        /// </summary>
        private static ILog _Log = new TextLog();
    }
}
