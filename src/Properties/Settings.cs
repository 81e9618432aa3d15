using System.Configuration;

namespace Melratra.Properties
{
    /// <summary>
    /// The settings are stored by PortableSettingsProvider in the portable JSON settings file.
    /// </summary>
    [SettingsProvider(typeof(PortableSettingsProvider))]
    internal sealed partial class Settings
    {
    }
}
