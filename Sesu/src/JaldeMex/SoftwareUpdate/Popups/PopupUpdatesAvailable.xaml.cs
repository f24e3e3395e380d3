namespace JaldeMex.SoftwareUpdate.Popups
{
	using System.Collections.ObjectModel;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;

	using JaldeMex.SesuBrick;
	using JaldeMex.SoftwareUpdate.Properties;

	/// <summary>
	/// Interaction logic for PopupUpdatesAvailable.xaml
	/// </summary>
	public partial class PopupUpdatesAvailable : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PopupUpdatesAvailable"/> class.
		/// </summary>
		public PopupUpdatesAvailable()
		{
			// The theme dictionary is assigned before InitializeComponent so that resource lookups
			// in the XAML can resolve against it. Assigning it afterwards would replace any
			// resources the XAML defines.
			this.Resources = Application.LoadComponent(new System.Uri("/BrandIdentity;component/Themes/Resources.xaml", System.UriKind.Relative)) as ResourceDictionary;

			this.InitializeComponent();
		}

		/// <summary>
		/// Gets height for new critical updates.
		/// </summary>
		/// <value>the height.</value>
		public double HeightNewCritical
		{
			get { return this.tblContentNewCritical.Height; }
		}

		/// <summary>
		/// Gets height for available critical updates.
		/// </summary>
		/// <value>the height.</value>
		public double HeightAvailableCritical
		{
			get { return this.tblContentAvailableCritical.Height; }
		}

		/// <summary>
		/// Gets height for new normal updates.
		/// </summary>
		/// <value>the height.</value>
		public double HeightNewNormal
		{
			get { return this.tblContentNewNormal.Height; }
		}

		/// <summary>
		/// Gets text for new critical Updates.
		/// </summary>
		/// <value>the respective text.</value>
		public string TextNewCritical
		{
			get { return this.tblContentNewCritical.Text; }
		}

		/// <summary>
		/// Gets text for available critical Updates.
		/// </summary>
		/// <value>the respective text.</value>
		public string TextAvailableCritical
		{
			get { return this.tblContentAvailableCritical.Text; }
		}

		/// <summary>
		/// Gets text for new normal Updates.
		/// </summary>
		/// <value>the respective text.</value>
		public string TextNewNormal
		{
			get { return this.tblContentNewNormal.Text; }
		}

		/// <summary>
		/// Method to check if download button is visible.
		/// </summary>
		/// <returns>true if yes</returns>
		public bool IsDownloadButtonVisible()
		{
			return this.btnStartDownload.Visibility == Visibility.Visible;
		}

		/// <summary>
		/// Updates the content.
		/// </summary>
		/// <param name="kind">The kind.</param>
		/// <returns>true when at least one supplied Update was available</returns>
		public bool UpdateContent(InformOnUpdateKind kind)
		{
			string header;
			// Set when a shown group still has an update left to download. It is the only thing
			// that keeps the download button visible.
			bool anyUpdateDownloadable = false;

			ReadOnlyCollection<ISesuUpdate> newCritical = PopupManager.Instance.NewCriticalUpdates;
			ReadOnlyCollection<ISesuUpdate> availableCritical = PopupManager.Instance.AvailableCriticalUpdates;
			ReadOnlyCollection<ISesuUpdate> newNormal = PopupManager.Instance.NewNormalUpdates;

			bool skipNewCritical = true;
			bool skipAvailbaleCritical = true;
			bool skipNewNormal = true;

			// Each flag in kind is tested on its own, so one call can fill any combination of the
			// three rows. A flag whose list is empty is logged and its row treated as skipped.
			if ((kind & InformOnUpdateKind.InformOnNewCritical) == InformOnUpdateKind.InformOnNewCritical)
			{
				if (newCritical.Count > 0)
				{
					header = newCritical.Count == 1 ? JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewCriticalUpdateAvailable : JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewCriticalUpdatesAvailable;

					// The "ready to be installed" header replaces the plain "available" header
					// only when every update in the group is fully downloaded. For a group that is
					// partly downloaded, the "available" wording stays.
					if (this.AreAllUpdatesDownloaded(newCritical))
					{
						header = newCritical.Count == 1 ? JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewCriticalUpdateReadyToBeInstalled : JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewCriticalUpdatesReadyToBeInstalled;
					}
					else if (this.IsOneUpdateDownloadable(newCritical))
					{
						anyUpdateDownloadable = true;
					}

					this.tblContentNewCritical.Text = GetText(header, newCritical);
					this.tblContentNewCritical.Tag = GetTagForToolTip(header, newCritical);
					skipNewCritical = false;
				}
				else
				{
					Global.Log.Info("FillPopupContent: kind included InformOnNewCritical, but no new critical Updates exist");
				}
			}

			if ((kind & InformOnUpdateKind.InformOnAvailableCritical) == InformOnUpdateKind.InformOnAvailableCritical)
			{
				if (availableCritical.Count > 0)
				{
					header = availableCritical.Count == 1 ? JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_CriticalUpdateAvailable : JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_CriticalUpdatesAvailable;

					if (this.AreAllUpdatesDownloaded(availableCritical))
					{
						header = availableCritical.Count == 1 ? JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_CriticalUpdateReadyToBeInstalled : JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_CriticalUpdatesReadyToBeInstalled;
					}
					else if (this.IsOneUpdateDownloadable(availableCritical))
					{
						anyUpdateDownloadable = true;
					}

					this.tblContentAvailableCritical.Text = GetText(header, availableCritical);
					this.tblContentAvailableCritical.Tag = GetTagForToolTip(header, availableCritical);
					skipAvailbaleCritical = false;
				}
				else
				{
					Global.Log.Info("FillPopupContent: kind included InformOnAvailableCritical, but no available critical Updates exist");
				}
			}

			if ((kind & InformOnUpdateKind.InformOnNewNormal) == InformOnUpdateKind.InformOnNewNormal)
			{
				if (newNormal.Count > 0)
				{
					header = newNormal.Count == 1 ? JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewNormalUpdateAvailable : JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewNormalUpdatesAvailable;

					if (this.AreAllUpdatesDownloaded(newNormal))
					{
						header = newNormal.Count == 1 ? JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewNormalUpdateReadyToBeInstalled : JaldeMex.SoftwareUpdate.Properties.Resources.PopupManager_NewNormalUpdatesReadyToBeInstalled;
					}
					else if (this.IsOneUpdateDownloadable(newNormal))
					{
						anyUpdateDownloadable = true;
					}

					this.tblContentNewNormal.Text = GetText(header, newNormal);
					this.tblContentNewNormal.Tag = GetTagForToolTip(header, newNormal);
					skipNewNormal = false;
				}
				else
				{
					Global.Log.Info("FillPopupContent: kind included InformOnNewNormal, but no new normal Updates exist");
				}
			}

			// Rows are collapsed by setting Height to 0 rather than by changing Visibility. The
			// Height getters above then read 0 for a skipped row and NaN for a shown row whose
			// height was never set.
			if (skipNewCritical)
			{
				this.tblMinusNewCritical.Height = 0;
				this.tblContentNewCritical.Height = 0;
			}

			if (skipAvailbaleCritical)
			{
				this.tblMinusAvailableCritical.Height = 0;
				this.tblContentAvailableCritical.Height = 0;
			}

			if (skipNewNormal)
			{
				this.tblMinusNewNormal.Height = 0;
				this.tblContentNewNormal.Height = 0;
			}

			// The button is hidden, not collapsed, so it still takes up its layout space.
			// Centering the details button keeps the remaining layout balanced.
			if (!anyUpdateDownloadable)
			{
				this.btnStartDownload.Visibility = Visibility.Hidden;
				this.btnShowDetails.HorizontalAlignment = HorizontalAlignment.Center;
			}

			// The return value is false when no requested row had any updates, for example when
			// kind has no flags or all lists are empty.
			return !skipNewCritical || !skipAvailbaleCritical || !skipNewNormal;
		}

		/// <summary>
		/// check is all Updates in a collection are downloaded
		/// </summary>
		/// <param name="updates">The collection</param>
		/// <returns>true if all are downloaded</returns>
		private bool AreAllUpdatesDownloaded(ReadOnlyCollection<ISesuUpdate> updates)
		{
			// An empty collection yields true. Callers only pass non-empty lists.
			bool res = true;
			foreach (ISesuUpdate update in updates)
			{
				if (!UpdateManagerPersistent.IsFullyDownloaded(update))
				{
					res = false;
					break;
				}
			}

			return res;
		}

		/// <summary>
		/// check if at least one Update in a collection can still be downloaded
		/// </summary>
		/// <param name="updates">The collection</param>
		/// <returns>true if one is downloadable</returns>
		private bool IsOneUpdateDownloadable(ReadOnlyCollection<ISesuUpdate> updates)
		{
			bool res = false;
			foreach (ISesuUpdate update in updates)
			{
				// An update qualifies only if it is both not fully downloaded and not a
				// web update. The loop stops at the first match.
				if (!UpdateManagerPersistent.IsFullyDownloaded(update) && update.UpdateType != UpdateType.WebUpdate)
				{
					res = true;
					break;
				}
			}

			return res;
		}

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <param name="header">The header.</param>
		/// <param name="updates">The updates.</param>
		/// <returns>composed text</returns>
		internal static string GetText(string header, ReadOnlyCollection<ISesuUpdate> updates)
		{
			// The header and the product list are separated by one space. For example, products A,
			// B and A give "header A, B".
			StringBuilder sb = new StringBuilder(header + " ");
			bool first = true;

			System.Collections.Generic.List<string> listedProducts = new System.Collections.Generic.List<string>();

			foreach (ISesuUpdate update in updates)
			{
				// Product names are deduplicated in order of first appearance, using ordinal
				// string equality. A List is enough for the short lists a popup shows.
				if (!listedProducts.Contains(update.ProductName))
				{
					if (first)
					{
						first = false;
					}
					else
					{
						sb.Append(", ");
					}

					sb.Append(update.ProductName);
					listedProducts.Add(update.ProductName);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Gets the tag for tool tip.
		/// </summary>
		/// <param name="header">The header.</param>
		/// <param name="updates">The updates.</param>
		/// <returns>The tag for a tool tip</returns>
		internal static string GetTagForToolTip(string header, ReadOnlyCollection<ISesuUpdate> updates)
		{
			// The tooltip puts each distinct product on its own "- " line under the header. For
			// example, products A, B and A give "header\n- A\n- B".
			StringBuilder sb = new StringBuilder(header);

			System.Collections.Generic.List<string> listedProducts = new System.Collections.Generic.List<string>();

			foreach (ISesuUpdate update in updates)
			{
				if (!listedProducts.Contains(update.ProductName))
				{
					sb.Append("\n- " + update.ProductName);
					listedProducts.Add(update.ProductName);
				}
			}

			return sb.ToString();
		}
	}
}
