using System.Collections.ObjectModel;

namespace Melratra
{
    /// <summary>
    /// The rename settings of a File Automator job: the folder and file name rules, numbering,
    /// casing, a forced extension and the replacement for invalid characters. Saved alone as a
    /// .rename preset, or inside script and image presets.
    /// </summary>
    public class FPJobRename
    {
        public ObservableCollection<RenameRuleData> RulesFileName { get; set; } = new ObservableCollection<RenameRuleData>();

        public ObservableCollection<RenameRuleData> RulesFolderName { get; set; } = new ObservableCollection<RenameRuleData>();

        /// <summary>
        /// Replaces each run of # in the new name with a counter.
        /// </summary>
        public bool AddNumbers { get; set; }

        public int StartingNumber { get; set; } = 1;

        public Casings FileNameCase { get; set; }

        public Casings ExtensionCase { get; set; }

        /// <summary>
        /// An extension that replaces the original one; empty keeps it.
        /// </summary>
        public string ForcedExtension { get; set; }

        /// <summary>
        /// Put in place of each character that a file name cannot hold.
        /// </summary>
        public string ReplacementChar { get; set; } = "_";
    }
}
