using System;
using System.Diagnostics;
using System.Reflection;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Starts SESU again and ends this process.
    /// </summary>
    public static class RestartSesu
    {
        /// <summary>
        /// Starts a new SESU process with the given arguments and ends this one. The pipe is
        /// closed first, so the new process does not hand its command line back to this one.
        /// </summary>
        public static void RestartSesuWithArguments(string arguments)
        {
            Global.Log.Info("RestartSesuWithArguments: restarting with '" + arguments + "'");
            LaunchManager.StopServer();
            Process.Start(Assembly.GetEntryAssembly().Location, arguments);
            Environment.Exit(0);
        }
    }
}
