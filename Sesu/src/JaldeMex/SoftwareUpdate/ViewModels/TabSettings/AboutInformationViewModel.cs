using JaldeMex.BrandIdentity.AboutBox;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using JaldeMex.SoftwareUpdate.Properties;
using System.IO;
using System.Linq;
using System.Globalization;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    [ExcludeFromCodeCoverage]
    public class AboutInformationViewModel : SettingsBaseViewModel
    {
        private readonly AboutView _aboutView;
        private readonly AboutViewModel _aboutViewModel;

        /// <summary>
        /// A constructor for the AboutView.
        /// Normally, this should be instantiated in a ViewFactory context that passes a factory to the ViewModel for instantiation of the View,
        /// then we don't have a View/View dependency here. Because this only shows a standard control and it is already here in the Brick
        /// we skip the ViewFactory stuff.
        /// </summary>
        public AboutInformationViewModel() : base(Resources.SettingsTab_About)
        {
            var assembly = typeof(AboutInformationViewModel).Assembly;
            var copyrightInfo = new CopyrightInfo(Resources.General_JaldeMex, File.GetCreationTime(assembly.Location).Year.ToString(CultureInfo.InvariantCulture));
            var softwareInfo = new SoftwareInfo("JaldeMex \nSoftware Update", assembly.GetName().Version.ToString(), new System.Uri(System.IO.Path.Combine(@"pack://application:,,,/", @"Images/SESU_128_128.png")), copyrightInfo);
            var licenseInfo = new LicenseInfo(null, null, null, null);

            // A second LanguageSettingsViewModel is built only to read the culture list and the
            // registry culture; its constructor may also write the first-start language.
            var languages = new LanguageSettingsViewModel();
            foreach (CultureInfo ci in languages.AllSupportedCultures)
            {
                // EULA files are looked up next to the assembly as Eula\EULA.<CULTURE NAME>.rtf in
                // upper case, e.g. "EULA.DE-DE.RTF" for de-DE; cultures without a file get no
                // entry.
                var fileName = Path.GetDirectoryName(assembly.Location) + "\\Eula\\EULA." + ci.Name.ToUpper(CultureInfo.InvariantCulture) + ".rtf";

                if (File.Exists(fileName))
                {
                    licenseInfo.AddEula(FirstCharToUpperConverter.FirstCharToUpper(ci.NativeName), fileName);
                }
            }

            if (licenseInfo.Eulas.Count > 0)
            { // explicitly throwing an exception makes it impossible to run the UnitTests
                // Matches by the capitalised native name used as the key in AddEula; if the
                // registry culture has no EULA, FirstOrDefault leaves SelectedEula null.
                licenseInfo.SelectedEula = licenseInfo.Eulas.FirstOrDefault((x => x.Item1 == FirstCharToUpperConverter.FirstCharToUpper(languages.CultureFromRegistry.NativeName)));
            }
            else
            {
                Global.Log.Error("ctor AboutInformationViewModel: licenseInfo.SelectedEula could not be set (can happen in UnitTests)");
            }

            _aboutViewModel = new AboutViewModel(softwareInfo, licenseInfo);

            _aboutView = new AboutView();
            _aboutView.SetModel(_aboutViewModel);
        }

        public AboutViewModel AboutInfoDataContext
        {
            get { return _aboutViewModel; }
        }

        public AboutView AboutView
        {
            get { return _aboutView; }
        }
    }
}
