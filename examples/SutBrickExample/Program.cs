using JaldeMex.SutBrick;
using JaldeMex.SutContracts;
using System;

namespace JaldeMex.SutBrickExample
{
    /// <summary>
    /// Creates a SutConnect, pings the SUT service and enqueues one counter.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Logger.ErrorLogger = msg => Console.WriteLine("SutBrick error: " + msg);
            Logger.WarnLogger = msg => Console.WriteLine("SutBrick warning: " + msg);
            Logger.InfoLogger = msg => Console.WriteLine("SutBrick info: " + msg);

            using (var sutConnect = new SutConnect())
            {
                string errorMessage;
                if (sutConnect.PingService(out errorMessage))
                {
                    Console.WriteLine("SUT service reached at " + SutGlobals.ServiceAddress);
                }
                else
                {
                    Console.WriteLine("SUT service can't be reached at " + SutGlobals.ServiceAddress + ": " + errorMessage);
                }

                var groupSelector = new GroupSelector(new Guid("5A0C3A8E-7D21-4B9F-9C1E-2F3D4B5A6C7D"), "1.0", "SutBrickExample");
                sutConnect.IncreaseProductCounter(groupSelector, "ExampleCounter");
                Console.WriteLine("Counter ExampleCounter enqueued, upload allowed by the Improvement Program setting: "
                    + ImprovementProgramWatcher.IsSutUploadAllowed);
            }
        }
    }
}
