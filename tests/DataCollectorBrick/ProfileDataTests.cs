using System;
using System.IO;
using JaldeMex.SesuDataCollectorBrick;
using Xunit;

namespace JaldeMex.Tests.DataCollectorBrick
{
    /// <summary>
    /// The rules of the profile data: names, lengths, removal.
    /// </summary>
    public class ProfileDataTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "dc_" + Guid.NewGuid().ToString("N"));
        private readonly SesuDataCollectorProfile profile;

        public ProfileDataTests()
        {
            profile = new SesuDataCollector(new DirectoryInfo(root), Guid.NewGuid(), "1.0.0").Profile;
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void CreateProfileData_StoresValuesAndCutsLongOnes()
        {
            profile.CreateProfileData("Hardware", "Cpu", "x64");
            profile.CreateProfileData("Hardware", "Long", new string('a', 2500));
            profile.CreateProfileDataUnsafe("Hardware", "Unsafe", new string('b', 2500));

            Assert.Equal("x64", profile.GetProfileDataValue("Hardware", "Cpu"));
            Assert.Equal(SesuDataCollectorProfile.MaxProfileDataValueLength, profile.GetProfileDataValue("Hardware", "Long").Length);
            Assert.Equal(2500, profile.GetProfileDataValue("Hardware", "Unsafe").Length);
        }

        [Fact]
        public void GroupAndName_AreCheckedForPresenceAndLength()
        {
            string fifty = new string('g', 50);
            profile.CreateProfileData(fifty, fifty, "v");
            Assert.Equal("v", profile.GetProfileDataValue(fifty, fifty));

            Assert.Throws<ArgumentException>(() => profile.CreateProfileData(fifty + "x", "n", "v"));
            Assert.Throws<ArgumentException>(() => profile.CreateProfileData("g", fifty + "x", "v"));
            Assert.Throws<ArgumentException>(() => profile.GetProfileDataValue(fifty + "x", "n"));
            Assert.Throws<ArgumentNullException>(() => profile.CreateProfileData(null, "n", "v"));
            Assert.Throws<ArgumentNullException>(() => profile.CreateProfileData("g", "", "v"));
            Assert.Throws<ArgumentNullException>(() => profile.RemoveProfileDataGroup(""));
            Assert.Throws<ArgumentNullException>(() => profile.RemoveProfileDataValue("g", null));
        }

        [Fact]
        public void Remove_DropsTheItemOrTheWholeGroup()
        {
            profile.CreateProfileData("Os", "Name", "Linux");
            profile.CreateProfileData("Os", "Domain", "local");
            profile.CreateProfileData("Settings", "Proxy", "none");

            profile.RemoveProfileDataValue("Os", "Domain");
            Assert.Null(profile.GetProfileDataValue("Os", "Domain"));
            Assert.Equal("Linux", profile.GetProfileDataValue("Os", "Name"));

            profile.RemoveProfileDataGroup("Os");
            Assert.Null(profile.GetProfileDataValue("Os", "Name"));
            Assert.Equal("none", profile.GetProfileDataValue("Settings", "Proxy"));
        }
    }
}
