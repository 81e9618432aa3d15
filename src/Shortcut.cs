/*
 * Holds one configurable shortcut with its key, modifiers, enabled flag, target and description;
 * OriginalKeyGesture keeps the default gesture for fallback and is not serialized by Json.NET.
 */
using System.Reflection;
using System.Windows.Input;
using Newtonsoft.Json;

namespace Melratra
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class Shortcut
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        public bool Enabled { get; set; } = true;

        public ShortcutTargets Target { get; set; }

        public string Description { get; set; }

        [JsonIgnore]
        public KeyGesture OriginalKeyGesture { get; set; }
    }
}
