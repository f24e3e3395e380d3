/*
 * Holds the saved state of one update as public fields, which XmlSerializer writes as attributes
 * of a single element, except the download path, which it writes as a child element.
 */
namespace JaldeMex.SoftwareUpdate
{
	using System;
	using System.Xml.Serialization;

	public class UpdateHistory
	{
		[XmlAttribute]
		public string Id;

		[XmlAttribute]
		public bool IsNew;

		[XmlAttribute]
		public bool IsHidden;

		[XmlAttribute]
		public bool IsPaused;

		[XmlAttribute]
		public bool IsCancelledOrPausedByUser;

		[XmlAttribute]
		public int NumberNotFetchedDuringChecks;

		[XmlAttribute]
		public int NumberImplicitDownloadErrors;

		[XmlAttribute]
		public DateTime ImplicitDownloadErrorLevel1LastReached;

		[XmlAttribute]
		public DateTime FirstDetected;

		[XmlAttribute]
		public int DownloadProgress;

		[XmlAttribute]
		public long BytesDownloaded;

		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		[XmlElement]
		public string LastSuccessfulDownloadPath = String.Empty;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances when reading.
		/// </summary>
		public UpdateHistory()
		{
		}
	}
}
