using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The last-used preset shipped beside the exe is what the File Automator loads on its first
    /// start, in place of its own default rule.
    /// </summary>
    public class FileAutomatorPresetTests
    {
        [Fact]
        public void TheShippedLastUsedPresetHoldsTheDefaultFileRule()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "FileAutomatorInstall", "lastused.rename");

            FPJobRename job = JsonConvert.DeserializeObject<FPJobRename>(File.ReadAllText(path));

            RenameRuleData rule = Assert.Single(job.RulesFileName);
            Assert.True(rule.FileRule);
            Assert.True(rule.IsActive);
            Assert.Equal(RuleTypes.Simple, rule.RuleType);
            Assert.Equal("~ (##)", rule.Expression);
            Assert.Empty(job.RulesFolderName);
        }
    }
}
