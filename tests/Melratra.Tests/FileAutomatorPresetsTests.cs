using System.Linq;
using ImageMagick;
using Newtonsoft.Json;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// A File Automator preset is saved and loaded with the JsonConvert calls of
    /// FileProcessorUserControl.SavePreset and LoadPreset (a WPF control, so the test makes the
    /// same two calls). An image preset carries the rename settings and the colour profile.
    /// </summary>
    public class FileAutomatorPresetsTests
    {
        [Fact]
        public void AnImagePresetComesBackWithItsRenameRulesAndColourProfile()
        {
            var rename = new FPJobRename { AddNumbers = true, StartingNumber = 7, ForcedExtension = "jpg", ReplacementChar = "-" };
            rename.RulesFileName.Add(new RenameRuleData(true, RuleTypes.Simple, "~ (##)") { IsActive = false });
            rename.RulesFolderName.Add(new RenameRuleData(false, RuleTypes.ReplaceRegex, null) { Pattern = @"\d+", Replacement = "N", IgnoreCase = true });
            var saved = new FPJobImageProc
            {
                Format = "Jpg",
                FPJobRename = rename,
                Width = 640,
                ChangeColorProfile = true,
                ColorProfile = ColorProfiles.SRGB,
                WatermarkGravity = Gravity.Northeast,
            };

            string json = JsonConvert.SerializeObject(saved, Formatting.Indented);
            var loaded = JsonConvert.DeserializeObject<FPJobImageProc>(json);

            Assert.Equal("Jpg", loaded.Format);
            Assert.Equal(640u, loaded.Width);
            Assert.Equal(Gravity.Northeast, loaded.WatermarkGravity);
            Assert.Equal(ColorProfiles.SRGB.ToByteArray(), loaded.ColorProfile.ToByteArray());
            Assert.True(loaded.FPJobRename.AddNumbers);
            Assert.Equal(7, loaded.FPJobRename.StartingNumber);
            Assert.Equal("jpg", loaded.FPJobRename.ForcedExtension);
            Assert.Equal("-", loaded.FPJobRename.ReplacementChar);
            var fileRule = loaded.FPJobRename.RulesFileName.Single();
            Assert.True(fileRule.FileRule);
            Assert.Equal(RuleTypes.Simple, fileRule.RuleType);
            Assert.Equal("~ (##)", fileRule.Expression);
            Assert.False(fileRule.IsActive);
            var folderRule = loaded.FPJobRename.RulesFolderName.Single();
            Assert.False(folderRule.FileRule);
            Assert.Equal(RuleTypes.ReplaceRegex, folderRule.RuleType);
            Assert.Equal(@"\d+", folderRule.Pattern);
            Assert.Equal("N", folderRule.Replacement);
            Assert.True(folderRule.IgnoreCase);
            // Rule types are stored by name, so reordering RuleTypes keeps old presets.
            Assert.Contains("\"RuleType\": \"ReplaceRegex\"", json);
        }
    }
}
