using System.ServiceModel;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    ///   An interface for the background sesu
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IBackgroundSesu
    {
        /// <summary>
        ///   This method checks if a background sesu is running
        /// </summary>
        /// <param name="pid">The process id of the caller</param>
        [OperationContract]
        bool Ping(int pid);

        /// <summary>
        ///   This method is called from the caller to give the background parameters.
        ///   Sesu will test if the parameters are identic to its own but only in in case of no requested downloads
        ///   If the parameters are the same the method will return false else the method will return true.
        /// </summary>
        /// <param name="args">That parameters which are given from the caller process</param>
        [OperationContract]
        bool EvaluateCommandLine(string[] args);
    }
}
