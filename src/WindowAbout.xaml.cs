using System.Reflection;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// The about window: program name and version, where the program and its settings are.
    /// </summary>
    public partial class WindowAbout : Window
    {
        public WindowAbout()
        {
            InitializeComponent();

            ProgramNameAndVersion.Text = "Melratra " + Assembly.GetEntryAssembly().GetName().Version.ToString();
            ExeLocationText.Text = ResourcesHelper.ProgramDir;
            SettingsLocationText.Text = SettingsManager.UserSettingsDir;
        }
    }
}
