using System;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// A delegate method that is called before download should start. Return value instructs if it is ok to start the
    /// download now
    /// </summary>
    public delegate Boolean DownloadThrottleCallback();

}
