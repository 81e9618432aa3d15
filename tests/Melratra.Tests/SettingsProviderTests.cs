using System;
using System.IO;
using Melratra.Properties;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The settings file lands where SettingsManager puts it: with the default ProgramSettingsDir,
    /// in a Settings folder beside the entry executable (the test host, in the test output folder).
    /// SettingsManager has no way to point it at a temporary folder, so the tests delete the files
    /// they make.
    /// </summary>
    public class SettingsProviderTests
    {
        [Fact]
        public void SavedSettingIsReadBackFromTheFileByAFreshSettingsObject()
        {
            string theme = "Theme-" + Guid.NewGuid().ToString("N");
            try
            {
                Settings.Default.ThemeName = theme;
                Settings.Default.ItemFontSize = 17;
                Settings.Default.Save();

                Assert.Contains(theme, File.ReadAllText(SettingsManager.PortableSettingsFullPath));
                var fresh = new Settings();
                Assert.Equal(theme, fresh.ThemeName);
                Assert.Equal(17, fresh.ItemFontSize);

                // -resetconfig deletes the file, and the next start has the defaults.
                File.Delete(SettingsManager.PortableSettingsFullPath);
                fresh = new Settings();
                Assert.Equal("Light", fresh.ThemeName);
                Assert.Equal(12, fresh.ItemFontSize);
            }
            finally
            {
                DeleteSettingsFiles();
                Settings.Default.Reload();
            }
        }

        [Fact]
        public void DamagedFileIsSetAsideAndTheBackupIsRead()
        {
            try
            {
                Settings.Default.ThemeName = "Dark";
                Settings.Default.Save();
                File.WriteAllText(SettingsManager.PortableSettingsFullPath, "{\"ThemeName\": \"Da");

                Assert.Equal("Dark", new Settings().ThemeName);
                Assert.NotEmpty(Directory.GetFiles(SettingsManager.UserSettingsDir, "SettingsCorrupted-*.json"));
            }
            finally
            {
                DeleteSettingsFiles();
                Settings.Default.Reload();
            }
        }

        static void DeleteSettingsFiles()
        {
            File.Delete(SettingsManager.PortableSettingsFullPath);
            File.Delete(SettingsManager.PortableSettingsBackupFullPath);
            File.Delete(SettingsManager.PortableSettingsPreviousFullPath);
            foreach (var file in Directory.GetFiles(SettingsManager.UserSettingsDir, "SettingsCorrupted-*.json"))
            {
                File.Delete(file);
            }
        }
    }
}
