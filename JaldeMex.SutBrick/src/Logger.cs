namespace JaldeMex.SutBrick
{
    /// <summary>
    /// Logger calls the logging mechanisms that the application hands over; a message is dropped
    /// when no logger is set.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// method template
        /// </summary>
        /// <param name="msg">message that will be logged</param>
        public delegate void LogMethod(string msg);

        /// <summary>
        /// Fatal level message logging
        /// </summary>
        public static LogMethod FatalLogger;
        /// <summary>
        /// Error level message logging
        /// </summary>
        public static LogMethod ErrorLogger;
        /// <summary>
        /// Warn level message logging
        /// </summary>
        public static LogMethod WarnLogger;
        /// <summary>
        /// Info level message logging
        /// </summary>
        public static LogMethod InfoLogger;

        internal static void LogError(string msg)
        {
            if (ErrorLogger != null)
            {
                ErrorLogger(msg);
            }
        }
        internal static void LogWarning(string msg)
        {
            if (WarnLogger != null)
            {
                WarnLogger(msg);
            }
        }
        internal static void LogInfo(string msg)
        {
            if (InfoLogger != null)
            {
                InfoLogger(msg);
            }
        }
    }
}
