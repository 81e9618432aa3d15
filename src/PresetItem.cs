using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// A saved File Automator preset file. Its extension tells the job it holds: .rename,
    /// .script, or .imageproc for a conversion.
    /// </summary>
    public class PresetItem
    {
        public PresetItem(string fullPath)
        {
            FullPath = fullPath;
            Name = Path.GetFileNameWithoutExtension(fullPath);

            switch (Path.GetExtension(fullPath).ToLowerInvariant())
            {
                case ".rename":
                    PresetType = PresetTypes.Rename;
                    break;
                case ".script":
                    PresetType = PresetTypes.Script;
                    break;
                default:
                    PresetType = PresetTypes.Convert;
                    break;
            }
        }

        /// <summary>
        /// The file name without extension, as the preset list shows it.
        /// </summary>
        public string Name { get; }

        public string FullPath { get; }

        public PresetTypes PresetType { get; }
    }
}
