namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Logger calls its different logging mechanisms if set either in FLX or in Software Update.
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

        /// <summary>
        /// Each Log method checks its delegate and does nothing when it is unset, so logging is
        /// optional and callers never need a null check. The field is read twice, so a delegate
        /// cleared from another thread between the check and the call can throw.
        /// </summary>
        internal static void LogFatal(string msg)
        {
            if (FatalLogger != null)
            {
                FatalLogger(msg);
            }
        }
        internal static void LogError(string msg)
        {
            if (ErrorLogger != null)
            {
                ErrorLogger(msg);
            }
        }
        internal static void LogWarn(string msg)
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
