namespace Melratra
{
    /// <summary>
    /// A File Automator job that runs a command line per file. The script holds placeholders such
    /// as $SourceFile and $DestinationFile. Saved as a .script preset together with the rename
    /// settings.
    /// </summary>
    public class FPJobScript
    {
        public string script { get; set; }

        public FPJobRename FPJobRename { get; set; }
    }
}
