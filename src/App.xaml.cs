using System;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// The application definition. Its start (OnStartup) is in App.Startup.cs.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The start arguments. WindowManager reads them during start-up and then clears them.
        /// </summary>
        public static string[] CommandLineArgs;

        /// <summary>
        /// True while one of the program's windows is the active window.
        /// </summary>
        public static bool isApplicationActive;

        protected override void OnActivated(EventArgs e)
        {
            isApplicationActive = true;
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            isApplicationActive = false;
            base.OnDeactivated(e);
        }
    }
}
