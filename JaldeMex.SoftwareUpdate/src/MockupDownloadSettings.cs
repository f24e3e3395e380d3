namespace JaldeMex.SoftwareUpdate
{
    public interface IDownloadSettings
    {
        /// <summary>
        /// This property identifies the status of the check box "Automatic download for recommanded updates"
        /// </summary>
        bool IsCheckedAutomaticDownload { get; }
    }

    public class MockupDownloadSettings : IDownloadSettings
    {
        public MockupDownloadSettings()
        {
        }

        /// <summary>
        /// Always true, so code under test always sees automatic download of recommended updates as
        /// enabled.
        /// </summary>
        public bool IsCheckedAutomaticDownload => true;
    }
}
