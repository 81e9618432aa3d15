using System.Windows;

namespace Melratra
{
    public partial class App : Application
    {
        public static string[] CommandLineArgs;

        protected override void OnStartup(StartupEventArgs e)
        {
            CommandLineArgs = e.Args;
            base.OnStartup(e);
        }
    }
}
