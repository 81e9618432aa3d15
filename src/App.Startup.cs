using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Serilog;
using SingleInstanceApplication3;

namespace Melratra
{
    public partial class App
    {
        /// <summary>
        /// A later start hands its arguments to the running instance and ends here. The first
        /// start (or one whose hand-over failed) starts the log and shows WindowManager, the
        /// splash and tray window that opens the browser windows.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            CommandLineArgs = e.Args;

            if (!ApplicationInstanceManager.CreateSingleInstance("Melratra", e.Args, ArgumentsReceived))
            {
                Shutdown(0);
                return;
            }

            // A file per day, logs\OCLog<yyyyMMdd>.txt in the settings folder, which the tray's
            // "Open log" opens.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(SettingsManager.AllSettingsDir, "logs", "OCLog.txt"), rollingInterval: RollingInterval.Day)
                .WriteTo.Sink(new CustomLogSink())
                .CreateLogger();

            // An exception that escapes on the UI thread is logged and shown in the crash dialog,
            // whose answer is logged beside it; it stays unhandled, so the program then ends.
            DispatcherUnhandledException += (s, args) =>
            {
                Log.Error(args.Exception, "Unhandled exception");
                var crashDialog = new CrashDialog(args.Exception.ToString());
                crashDialog.AddException(args.Exception.ToString());
                crashDialog.ShowDialog();
                Log.Error("Crash report for {Message}: {Response}", args.Exception.Message, crashDialog.ResponseText);
            };

            // The language chosen on the first run (empty: the one Windows shows), as the first
            // run applies it for its own session.
            if (!string.IsNullOrEmpty(Melratra.Properties.Settings.Default.Language))
            {
                try
                {
                    var culture = CultureInfo.GetCultureInfo(Melratra.Properties.Settings.Default.Language);
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                catch (CultureNotFoundException ex)
                {
                    Log.Error(ex.Message);
                }
            }

            // Software rendering, switched on after a rendering problem, takes effect from the
            // next start on.
            if (!Melratra.Properties.Settings.Default.UseHardwareRendering)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }

            base.OnStartup(e);

            new WindowManager().Show();
        }

        /// <summary>
        /// Arguments of a later start arrive on the listener's thread. OpenFromArgs ignores them
        /// until start-up has finished.
        /// </summary>
        private void ArgumentsReceived(string[] args)
        {
            Dispatcher.BeginInvoke(new Action(() => WindowManager.Instance?.OpenFromArgs(args)));
        }
    }
}
