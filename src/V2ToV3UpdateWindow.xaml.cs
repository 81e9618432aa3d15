using System;
using System.IO;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Shown at start by the free store version, until its licence terms are accepted, when the
    /// settings file of the previous version (Melratra.config in the user folder) is there. It only
    /// tells the user; OK closes it.
    /// </summary>
    public partial class V2ToV3UpdateWindow : Window
    {
        public V2ToV3UpdateWindow()
        {
            InitializeComponent();

            OldSettingsPathText.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Melratra.config");
        }
    }
}
