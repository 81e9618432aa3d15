namespace Melratra
{
    /// <summary>
    /// One rename rule of the File Automator. FileRule tells which list it belongs to: the file
    /// name rules or the folder rules. Simple, MP3, Image, Video and Document rules build the name
    /// from Expression; Replace and ReplaceRegex replace Pattern with Replacement. Saved in presets
    /// as JSON, where the constructor takes FileRule, RuleType and Expression back by name.
    /// </summary>
    public class RenameRuleData
    {
        public RenameRuleData(bool fileRule, RuleTypes ruleType, string expression)
        {
            FileRule = fileRule;
            RuleType = ruleType;
            Expression = expression;
        }

        public bool FileRule { get; set; }

        /// <summary>
        /// Only active rules are applied. A new rule is active.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public RuleTypes RuleType { get; set; }

        public string Expression { get; set; }

        public string Pattern { get; set; }

        public string Replacement { get; set; }

        /// <summary>
        /// Used by ReplaceRegex rules.
        /// </summary>
        public bool IgnoreCase { get; set; }
    }
}
