/*
 * Defines the result codes of a command-line send: zero for success, minus one for failure, and
 * one when a new server was created.
 */
namespace JaldeMex.SoftwareUpdate {
	public enum SendCommandLineResult {
		/// <summary>
		///     When we have multiple attempts, we should specify the result when the new attempt was created.
		///     Otherwise the called application of the command line will run an indefinite loop.
		/// </summary>
		NewServerCreated = 1,

		/// <summary>
		///     In case of an error
		/// </summary>
		Failed = -1,

		/// <summary>
		///     Successful execution
		/// </summary>
		Succeeded = 0,

		/// <summary>
		///     An instance of SESU is already running and the command line was handed to it: the same as Succeeded
		/// </summary>
		InstanceOfSESUFound = Succeeded
	}
}
