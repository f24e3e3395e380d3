namespace JaldeMex.SoftwareUpdate
{
    using System.IO;
    using System.Reflection;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// Logging and locations shared by the application, the SUT service and the libraries.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The logger every part writes to. UseNonDefaultLoggingConfig replaces it with the logger
        /// named in its own configuration.
        /// </summary>
        public static ILog Log { get; private set; } = LogManager.GetLogger(typeof(Global));

        /// <summary>
        /// The folder this library was loaded from, which is the folder of the program using it.
        /// </summary>
        public static string GetExecutingAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Configures log4net from the given file and makes Log write to the logger named
        /// loggerName in it.
        /// </summary>
        public static void UseNonDefaultLoggingConfig(string loggingConfigPath, string loggerName)
        {
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), new FileInfo(loggingConfigPath));
            Log = LogManager.GetLogger(Assembly.GetExecutingAssembly(), loggerName);
        }

        /// <summary>
        /// Whether the application's background cycles run sped up for testing: set by the file
        /// SpeedupSesuCycles in the application's data folder, as the SUT service does with its
        /// SpeedupBackgroundThreads file.
        /// </summary>
        public static bool AreSesuCyclesInSpeedupMode()
        {
            string dataFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"JaldeMex\Software Update");
            return File.Exists(Path.Combine(dataFolder, "SpeedupSesuCycles"));
        }

        /// <summary>
        /// The version of the running application (the program that was started, else this
        /// library), as it is reported with the usage data.
        /// </summary>
        public static string GetSesuVersionForProfileUpload()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return program.GetName().Version.ToString();
        }
    }
}
