/*
 * Hosts the hidden manager window that runs the program's startup, tracks every explorer window
 * and handles shutdown. Window_Loaded checks the environment, migrates settings, copies resources
 * on a worker thread, applies themes, hooks window messages, loads the tags database and licence
 * state, and only then sets isStartupInitialized. After that, command-line arguments, hotkeys and
 * tray commands may create or reuse windows through CreateWindow and SwitchToLastUsedWindow.
 * ProgramWindows and lastUsedWindowIndex are the shared state those paths read, and the Closed and
 * focus handlers keep them current. MainWindowProc reacts to shell media notifications, session
 * changes and shutdown queries, and keeps the manager hidden. Window_Closed saves settings with a
 * crash marker, closes all windows, stops watchers and may restart the program.
 */
using Hardcodet.Wpf.TaskbarNotification;
using ModernWpf;
using Melratra.Helpers;
using Melratra.V4;
using Melratra.Windows;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Vanara.PInvoke;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowManager.xaml
    /// </summary>
    public partial class WindowManager : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has loaded settings, themes, the tags database and
        /// licence state. While it is false, CreateWindow and CreateQuickWindow return null and
        /// OpenFromArgs returns false, so arguments or hotkeys that arrive during startup open
        /// nothing.
        /// </summary>
        private bool isStartupInitialized = false;
        /// <summary>
        /// Every explorer window the manager created, in creation order; lastUsedWindowIndex points
        /// into this list. Entries are added in CreateWindow and SwitchWindowLayout and removed in
        /// OCWindow_Closed. The quick window is kept apart in _ocQuickWin and is never added here.
        /// </summary>
        private List<OCWinBase> ProgramWindows = new List<OCWinBase>();
        /// <summary>
        /// The single quick window allowed at a time. CreateQuickWindow refuses a second one while
        /// this is set, and OCQuickWindow_Closed clears it.
        /// </summary>
        private OcQuickWin _ocQuickWin = null;
        /// <summary>
        /// Created at the end of Window_Loaded, and only for the StoreFree release.
        /// </summary>
        internal MsAppUET.MsAppUET _msAppUET = null;
        /// <summary>
        /// Global hotkeys registered near the end of Window_Loaded according to settings; each
        /// stays null when its setting is off. hotkey and hotkeyWinE share OnHotKeyHandler, while
        /// hotkeyVisor uses OnHotKeyHandlerVisor.
        /// </summary>
        private HotKey hotkey;
        private HotKey hotkeyVisor;
        private HotKey hotkeyWinE;
        /// <summary>
        /// Native handle of this window, stored after EnsureHandle in Window_Loaded; it is zero
        /// before that.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// Shell change registration. Window_Loaded registers it for the desktop with subitems,
        /// MainWindowProc asks it to decode WM_SHELLNOTIFY messages, and Window_Closed unregisters
        /// it unless the computer is shutting down.
        /// </summary>
        private readonly ShellNotifications Notifications = new ShellNotifications();
        /// <summary>
        /// Set in the constructor so other code can reach the manager through a static; each
        /// construction overwrites it.
        /// </summary>
        internal static WindowManager Instance = null;
        internal static int tempQueueLength = 0;
        
        /// <summary>
        /// Cancelled once, in Window_Closed. The same token ends the 4-second wait near the end of
        /// Window_Loaded and the loop in AsyncStartPeriodicChangesFlush.
        /// </summary>
        private  CancellationTokenSource ctsFlush = new CancellationTokenSource(); 

        /// <summary>
        /// Started with this window in Window_Loaded and ended in Window_Closed.
        /// </summary>
        private DeviceNotificationListener notificationListener;
        /// <summary>
        /// Index into ProgramWindows of the window that last got keyboard focus or was last
        /// created. Every reader falls back to index 0 when it is -1 or not below the list count;
        /// for example, 3 with two windows open selects the first window.
        /// </summary>
        private int lastUsedWindowIndex;
        /// <summary>
        /// True while SwitchWindowLayout replaces a window with one of another type, so that
        /// OCWindow_Closed does not treat the old window's close as the last window closing.
        /// </summary>
        private bool _isSwitchingLayout;
        /// <summary>
        /// Guards TryUpdate against running twice. It is set at the start of an update and cleared
        /// when the update step reports failure; success continues into TryClose instead.
        /// </summary>
        internal bool isUpdating;
        /// <summary>
        /// WMI watcher for device arrival and removal. USBWatcherInit creates it on a pool thread,
        /// and Window_Closed stops it unless the computer is shutting down.
        /// </summary>
        private ManagementEventWatcher USBWatcher;

        #region Additional user32 definitions
        /// <summary>
        /// Win32 message identifiers written in decimal. MainWindowProc checks WM_QUERYENDSESSION,
        /// WM_SHOWWINDOW and WM_WINDOWPOSCHANGED, and WM_SETREDRAW drives SuspendDrawing and
        /// ResumeDrawing.
        /// </summary>
        private const int WM_GETTEXT = 13;
        private const int WM_GETTEXTLENGTH = 14;
        private const int WM_EXITSIZEMOVE = 562;
        private const int WM_QUERYENDSESSION = 17;   // WM_QUERYENDSESSION      0x0011
        private const int WM_THEMECHANGED = 794;
        private const int WM_CLIPBOARDUPDATE = 797;
        private const int WM_WINDOWPOSCHANGED = 71;
        private const int WM_SHOWWINDOW = 24;//The window is being hidden or shown or The window is being activated or deactivated.
        private const int STYLECHANGING = 124;
        private const long GWL_EXSTYLE = -20L;
        private const long WS_EX_LAYERED = 0x00080000;
        private const int WM_SETREDRAW = 0x000B;
        /// <summary>
        /// Values for the dwFlags argument of WTSRegisterSessionNotification.
        /// </summary>
        private const int NOTIFY_FOR_THIS_SESSION = 0;
        private const int NOTIFY_FOR_ALL_SESSIONS = 1;
        /// <summary>
        /// WM_WTSSESSION_CHANGE carries one of the WTS_ codes below in wParam; MainWindowProc
        /// switches on them and logs each one by name.
        /// </summary>
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const int WTS_CONSOLE_CONNECT = 0x1;
        private const int WTS_CONSOLE_DISCONNECT = 0x2;
        private const int WTS_REMOTE_CONNECT = 0x3;
        private const int WTS_REMOTE_DISCONNECT = 0x4;
        private const int WTS_SESSION_LOGON = 0x5;
        private const int WTS_SESSION_LOGOFF = 0x6;
        private const int WTS_SESSION_LOCK = 0x7;
        private const int WTS_SESSION_UNLOCK = 0x8;
        private const int WTS_SESSION_REMOTE_CONTROL = 0x9;
        /// <summary>
        /// Message source of this window. It is assigned in Window_Loaded when MainWindowProc is
        /// hooked in and stays null before that, so Window_Closed checks it before removing the
        /// hook.
        /// </summary>
        private HwndSource hWndSource;
        /// <summary>
        /// Registers the text Windows shows on its shutdown screen while this window holds up the
        /// shutdown. It is called from MainWindowProc on WM_QUERYENDSESSION with the
        /// ShutdownMessage resource.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);
        /// <summary>
        /// SendMessage overload with a bool wParam, used by SuspendDrawing and ResumeDrawing: false
        /// turns a window's redrawing off and true turns it back on.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, // handle to destination window
                    int wMsg, // message
                    bool wParam, // first message parameter
                    int lParam // second message parameter
                    );

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int dwFlags);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(SystemMetric smIndex);

        public enum SystemMetric
        {
            SM_REMOTESESSION = 0x1000,   // 0x1000 This system metric is used in a Terminal Services environment. If the calling process is associated with a Terminal Services client session,
                                         //the return value is nonzero.If the calling process is associated with the Terminal Services console session,
                                         //the return value is 0.Windows Server 2003, Windows XP, and Windows 2000 :   The console session is not necessarily the physical console.For more information, see WTSGetActiveConsoleSessionId.
            SM_REMOTECONTROL = 0x2001,  // 0x2001 This system metric is used in a Terminal Services environment to determine if the current Terminal Server session is being remotely controlled. Its value is nonzero if the current session is remotely controlled; otherwise, 0.
        }

        /// <summary>
        /// Result of GetWindowsTheme, read from the per-user app light-theme registry value.
        /// </summary>
        public enum WindowsTheme
        {
            Light,
            Dark
        }
        #endregion
        /// <summary>
        /// Runs before the splash appears. It sets Instance, reports a second-instance start,
        /// builds the XAML and fixes a few settings. Every failure is caught, sent to telemetry and
        /// logged, so the window is still constructed even when a step throws.
        /// </summary>
        public WindowManager()
        {
            try
            {
                Instance = this;

                BaseCompatibilityPreferences.HandleDispatcherRequestProcessingFailure = BaseCompatibilityPreferences.HandleDispatcherRequestProcessingFailureOptions.Throw; // Can be used to figure out where certain exceptions come from.

                // A process that is not the first instance still builds the window. The case is
                // only written to the event log and telemetry, together with the instance
                // manager's error log.
                if (!SingleInstanceApplication3.ApplicationInstanceManager.IsFirstInstance)
                {
                    var reason = "WindowManager second instance" + Environment.NewLine + SingleInstanceApplication3.ApplicationInstanceManager._errorLog.ToString();

                    cHelper.WriteToEventLog(reason);
                    Telemetry.TrackException(new Exception(reason));
                }

                InitializeComponent();

                // Hide WindowManager when -NoWindow arg
                if (App.CommandLineArgs.Any(x => x.ToLower() == "-nowindow"))
                {
                    // With -nowindow the splash is placed far off-screen at -8000,-8000 instead of
                    // being hidden, so it still loads and raises Window_Loaded without being seen.
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = -8000;
                    Top = -8000;

                    cHelper.ClearStartupCommandLineArgs();
                }

                if (App.CommandLineArgs.Length != 0)
                {
                    Log.Information("Startup args: " + string.Join(",", App.CommandLineArgs));
                }

                // Assigns a one-time A/B group. rnd.Next(1, 3) yields 1 or 2 with about even odds,
                // and once 'A' or 'B' is stored this block is skipped on later starts.
                if (Properties.Settings.Default.AB != 'A' && Properties.Settings.Default.AB != 'B')
                {
                    var rnd = new Random();

                    if (rnd.Next(1, 3) == 1)
                    {
                        Properties.Settings.Default.AB = 'A';
                    }
                    else
                    {
                        Properties.Settings.Default.AB = 'B';
                    }
                }

                // SelectFirstItem is reset to false on every start, whatever value was saved.
                Properties.Settings.Default.SelectFirstItem = false;
                

                // The font the window gets from XAML becomes the program-wide system font in
                // MainSettings.
                MainSettings.systemFontFamily = FontFamily;

                // The tray icon binds to this window, which exposes ShowWindowCommand,
                // NewWindowCommand, OpenLogCommand and ExitApplicationCommand.
                myNotifyIcon.DataContext = this;

                // The splash shows the entry assembly's four-part version, the same string
                // Window_Loaded compares with the saved ProgramVersion.
                Assembly curAssembly = Assembly.GetEntryAssembly();
                string thisVersion = curAssembly.GetName().Version.ToString();
                VersionText.Text = thisVersion;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Set by TryClose and OnClosing. CreateWindow, CreateQuickWindow, OpenFromArgs and the
        /// late steps of Window_Loaded check it, so no new work starts once closing has begun.
        /// </summary>
        internal static bool isTerminating = false;

        /// <summary>
        /// Environment checks that run before the program is usable; several end the process at
        /// once with Environment.Exit(0). Window_Loaded passes detailed=true when the last session
        /// did not end cleanly, or when the licence is not yet accepted while hardware rendering is
        /// on. Only then do the rendering-conflict checks in the detailed block run, and they may
        /// switch rendering to software.
        /// </summary>
        internal static void FirstStartCheckup(bool detailed = false)
        {
            var os = Environment.OSVersion;
            var version = os.Version;

            // A major version of 6 covers the Windows 7 and 8 family. The warning shows only while
            // NumberOfRuns is below 2, so at most on the first two starts.
            if (version.Major == 6 && Properties.Settings.Default.NumberOfRuns < 2)
            {
                Serilog.Log.Error("Windows 7 or 8 detected");

                var dlg2 = new SimpleMessageBox("This looks to be Windows 7 or 8, and this program was not tested on Windows 7/8. Previewing pdf file will crash program and there could be other issues (Some specific APIs are needed for some features that are not avaiable on Windows versions lower than 10)", MessageBoxButton.OK, Properties.Resources.Error);
                dlg2.ShowDialog();
            }

            // The standalone x86 build inside Program Files may continue only when elevated on its
            // very first run. An administrator on run 1, or a standard user on run 0, gets the
            // exit dialog instead.
            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandaloneX86 && cHelperFiles.IsInProgramFiles(ResourcesHelper.ProgramDir))
            {
                if (cHelper.IsAdministrator() && Properties.Settings.Default.NumberOfRuns == 0)
                {
                    SimpleMessageBox dlg = new SimpleMessageBox("Program is running from <b>Program Files</b>!<br/>This will work because it is running as Administrator but you won't be able to run it later as standard user.<br/>You have <b>3 options</b>:<br/>- Run it always as Administrator<br/>- Move the program folder outside of Program Files (non-system folder) and be able to run it as Administrator or Standard<br/>- Install MSI version from the site (Installs to Program Files by default) and will be able to run Administrator or Standard", MessageBoxButton.OK, Properties.Resources.Error);
                    dlg.ShowDialog();
                    Serilog.Log.Error("Running elevated from Program Files");
                } else
                {
                    SimpleMessageBox dlg = new SimpleMessageBox(Properties.Resources.DLG_E_RunningFromProgramFiles, MessageBoxButton.OK, Properties.Resources.Error);
                    dlg.ShowDialog();

                    Environment.Exit(0);
                }
            }

            // Lower-casing makes the match case-insensitive, but only a path containing the
            // literal c:\windows\ is caught.
            if (ResourcesHelper.ProgramDir.ToLower().Contains(@"c:\windows\"))
            {
                SimpleMessageBox dlg = new SimpleMessageBox("This program needs to write in its own folder so it cannot live in C:\\Windows\\ or other system folders", MessageBoxButton.OK, Properties.Resources.Error);
                dlg.ShowDialog();

                Environment.Exit(0);
            }
            

            // A missing license.txt beside the executable is treated the same as running from a
            // temp or archive extraction folder, and it also ends the process.
            if (ResourcesHelper.ProgramDir.Contains(@"AppData\Local\Temp\") || ResourcesHelper.ProgramDir.Contains(@"\Rar$") || !cHelperFiles.FileExists(Path.Combine(ResourcesHelper.ProgramDir, "license.txt")))
            {
                var dlg = new SimpleMessageBox("It looks like you are trying to run the program directly from a compressed file; You will need to extract all files to a non-system folder first, and then run the exe file.", MessageBoxButton.OK, Properties.Resources.Error);
                dlg.ShowDialog();

                Environment.Exit(0);
            }

           

            string Warnings = string.Empty;
            bool renderingIssueDetected = false;

            // The third-party shell extension checks run only while ShellContextMenuVersion is 0.
            // A detected extension either ends the process, shows a warning, or offers to change a
            // registry value with elevation.
            if (Properties.Settings.Default.ShellContextMenuVersion == 0)
            {
                if (HelperRegistry.IsGeoSetterInstalled())
                {
                    MessageBox.Show("Melratra has detected that you have a faulty shell context menu extension installed:" + Environment.NewLine + Environment.NewLine + ">>> GeoSetter " + Environment.NewLine + Environment.NewLine + "This extension changes your CPU's FPU registers and causes applications crashing." + Environment.NewLine + "Please uninstall this extension if you would like to use Melratra.", "WARNING");

                    Environment.Exit(0);
                }

                if (HelperRegistry.IsBandizipInstalled())
                {
                    SimpleMessageBox dlg2 = new SimpleMessageBox("Bandizip detected!" + Environment.NewLine + Environment.NewLine + "If Preview Archive option of Bandizip is on, Melratra will crash as that is not supported. " + Environment.NewLine + Environment.NewLine + "Open Bandizip>Options>Settings>Context Menu and uncheck Preview Archive.", MessageBoxButton.OK, Properties.Resources.Warning);
                    dlg2.ShowDialog();
                }

                if (HelperRegistry.IsCairoInstalled())
                {
                    SimpleMessageBox dlg2 = new SimpleMessageBox("Cairo installation detected!" + Environment.NewLine + Environment.NewLine + "Cairo replaces Windows Shell and some Windows programs could crash." + Environment.NewLine + "I have found some possible sources of Melratra crashing when Cairo is installed, and even though running with Cairo is not officially supported, if you find problems send me steps to reproduce crash and I will see what I can do. For now taskbar display is disabled because Cairo does not support it and that is known to cause crashing", MessageBoxButton.OK, Properties.Resources.Warning);
                    dlg2.ShowDialog();

                    // Besides the warning, this detection turns off the taskbar display setting.
                    Properties.Settings.Default.TaskbarDisplayEnabled = false;
                }

                if (HelperRegistry.IsHoneyviewInstalled())
                {
                    SimpleMessageBox dlg2 = new SimpleMessageBox("HoneyView detected!" + Environment.NewLine + Environment.NewLine + "HoneyView shows image preview in file context menu which will crash Melratra when right-clicking an image. You will need to uninstall it or disable that HoneyView option." + Environment.NewLine + Environment.NewLine + "Melratra already has preview built-in (spacebar) and an image converter", MessageBoxButton.OK, Properties.Resources.Warning);
                    dlg2.ShowDialog();
                }

                if (HelperRegistry.IsPicaViewInstalled())
                {
                    Serilog.Log.Error("PicaView detected");

                    var reason = "Melratra has detected that you have a <b>ACDSee Pica View</b> context menu extension installed, which causes crashing of this software." + Environment.NewLine + "Press Yes to try to disable this context menu extension automatically (ACDSee will still work). UAC dialog will show." + Environment.NewLine + "Press No to terminate OC and change it manually in:" + Environment.NewLine + "ACDSee>Tools>Options>ACDSee Pica View and disable it there";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.YesNo, null);
                    var result4 = dlgNow.ShowDialog();

                    // Yes starts an elevated cmd.exe that writes one registry value, and the code
                    // does not wait for it. Declining the UAC prompt makes Process.Start throw,
                    // which shows a message and exits; No exits straight away.
                    if (result4 == true)
                    {
                        ProcessStartInfo proc = new ProcessStartInfo();
                        proc.UseShellExecute = true;
                        proc.FileName = @"C:\Windows\System32\cmd.exe";

                        var cmdarg = "/c reg add \"HKEY_CURRENT_USER\\Software\\ACD Systems\\PicaView\" /t REG_DWORD /v Enable /d 0 /f";
                        proc.Verb = "runas";
                        proc.Arguments = cmdarg;

                        try
                        {
                            Process.Start(proc);
                            Serilog.Log.Error("PicaView detected - modification accepted");
                        } catch (Exception ex)
                        {
                            MessageBox.Show("Authorization was cancelled." + Environment.NewLine + "Change the Pica View settings manually in:" + Environment.NewLine + "ACDSee>Tools>Options>ACDSee Pica View and disable it if you wish to use Melratra.", "Warning!");

                            Serilog.Log.Error(ex, "PicaView detected - modification 2 accepted");

                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }

                if(HelperRegistry.IsTIMInstalled())
                {
                    Serilog.Log.Error("TIM detected");

                    if (MessageBox.Show("Melratra has detected that you have a TIM - QQ (by Tencent) context menu extension installed, which causes crashing of this software." + Environment.NewLine + "Press Yes to try to remove it from context menu automatically (It will also remove if from the default File Explorer). UAC dialog will show TWICE.", "WARNING. Tim (Tencent) detected?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Two separate elevated cmd.exe runs write an empty default value under
                        // two context-menu handler keys, hence two UAC prompts. If the first
                        // prompt is declined, the exception skips the second run and the process
                        // exits.
                        ProcessStartInfo proc = new ProcessStartInfo();
                        proc.UseShellExecute = true;
                        proc.FileName = @"C:\Windows\System32\cmd.exe";

                        var cmdarg = "/c reg add HKLM\\SOFTWARE\\Classes\\AllFilesystemObjects\\shellex\\ContextMenuHandlers\\QQShellExt /t REG_SZ /ve /d \"\" /f";
                        proc.Verb = "runas";
                        proc.Arguments = cmdarg;

                        try
                        {
                            Process.Start(proc);
                            Serilog.Log.Information("TIM detected - modification 1 accepted");

                            // The same ProcessStartInfo is reused with only the arguments changed,
                            // so the second run uses the same runas verb and executable.
                            cmdarg = "/c reg add HKLM\\SOFTWARE\\Classes\\lnkfile\\shellex\\ContextMenuHandlers\\QQShellExt /t REG_SZ /ve /d \"\" /f";
                            proc.Arguments = cmdarg;
                            Process.Start(proc);
                            Serilog.Log.Information("TIM detected - modification 2 accepted");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Authorization was cancelled." + Environment.NewLine + "You can do a web search on how to disable QQ shell extension", "Warning!");

                            Serilog.Log.Error(ex, "TIM modification error");

                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
                
                if (HelperRegistry.IsInvisibleSecretsInstalled())
                {
                    Serilog.Log.Error("InvisibleSecrets detected");

                    MessageBox.Show("Melratra has detected east-tec InvisibleSecrets installation. " + Environment.NewLine + "Their context menu extension is causing OC to crash. " + Environment.NewLine + "If you need InvisibleSecrets program, you will need to disable their context menu extension by ticking checkbox under " + Environment.NewLine + "InvisibleSecrets Settings>General>Stealth Mode" + Environment.NewLine + "Otherwise, will crash Melratra each time context menu is opened");
                }
            }

            // All detailed checks share one try block. Any exception goes to telemetry and skips
            // the remaining checks, including the rendering switch at the end.
            if (detailed)
            {
                try
            {
                // Looks for a configuration file of an audio utility. If the file exists but does
                // not list this program's executable name (compared in lower case), the user is
                // warned and the rendering flag is set.
                var path = Path.Combine(Environment.ExpandEnvironmentVariables("%PROGRAMDATA%"), @"A-Volute\DellInc.AlienwareSoundCenter\Modules\ScheduledModules\Configurator\BlackApps.dat");

                if (cHelperFiles.FileExists(path))
                {
                    string contents = System.IO.File.ReadAllText(path);

                    if (!contents.ToLower().Contains("melratra.exe"))
                    {
                        Warnings +=  "AlienwareSoundCenter ";

                        Serilog.Log.Information("AlienwareSoundCenter found");

                        
                            string reason = @"AlienwareSoundCenter may cause rendering issues with WPF programs by injecting NahimicOSD into them.<br/>Do you want to open page with instructions on how to fix this and use a faster hardware DirectX rendering?";

                        var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.YesNo, Properties.Resources.Warning);
                        var result = dlgNow.ShowDialog();

                        if (result == true)
                        {
                            try
                            {
                                Process.Start("https://help.example/alienware-sound-center");
                            }
                            catch { }
                        }

                        // renderingIssueDetected is set only by checks for software that hooks
                        // into Direct3D rendering; the other detections only add to Warnings.
                        renderingIssueDetected = true;
                    }
                }
                
                // Each check below shows its own dialog and appends a name plus a space to
                // Warnings, which is only written to the log afterwards.
                if (HelperRegistry.IsFastExplorerInstalled())
                {
                    string reason = @"Program <b>'Fast Explorer 2008'</b> has been detected! <br/>It seems to be changing CPU's FPU registers and causes applications crashing, and it will crash Melratra on Context Menu opening. It is recommended to uninstall it.";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "Fast Explorer 2008 " ;
                }
                
                if (HelperRegistry.IsFastExplorerAllDupInstalled())
                {
                    string reason = @"Program <b>'AllDup'</b> has been detected which contains 'Fast Explorer 2008' shell extension! <br/>This causes applications crashing, and it will crash Melratra on Context Menu opening. It is recommended to uninstall it. According to one report, newer version of AllDup doesn't come with it, so after uninstalling it, testing that Melratra's context menu works, you can try installing the latest version of AllDup back if you need it.";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "AllDup/Fast Explorer 2008 ";
                }
                
                if (HelperRegistry.IsFastExplorerAllDupInstalled())
                {
                    string reason = @"Program <b>'AllDup'</b> has been detected which contains 'Fast Explorer 2008' shell extension! <br/>This causes applications crashing, and it will crash Melratra on Context Menu opening. It is recommended to uninstall it.";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "AllDup/Fast Explorer 2008 ";
                }

                if (HelperRegistry.IsFileRenamerTurboInstalled())
                {
                    string reason = @"Program <b>'File Renamer Turbo'</b> 2011 has been detected! <br/>It will crash Melratra on Context Menu opening. It is recommended to uninstall it.";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "File Renamer Turbo ";
                }

                if (HelperRegistry.IsGeoSetterInstalled())
                {
                    MessageBox.Show("Melratra has detected that you have GeoSetter installed." + Environment.NewLine + Environment.NewLine + "This is known to cause Melratra to crash when opening file Context Menu." + Environment.NewLine + "Uninstalling this extension is recommended if you would like to use Melratra.", "WARNING");

                    Warnings += "GeoSetter ";
                }

                
                if (HelperRegistry.IsGT3OsdOn())
                {
                    string reason = @"Detected <b>ASUS GPU Tweak</b> which is known to crash programs that use DirectX rendering (like Melratra). <br/>If OC (or any other unrelated program) is crashing/freezing when resizing window or randomly, you may want to uninstall GPU Tweak (or try turning off OSD in their settings)";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "ASUS GPU Tweak OSD ";
                    renderingIssueDetected = true;
                }

                // %programfiles% is expanded at run time; the two probes differ only by the x64
                // subfolder of the same install location.
                var path3 = Environment.ExpandEnvironmentVariables(@"%programfiles%\ASUSTeKcomputer.Inc\SS2\UserInterface\SS2OSD.dll");
                var path4 = Environment.ExpandEnvironmentVariables(@"%programfiles%\ASUSTeKcomputer.Inc\SS2\UserInterface\x64\SS2OSD.dll");

                if (cHelperFiles.FileExists(path3) || cHelperFiles.FileExists(path4))
                {
                    string reason = @"Detected <b>SS2OSD.dll</b> (part of Sonic Studio app) which is known to crash programs that use DirectX rendering (like OC). <br/>If OC (or any other unrelated program) is crashing/freezing when resizing window or randomly, you may want to uninstall Sonic Studio (or disable ""SVLoadSense"" and ""SS2UILauncher.exe"" from running on startup)";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "SS2OSD ";
                    renderingIssueDetected = true;
                }

                if (HelperRegistry.IsRivaTunerInstalled())
                {
                    string reason = @"Detected <b>RivaTuner</b> which is known to crash programs by hooking into Direct3D libraries and injecting its own code (This program uses DirectX) <br/>If OC (or any other unrelated program) is crashing/freezing when resizing window or randomly, you may want to uninstall RivaTuner";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "RivaTuner ";
                    renderingIssueDetected = true;
                }

                var path5 = Environment.ExpandEnvironmentVariables(@"%programfiles%\D3DGear");

                if (cHelperFiles.DirectoryExists(path5))
                {
                    string reason = @"Detected <b>D3DGear</b> which is known to crash programs by hooking into Direct3D libraries and injecting its own code <br/>If OC (or any other unrelated program) is crashing/freezing when resizing window or randomly, you may want to uninstall D3DGear";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "D3DGear ";
                    renderingIssueDetected = true;
                }

               
                var path6 = Environment.ExpandEnvironmentVariables(@"%windir%\\System32\\lci_proxyumd.dll");
                var path7 = Environment.ExpandEnvironmentVariables(@"%windir%\\System32\\lci_proxyumd.dll");

                if (cHelperFiles.FileExists(path6) || cHelperFiles.FileExists(path7))
                {
                    string reason = @"Detected <b>'Fresco Logic Proxy Display Adapter'</b> (possibly a driver for USB to HDMI adapter) which is known to crash programs that use Direct3D rendering (Melratra uses Direct3D). <br/>";
                    reason += "If OC (or any other unrelated program) is crashing / freezing when resizing window or randomly, you may want to disable that device in Device Manager and uninstall the driver";
                    var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                    dlgNow.ShowDialog();

                    Warnings += "Fresco Logic ";
                    renderingIssueDetected = true;
                }

                // Warnings is only logged; it does not change behaviour.
                if (!string.IsNullOrEmpty(Warnings))
                {
                    Serilog.Log.Information("Startup check found programs causing issues: " + Warnings + ". Consider uninstalling these.");
                }

                // When a rendering conflict was found and hardware rendering is on, the user is
                // steered to software rendering. On the first two runs an OK dialog is shown, and
                // if it returns true the switch is saved and the app shuts down. Later runs ask
                // Yes/No, and any answer but Yes does the same.
                if (renderingIssueDetected && Properties.Settings.Default.UseHardwareRendering)
                {
                    string reason = "";

                    if (Properties.Settings.Default.NumberOfRuns < 2)
                    {
                        reason = "Program will now close to switch to <b>Software rendering</b> for the next start<br/>(disables Acrylic/Mica effects also)<br/>Once you uninstall/disable mentioned software you can switch back to using Hardware acceleration in Advanced settings";

                        var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.OK, Properties.Resources.Warning);
                        var result = dlgNow.ShowDialog();

                        if (result == true)
                        {
                            // SessionExitCode 0 is saved together with the rendering switch. A
                            // saved -1 is what makes Window_Loaded rerun these checks on the next
                            // start.
                            Properties.Settings.Default.SessionExitCode = 0;
                            Properties.Settings.Default.UseHardwareRendering = false;
                            Properties.Settings.Default.Save();

                            Application.Current.Shutdown(0);
                        }
                    } else
                    {
                        reason = "Did you uninstall/disable reported software?<br/>Yes to continue running<br/>(acknowledge that program may crash if mentioned software was not uninstalled/disabled)<br/><br/><b>No</b> to <b>disable hardware acceleration</b> in OC for the next start<br/>(disables Acrylic/Mica effects also; program will close; start it again)";

                        var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.YesNo, Properties.Resources.Warning);
                        var result = dlgNow.ShowDialog();

                        if (result != true)
                        {
                            Properties.Settings.Default.SessionExitCode = 0;
                            Properties.Settings.Default.UseHardwareRendering = false;
                            Properties.Settings.Default.Save();

                            Application.Current.Shutdown(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            }
        }

        /// <summary>
        /// Opens browser or selects the file by processing its arguments
        /// </summary>
        /// <param name="args"></param>
        internal bool OpenFromArgs(string[] args)
        {
            // Returns true only when a path from the arguments was handed to a window. False
            // covers a refusal during startup or closing, no path, a path that does not exist, and
            // errors.
            if (args == null || !isStartupInitialized || isTerminating)
            {
                return false;
            }
            
            if (Properties.Settings.Default.LogDetailedMessages)
            {
                Log.Information("Open from args "+string.Join("|", args));
            }

            var fromArgs = GetPathFromArguments(args);

            // No path in the arguments. With SwitchToWindow on, Shift not held and no program
            // window active, the last used window is brought forward. Otherwise a new window is
            // requested, and if that is refused (for instance the new-window dialog is cancelled)
            // the last used window is shown instead.
            if (fromArgs == null || fromArgs.Item1 == null)
            {
                if (Properties.Settings.Default.SwitchToWindow && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && !HelperWindow.IsActiveWindowAnyOfOCWindows())
                {
                    SwitchToLastUsedWindow(false);

                } else
                {
                    var win = CreateWindow("");
                    if (win == null)
                    {
                        SwitchToLastUsedWindow(false);
                    }
                }
                return false;
            }

            var path = fromArgs.Item1;

            try
            {
                // A bare drive such as "D:" gets a trailing backslash and becomes "D:\", so it
                // names the drive root rather than that drive's current directory.
                if (path.Length == 2 && path[1] == ':')
                {
                    path += "\\";
                }

                if (Properties.Settings.Default.LogDetailedMessages)
                {
                    Log.Information("Open from args Path=" + path);
                }

               
                // Library folders and the GodMode folder path are passed to Explorer instead of
                // being opened in a program window.
                if (path.Contains(@"\Microsoft\Windows\Libraries"))
                {
                    cHelperFiles.OpenInExplorer(path);
                } else if (path.Contains("GodMode.{ED7BA470-8E54-465E-825C-99712043E01C}"))
                {
                    cHelperFiles.OpenInExplorer(path);
                } else
                { 

                // An existing path is opened with its item selected directly when the arguments
                // ask for it (-select, /select or a "select," form), when SelectFileAfterShellOpen
                // is off, or when the path contains \Users\. Otherwise WaitForSelectionOrOpen
                // briefly listens for the shell's selection in that folder. That call is not
                // awaited, so true is returned while the wait continues.
                if (cHelperFiles.FileOrFolderExists(path))
                {
                    var selectFileIfFileExists = args.Any(x => x.ToLower() == "-select" || x.ToLower() == "/select" || x.ToLower().Contains("select,"));

                    if (selectFileIfFileExists || !Properties.Settings.Default.SelectFileAfterShellOpen || path.Contains("\\Users\\"))
                    {
                        SwitchToLastUsedWindowAndOpenPath(path, fromArgs.Item2, selectFileIfFileExists);
                    } else
                    {
                        WaitForSelectionOrOpen(path, fromArgs.Item2);
                    }

                    return true;
                }
                else
                {
                        // Paths that do not exist on disk. This shell identifier and a lone
                        // backslash both open the root view. Anything else is tried as a switch by
                        // ProcessNonPathArguments; for example, "-license" arrives here as
                        // "license" from GetPathFromArguments.
                        if(path.Equals("::{20d04fe0-3aea-1069-a2d8-08002b30309d}", StringComparison.OrdinalIgnoreCase))
                        {
                            SwitchToLastUsedWindowAndOpenPath("\\", fromArgs.Item2);

                            return true;
                        }

                        if (path == "\\")
                    {
                        SwitchToLastUsedWindowAndOpenPath(path, fromArgs.Item2);
                        return true;
                    }

                    // When no switch was recognised and the program is registered as the default
                    // file manager, the path is left to Explorer. Otherwise the last used window
                    // is shown, and the missing-item error is logged only if no window could be
                    // shown or created.
                    if (!ProcessNonPathArguments(args))
                    {
                        if (HelperRegistry.IsRegisteredAsDefault(false))
                        {
                            cHelperFiles.OpenInExplorer(path);
                        }
                        else
                        {
                            var lastUsedWindow = SwitchToLastUsedWindow(false);

                            if (lastUsedWindow == null)
                            {
                                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemDoesNotExist, path);
                            }
                        }
                    }
                }
                }
            }
            catch (Exception ex)
            {
                // Errors in the branches above show a dialog with the exception message and go to
                // telemetry, and the method then returns false.
                MessageBox.Show("Invalid startup argument: \"" + App.CommandLineArgs?.ToString() + "\"" + ex.Message);

                Telemetry.TrackException(ex);
            }

            Log.Information(args.ToString());

            return false;
        }

        /// <summary>
        /// Waits at most 250 ms for the shell to report which item is selected in watchPath. It
        /// then opens the folder with that item selected, or the folder alone if nothing usable
        /// arrives. For example, watchPath "D:\Photos" and a report ending in "img1.jpg" open
        /// "D:\Photos\img1.jpg" if that file exists.
        /// </summary>
        private async Task WaitForSelectionOrOpen(string watchPath, OpenPathLocations openPathLocation)
        {
            // Trailing null characters are stripped before the path is watched and later combined
            // with a file name.
            watchPath = watchPath.TrimEnd('\0');

            try
            {
                var tcs = new TaskCompletionSource<string>();

                var scl = new IShellWinReg.MonitorFolderCom(watchPath, new System.Windows.Interop.WindowInteropHelper(this).Handle);

                Action<string> handler = (s) =>
                {
                    // TrySetResult ignores reports after the first one, so only the first
                    // selection counts.
                    tcs.TrySetResult(s);
                };

                scl.OnReceived += handler;

                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Whichever task finishes first wins; the 250 ms delay bounds how long opening the
                // folder is held back.
                Task winner = await Task.WhenAny(tcs.Task, Task.Delay(250));

                // The handler is detached and the monitor cleaned up in both outcomes, before the
                // result is used.
                scl.OnReceived -= handler;
                scl.Cleanup();

                if (winner == tcs.Task)
                {
                    var selectedFile = tcs.Task.Result;

                    if (!string.IsNullOrEmpty(selectedFile))
                    {
                        // Only the file name from the report is kept and joined with watchPath, so
                        // the item is looked up in the folder being opened. If it is not there,
                        // the code falls through to opening watchPath without a selection.
                        var filename = Alphaleonis.Win32.Filesystem.Path.GetFileName(selectedFile);
                        var combinedPath = Alphaleonis.Win32.Filesystem.Path.Combine(watchPath, filename);

                        if (cHelperFiles.FileOrFolderExists(combinedPath))
                        {
                            if (Properties.Settings.Default.LogDetailedMessages)
                            {
                                Log.Information($"Open from args selection set to = {combinedPath} in {sw.ElapsedMilliseconds}ms");
                            }

                            SwitchToLastUsedWindowAndOpenPath(combinedPath, openPathLocation, true);

                            return;
                        } else
                        {
                            if (Properties.Settings.Default.LogDetailedMessages)
                            {
                                Log.Information("Open from args selection not found="+combinedPath);
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
              
            }
            catch (System.IO.FileNotFoundException e)
            {
                // A missing file ends the method without opening anything. An access error, caught
                // above, falls through to opening watchPath, and any other error is reported first
                // and then also falls through.
                Serilog.Log.Error(e.Message);

                return;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                Serilog.Log.Error(ex.Message);
            }

            if (Properties.Settings.Default.LogDetailedMessages)
            {
                Serilog.Log.Information("Open from args file to select not set within 1 second. Opening " + watchPath);
            }

            SwitchToLastUsedWindowAndOpenPath(watchPath, openPathLocation);
        }

        /// <summary>
        /// Removes the first "-newtab" and the first "/newtab" from the list in place and reports
        /// whether either was present. For example, ["-newtab", "-o", "C:\x"] becomes ["-o",
        /// "C:\x"] and the call returns true, so the flag is not later taken as a path.
        /// </summary>
        private static bool HasNewTabArgs(List<string> args) //if -newtab then remove it and return true
        {
            if (args == null || args.Count == 0)
            {
                return false;
            }

            if (args.Contains("-newtab") || args.Contains("/newtab"))
            {
                args.Remove("-newtab");
                args.Remove("/newtab");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts on program switches anywhere in args and returns true when updateresources,
        /// license, resetwindowposition or openwin ran. fix and resetconfig end the process, while
        /// forcelatest and fixtaskbaricons act without setting the result. Matching ignores case
        /// and accepts a leading - or /.
        /// </summary>
        private bool ProcessNonPathArguments(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return false;
            }

            bool started = false;

            for (int i = 0; i < args.Length; i++)
            {
                string x = args[i];

                // Arguments of two characters or fewer are skipped, so short forms such as "-o" or
                // "/p" are never acted on here.
                if (x.Length <= 2) {
                    continue;
                }

                if (!(x.Substring(0, 1) == "-" || x.Substring(0, 1) == "/"))
                {
                    continue;
                }

                string arg = x.Substring(1).ToLower();

                if (arg == "updateresources")
                {
                    cHelperFiles.UpdateAllFilesInUserFolder();

                    started = true;

                } else if (arg == "fix")
                {
                    // -fix clears the font, the custom theme path and acrylic, saves them and
                    // kills the process, so nothing else runs with the old values.
                    Properties.Settings.Default.Font = "";
                    Properties.Settings.Default.CustomThemePath = "";
                    Properties.Settings.Default.UseAcrylic = false;
                    Properties.Settings.Default.Save();

                    MessageBox.Show("Configuration reset. Start program again without -fix switch");
                    Process.GetCurrentProcess().Kill();
                }
                else if (arg == "resetconfig")
                {
                    // The settings file is deleted and the process killed. If the delete fails,
                    // the error is ignored and startup carries on with the existing configuration.
                    string path = SettingsManager.PortableSettingsFullPath;

                    try
                    {
                        System.IO.File.Delete(path);
                        MessageBox.Show("Configuration reset. Start program again without -resetconfig switch");
                        Process.GetCurrentProcess().Kill();
                    }
                    catch
                    {

                    }
                }
                else if (arg == "license")
                {
                    // The hardware ID string is placed on the clipboard; a clipboard failure is
                    // ignored and the same message is shown.
                    string ids = HWDInfo.GetIDsString();

                    try { Clipboard.SetText(ids); }
                    catch {; }

                    MessageBox.Show("Validation key is on clipboard. Paste in mail to support@vendor.example with a proof of purchase");
                    started = true;
                }
                else if (arg == "forceupdate")
                {
                    TryUpdate(true);
                }
                else if (arg == "resetwindowposition")
                {
                    var lastUsedWindow = SwitchToLastUsedWindow(false);

                    HelperWindow.ResetWindowPositionToMain(lastUsedWindow);

                    Properties.Settings.Default.WindowPlacementFileAutomator = "";
                    Properties.Settings.Default.WindowPlacementPreview = "";
                    Properties.Settings.Default.WindowPlacementSearch = "";
                    Properties.Settings.Default.WindowPlacementSettings = "";

                    started = true;
                }
                else if (arg == "openwin")
                {
                    // The argument after -openwin, if there is one, is taken as the window name.
                    // The loop then visits it too, but it is only acted on if it is itself a
                    // switch.
                    if (i + 1 < args.Length)
                    {
                        string winName = args[i + 1];

                        CreateWindow(winName);
                    }
                    else
                    {
                        CreateWindow("");
                    }

                    started = true;
                }
                else if (arg == "fixtaskbaricons")
                {
                    try
                    {
                        HelperWindow.FixBrokenTaskbarIcons();
                    } catch (Exception ex)
                    {
                        Serilog.Log.Error(ex.Message);
                        Telemetry.TrackException(ex);
                    }
                }
            }

            return started;
        }

        /// <summary>
        /// Extracts one path, and the pane it should open in, from command-line style arguments, or
        /// returns null. An explicit location switch followed by a value wins. Otherwise the last
        /// argument is the path, opened in the active pane, or in a new tab when
        /// OpenArgsPathInNewTab is set.
        /// </summary>
        private Tuple<string, OpenPathLocations> GetPathFromArguments(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            var listArgs = args.ToList();

            // The running executable's file name in lower case. A first argument containing it is
            // taken as the program path itself and dropped.
            string exeName = Alphaleonis.Win32.Filesystem.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).ToLower();

            if (listArgs[0].ToLower().Contains(exeName))
            {
                listArgs.RemoveAt(0);
            }

            if (listArgs.Count == 0)
            {
                return null;
            }

            var hasNewTab = HasNewTabArgs(listArgs);

            string mainfile = null;
            OpenPathLocations openPathLocation = OpenPathLocations.None;

            // The loop stops one short of the end so every location switch has a following value;
            // the first recognised switch returns at once with that value.
            for (int i = 0; i < listArgs.Count - 1; i++)
            {
                if (listArgs[i].Length < 2)
                {
                    continue;
                }

                if (!(listArgs[i].Substring(0, 1) == "-" || listArgs[i].Substring(0, 1) == "/"))
                {
                    continue;
                }

                string arg = listArgs[i].Substring(1).ToLower();

                // Maps switches to locations, with -newtab changing some. For example, "-b2 D:\x"
                // gives BottomPane, or BottomPaneNewTab when -newtab was also given, and "-open"
                // with -newtab opens a new window.
                switch (arg)
                {
                    case "path":
                    case "p":
                        openPathLocation = OpenPathLocations.ActivePaneNewTab;
                        break;
                    case "p2":
                        openPathLocation = OpenPathLocations.InactivePaneNewTab;
                        break;
                    case "o":
                    case "open":
                        openPathLocation = hasNewTab ? OpenPathLocations.NewWindowActivePaneNewTab : OpenPathLocations.ActivePane;
                        break;
                    case "b1":
                    case "browser1":
                        openPathLocation = hasNewTab ? OpenPathLocations.InactivePaneNewTab : OpenPathLocations.InactivePane;
                        break;
                    case "b2":
                    case "browser2":
                        openPathLocation = hasNewTab ? OpenPathLocations.BottomPaneNewTab : OpenPathLocations.BottomPane;
                        break;
                }

                if (openPathLocation != OpenPathLocations.None)
                {
                    // Quotes are removed and the drive letter upper-cased. "." becomes the
                    // process's current directory, which is null if it cannot be read, and
                    // OpenFromArgs treats a null path as no path.
                    mainfile = listArgs[i + 1].Replace("\"", string.Empty);
                    mainfile = cHelperFiles.ToDriveUppercase(mainfile);

                    if (mainfile == ".")
                    {
                        mainfile = GetEnvDir();
                    }

                    return new Tuple<string, OpenPathLocations>(mainfile, openPathLocation);
                }
            }

            
            // Without a location switch the last argument is the path. A leading - or / and an
            // Explorer-style "select," prefix are removed, so "/select,C:\a.txt" becomes
            // "C:\a.txt".
            var file = listArgs[listArgs.Count - 1];

            if (file.Length > 1)
            {
                // Select
                if (file.Substring(0, 1) == "-" || file.Substring(0, 1) == "/")
                {
                    // Only the first character is dropped, so "-select,x" and "/select,x" both
                    // reach the "select," check below.
                    file = file.Substring(1);
                }

                if (file.StartsWith(@"select,"))
                {
                    file = file.Substring(7);
                }
            }

            mainfile = file.Replace("\"", string.Empty);

            mainfile.TrimEnd(new char[] {' '});

            // Empty or blank input yields no path at all, so OpenFromArgs takes its no-path
            // branch.
            if (string.IsNullOrWhiteSpace(mainfile))
            {
                return null;
            }

            // "." becomes the current directory only when that directory exists; otherwise the
            // literal "." is passed on.
            if (mainfile == ".")
            {
                var envDir = GetEnvDir();

                try
                {
                    if (envDir != null && cHelperFiles.DirectoryExists(envDir))
                    {
                        mainfile = envDir;
                    }
                } catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                    return null;
                }
            }

            try
            {
                // A "~" is taken as a sign of an 8.3 short name and expanded to the long path. If
                // expansion fails, the error is reported and no path is returned.
                if (mainfile.Contains("~"))
                {
                    mainfile = Alphaleonis.Win32.Filesystem.Path.GetLongFrom83ShortPath(mainfile);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);

                MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidPath+" [File contains ~, treated at 8.3 short path]", "");

                return null;
            }

            if(Properties.Settings.Default.OpenArgsPathInNewTab)
            {
                return new Tuple<string, OpenPathLocations>(mainfile, OpenPathLocations.ActivePaneNewTabAndSwitch);
            }

            return new Tuple<string, OpenPathLocations>(mainfile, OpenPathLocations.ActivePane);
        }

        /// <summary>
        /// Brings the last used window forward, or creates one when none is open, and returns it;
        /// null means creation was refused. An existing window gets sideIn through SwitchToWindow,
        /// while a newly created one is slid in by HelperWindow only when sideIn is true.
        /// </summary>
        internal OCWinBase SwitchToLastUsedWindow(bool sideIn)
        {
            // OfType skips null entries, so a list holding only nulls counts as empty.
            if (ProgramWindows.Count > 0 && ProgramWindows.OfType<OCWinBase>().Any())
            {
               // An index of -1, or one past the end, falls back to the first window.
               var window = ProgramWindows[(lastUsedWindowIndex < ProgramWindows.Count && lastUsedWindowIndex != -1) ? lastUsedWindowIndex : 0];

                window.SwitchToWindow(sideIn);

                return window;
            }

            var win = CreateWindow("");

            if (win == null) {
                return null;
            }

            if (sideIn)
            {
                HelperWindow.SlideWindowIn(win);
            }

            return win;
        }

        /// <summary>
        /// Opens path in the last used window and brings it forward, or creates a window when none
        /// is open. In the create case only the path is stored in _startupPathFromArgsToOpen for
        /// the new window; openPathLocation and sel are not passed on.
        /// </summary>
        public void SwitchToLastUsedWindowAndOpenPath(string path, OpenPathLocations openPathLocation, bool sel = false)
        {
            if (ProgramWindows.Count > 0 && ProgramWindows.OfType<OCWinBase>().Any())
            {
                var window = ProgramWindows[(lastUsedWindowIndex < ProgramWindows.Count && lastUsedWindowIndex != -1) ? lastUsedWindowIndex : 0];

                // The path is opened before SwitchToWindow brings the window forward.
                window.OpenPath(path, openPathLocation, sel);
                window.SwitchToWindow(false);
            }
            else
            {
                OCWinBase win = CreateWindow("");

                if (win != null)
                {
                    win._startupPathFromArgsToOpen = path;
                    win.SwitchToWindow(false);
                }
            }
        }

        /// <summary>
        /// The "temp" name makes CreateWindow copy the window type and pane split of the last used
        /// window into default settings. The path is left in _startupPathFromArgsToOpen for the new
        /// window.
        /// </summary>
        internal void CreateTempWindowAndOpenPath(string path)
        {
            OCWinBase win = CreateWindow("temp");

            if (win != null)
            {
                win._startupPathFromArgsToOpen = path;
            }
        }


        #region WindowsHook

        /// <summary>
        /// Hook added to this window's HwndSource in Window_Loaded, so it sees each message before
        /// WPF does. Setting handled stops WPF's own processing of that message, and the return
        /// value is always zero.
        /// </summary>
        private IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_SHELLNOTIFY is WM_USER + 1, the number this hook checks for shell change
            // notifications.
            const int WM_SHELLNOTIFY = 0x0401;
            const int WM_SYSCOMMAND = 0x0112;
            const int SC_MINIMIZE = 0xF020;
            const int WM_NCHITTEST = 0x0084;
            const int WM_DWMCOLORIZATIONCOLORCHANGED = 0x0320;
            const int WM_ACTIVATEAPP = 0x001C;

            if (msg == WM_SHELLNOTIFY)
            {
                // lParam carries the shell event code. NotificationReceipt fills info and returns
                // true for a notification it could decode, after which media insertion and removal
                // are passed on to DrivesManager.
                NotifyInfos info = new NotifyInfos((ShellNotifications.SHCNE)(uint)(int)lParam);

                if (Notifications.NotificationReceipt(wParam, lParam, ref info))
                {
                    if (info.Notification == ShellNotifications.SHCNE.SHCNE_MEDIAINSERTED)
                    {
                        DrivesManager.Instance.DriveAdd(info.Item1);
                    }

                    if (info.Notification == ShellNotifications.SHCNE.SHCNE_MEDIAREMOVED)
                    {
                        DrivesManager.Instance.DriveRemove(info.Item1);
                    }
                }
            }

            // Minimizing goes to the system tray
            if ((msg == WM_SYSCOMMAND) && (wParam.ToInt32() & 0xFFF0) == SC_MINIMIZE && Properties.Settings.Default.MinimizeToTray)
            {
                // The low four bits of wParam are masked off before comparing with SC_MINIMIZE
                // because the system uses them internally. With MinimizeToTray on, minimizing
                // hides this window, and handled stops the normal minimize.
                this.Visibility = Visibility.Hidden;
                handled = true;
            }

            // Hit test coordinates that don't fit in 32 bits are swallowed
            if (msg == WM_NCHITTEST)
            {
                // In a 64-bit process IntPtr.ToInt32 throws OverflowException when lParam lies
                // outside the 32-bit range. Such hit tests are marked handled, so WPF's own
                // processing never receives the value.
                try
                {
                    lParam.ToInt32();
                }
                catch (OverflowException)
                {
                    handled = true;
                }
            }
            
            if (msg == WM_WTSSESSION_CHANGE)
            {
                Console.Write("WM_WTSSESSION_CHANGE ");

                // Each session code is logged by name. Lock and unlock are also marked handled,
                // and unlock records the reconnect time in LastSessionConnect.
                switch (wParam.ToInt32())
                {
                    case WTS_CONSOLE_CONNECT:
                        Console.Write("WTS_CONSOLE_CONNECT\n");
                        SetRemoteSessionStatus("WTS_CONSOLE_CONNECT");
                        break;

                    case WTS_CONSOLE_DISCONNECT:
                        Console.Write("WTS_CONSOLE_DISCONNECT\n");
                        SetRemoteSessionStatus("WTS_CONSOLE_DISCONNECT");
                        break;

                    case WTS_REMOTE_CONNECT:
                        Console.Write("WTS_REMOTE_CONNECT\n");
                        SetRemoteSessionStatus("WTS_REMOTE_CONNECT");
                        break;

                    case WTS_REMOTE_DISCONNECT:
                        Console.Write("WTS_REMOTE_DISCONNECT\n");
                        SetRemoteSessionStatus("WTS_REMOTE_DISCONNECT");
                        break;

                    case WTS_SESSION_LOGON:
                        Console.Write("WTS_SESSION_LOGON\n");
                        SetRemoteSessionStatus("WTS_SESSION_LOGON");
                        break;

                    case WTS_SESSION_LOGOFF:
                        Console.Write("WTS_SESSION_LOGOFF\n");
                        SetRemoteSessionStatus("WTS_SESSION_LOGOFF");
                        break;

                    case WTS_SESSION_LOCK:
                        Console.Write("WTS_SESSION_LOCK\n");
                        SetRemoteSessionStatus("WTS_SESSION_LOCK");
                        handled = true;
                        break;

                    case WTS_SESSION_UNLOCK:
                        Console.Write("WTS_SESSION_UNLOCK\n");
                        SetRemoteSessionStatus("WTS_SESSION_UNLOCK");
                        MainSettings.Instance.LastSessionConnect = DateTime.Now;
                        handled = true;
                        break;

                    case WTS_SESSION_REMOTE_CONTROL:
                        Console.Write("WTS_SESSION_REMOTE_CONTROL\n");
                        SetRemoteSessionStatus("WTS_SESSION_REMOTE_CONTROL");
                        break;
                }
            }



            // DWM colour changes and every session change message are marked handled, whatever
            // their code.
            if (msg == WM_DWMCOLORIZATIONCOLORCHANGED || msg == WM_WTSSESSION_CHANGE)
            {
                handled = true;
            }

            // For WM_ACTIVATEAPP, wParam is 1 when the application is being activated and 0 when
            // it is deactivated.
            if (msg == WM_ACTIVATEAPP && wParam.ToString() == "1")
            {
                Log.Information("App activated");
            }


            if (msg == WM_QUERYENDSESSION)
            {
                Log.Information("Computer shutting down");

                // ClosingState is set before TryClose. As a result, TryClose skips the
                // file-transfer prompt, and Window_Closed skips telemetry flushing, notification
                // unregistration, the USB watcher stop and killing the connector process.
                MainSettings.Instance.ClosingState = ClosingStates.ComputerShuttingDown;

                // Registers a shutdown-block reason for this window so settings can be saved
                // during the close; the result is only logged.
                if (ShutdownBlockReasonCreate(hWndSource.Handle, Properties.Resources.ShutdownMessage))
                {
                    Log.Information("Blocking shutdown to save settings");
                } else
                {
                    Log.Information("Couldn't stop shutdown");
                }

                TryClose();
            }

            if (msg == WM_SHOWWINDOW)
            {
                // A non-zero wParam means the window is being shown. Once this hook is in place,
                // every attempt to show the manager turns into Hide, which keeps it invisible
                // after startup.
                bool first = wParam != IntPtr.Zero;

                if (first)
                {
                    handled = true;

                    this.Hide();

                    Log.Information("WindowManager shown (window message WM_SHOWWINDOW)");
                }
            }
            else if (msg == WM_WINDOWPOSCHANGED)
            {
                // For this message lParam points to a WINDOWPOS structure. A position change
                // carrying SWP_SHOWWINDOW is marked handled.
                var hookStruct = Marshal.PtrToStructure<ExtraWndProc.WINDOWPOS>(lParam);

                var SWP_SHOWWINDOW = (uint)0x0040;

                bool isOneOfTheSlowFlagsPresent = (hookStruct.flags & SWP_SHOWWINDOW) != 0;

                if (isOneOfTheSlowFlagsPresent)
                {
                    handled = true;
                }

                // Only with detailed logging on: changes that show or activate the window
                // (SWP_NOACTIVATE clear) also hide it and log its position, size and flags.
                if (Properties.Settings.Default.LogDetailedMessages)
                {
                    var SWP_NOACTIVATE = (uint)0x0010;

                    bool isDoNotActivateFlagNotSet = (hookStruct.flags & SWP_NOACTIVATE) == 0;

                    string msgTrapped = $"Window Manager position changed: {hookStruct.x}, {hookStruct.y}, Size: {hookStruct.cx}x{hookStruct.cy} Flags: {hookStruct.flags} | ShowWindow: {isOneOfTheSlowFlagsPresent} | Activate: {isDoNotActivateFlagNotSet}";

                    if (isOneOfTheSlowFlagsPresent || isDoNotActivateFlagNotSet)
                    {
                        handled = true;

                        this.Hide();

                        Log.Information(msgTrapped);
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads AppsUseLightTheme under the current user's Personalize key. A value of 0 gives
        /// Dark; any other value, a missing value (default 1) or a missing key gives Light. A read
        /// error, including a value of another type failing the int cast, is logged and gives Dark.
        /// </summary>
        private static WindowsTheme GetWindowsTheme()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", false))
                {
                    if (key == null)
                    {
                        return WindowsTheme.Light;
                    }

                    int value = (int)key.GetValue("AppsUseLightTheme", 1);
                    return value == 0 ? WindowsTheme.Dark : WindowsTheme.Light;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }

            return WindowsTheme.Dark;
        }

        /// <summary>
        /// The session status is only written to the log.
        /// </summary>
        private static void SetRemoteSessionStatus(string status)
        {
            Log.Information(status);
        }
        #endregion
        /// <summary>
        /// Pairs with ResumeDrawing. While suspended, the target window does not repaint, so a
        /// batch of changes can be applied before it redraws once.
        /// </summary>
        public static void SuspendDrawing(IntPtr handle)
        {
            SendMessage(handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(IntPtr handle)
        {
            SendMessage(handle, WM_SETREDRAW, true, 0);
        }

        #region Startup logic

        /// <summary>
        /// Startup on the splash window. It records the crash state of the last session, copies
        /// resources on a worker thread after an upgrade or on first run, shows the first-run
        /// window or migrates settings, and waits for the copy. It then applies theme resources,
        /// hooks messages, loads the tags database and licence, and only after that sets
        /// isStartupInitialized and handles arguments. Afterwards the window shrinks and hides,
        /// hotkeys and watchers start, last-session crashes are reported, and after 4 s the refresh
        /// loop begins.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            

            TempLogStartup("Program start time "+ MainSettings.programStartTime.ToString());
            TempLogStartup("Window loaded at " + DateTime.Now.ToString());

            if (!SingleInstanceApplication3.ApplicationInstanceManager.IsFirstInstance)
            {
                var reason = "WindowManager LOADED from second instance" + Environment.NewLine + SingleInstanceApplication3.ApplicationInstanceManager._errorLog.ToString();

                cHelper.WriteToEventLog(reason);
                Telemetry.TrackException(new Exception(reason));
            }

            // OnLastWindowClose keeps the app running while any window is open, including this
            // hidden manager, so closing every explorer window does not end the process by itself.
            Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

            try
            {
                var copyFinished = false;
                // SessionExitCode is a crash marker. It is set to -1 below during startup, and
                // Window_Closed writes 0 for any exit code other than -1, so a -1 found at the
                // next start means Window_Closed did not run. The old value is copied here because
                // it is overwritten below.
                int previousSessionExitCode = Properties.Settings.Default.SessionExitCode;

                // A licensed user whose last session left -1 gets the detailed environment checks
                // and a lookup of the last crashing error since the previous start time. Other
                // non-zero codes are only reported to telemetry.
                if (Properties.Settings.Default.LicenseAccepted && Properties.Settings.Default.SessionExitCode == -1)
                {
                    Serilog.Log.Information($"Last sessions ended with exit code {Properties.Settings.Default.SessionExitCode}. Running a startup check...");

                    FirstStartCheckup(true);

                    Serilog.Log.Information("Startup check done");

                    cHelper.GetLastCrashingError(Properties.Settings.Default.LastSessionStartDateTime, true);
                } else 
                {
                    if (Properties.Settings.Default.SessionExitCode != 0)
                        Telemetry.TrackException(new Exception("Last exit code was "+ Properties.Settings.Default.SessionExitCode));
                }

                // The new marker is persisted by the Settings.Save further down in this method.
                Properties.Settings.Default.SessionExitCode = -1;

                Assembly curAssembly = Assembly.GetEntryAssembly();
                string thisVersion = curAssembly.GetName().Version.ToString();

                string savedVersion = Properties.Settings.Default.ProgramVersion;

                // Before the licence is accepted, a start with hardware rendering on also runs the
                // detailed checks.
                if(!Properties.Settings.Default.LicenseAccepted && Properties.Settings.Default.UseHardwareRendering)
                {
                    FirstStartCheckup(true);
                }

                if (!MainSettings.Instance.IsMemoryLeakChecking)
                {
                    // Resources are copied on the first run, or when the entry assembly version
                    // differs from the saved one. Memory-leak checking skips the copy entirely.
                    if (Properties.Settings.Default.LicenseAccepted == false || !(thisVersion == savedVersion))
                    {
                        TempLogStartup("No license or different version");

                        try
                        {
                            OverlayText.Text = Properties.Resources.Updating;
                            OverlayText.Visibility = Visibility.Visible;

                            // The copy runs on a foreground thread (IsBackground false), so the
                            // process does not end while it works. Up to three attempts are made,
                            // 500 ms apart. On the third failure, a message explaining the likely
                            // cause is shown on the UI thread and the process exits.
                            var doCopy = new Thread(() =>
                            {
                                Serilog.Log.Information("Updating resource files...");
                                for (int i = 0; i <= 2; i++)
                                {
                                    try
                                    {
                                        var x = ResourcesHelper.FileDesignsDir;

                                        // With the settings folder beside the program the copy is
                                        // skipped entirely and counted as success.
                                        if (MainSettings.ProgramSettingsDir != SettingsDirs.Program)
                                        {
                                            TempLogStartup("Updating res files");
                                            Alphaleonis.Win32.Filesystem.Directory.Copy(Path.Combine(ResourcesHelper.ProgramDir, "Themes"), Path.Combine(SettingsManager.AllSettingsDir, "Themes"), true);
                                            Log.Information("Themes");

                                            Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(Path.Combine(SettingsManager.AllSettingsDir, "Resources"));// Create this folder in case it does not exist for some folks.


                                            ResourcesHelper.EnsureResourcesDir("FolderIcons");
                                            Log.Information("Folder icons");

                                            ResourcesHelper.EnsureResourcesDir("MainFolderIcon");
                                            Log.Information("Main folder icons");

                                            ResourcesHelper.EnsureResourcesDir("MenuIcons");
                                            Log.Information("Menu icons");

                                            ResourcesHelper.EnsureResourcesDir("ProgramIcons");
                                            Log.Information("Program icons");

                                            ResourcesHelper.EnsureResourcesDir("Scripts");
                                            Log.Information("Scripts");

                                            ResourcesHelper.EnsureDirTemplates();
                                            Log.Information("Templates");

                                            // File icons are copied only for the Installed
                                            // release.
                                            if (MainSettings.Instance.ProgramRelease == ProgramReleases.Installed)
                                            {
                                                ResourcesHelper.EnsureResourcesDir("FileIcons");
                                                Log.Information("File icons");
                                            }

                                            // A failure for MainFolderThumbnail is reported but
                                            // does not fail the attempt.
                                            try
                                            {
                                                ResourcesHelper.EnsureResourcesDir("MainFolderThumbnail");
                                            } catch (Exception ex)
                                            {
                                                Telemetry.TrackException(ex);
                                            }


                                            TempLogStartup("Updating res files done");
                                        }

                                        // A success after failures is reported with the retry
                                        // count; success on the third pass reports 2.
                                        if (i > 0)
                                        {
                                            Telemetry.TrackException(new Exception($"Startup copy success only after retrying {i} times"));
                                        }

                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        TempLogStartup("Updating res files failed with exception "+ex.Message);

                                        Log.Error(ex.Message);

                                        // Only the last failure (i == 2) ends the program, and
                                        // directory-not-found errors are kept out of telemetry.
                                        if (i == 2)
                                        {
                                            if (!(ex is DirectoryNotFoundException))
                                            {
                                                Telemetry.TrackException(ex);
                                            }
                                            string msg = "";

                                            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
                                            {
                                                msg = $"Melratra couldn't create Settings folder in User folder<br/>Please report what might be different with your Windows setup (user folder is encrypted, redirected, on OneDrive, or similar)<br/>support@vendor.example<br/>This issue can be avoided by running standalone version from vendor.example<br/>The full error is:<br/>" + ex.Message;
                                            }
                                            else if (ex is UnauthorizedAccessException)
                                            {
                                                msg = "Melratra couldn't setup necessary files because Windows doesn't allow access to <br/>" + SettingsManager.AllSettingsDir + "<br/>This could be due to security software or cloud file synchronization software preventing access to the settings folder.<br/>The full error message is:<br/>" + ex.Message;
                                            } else
                                            {
                                                msg = "Melratra couldn't setup necessary files in <br/>" + SettingsManager.AllSettingsDir + "<br/>Necessary files might be missing. Did you download the program from the official website?<br/>Please report what might be different with your Windows setup (user folder is encrypted, redirected, on OneDrive, or similar)<br/>support@vendor.example<br/>This issue can be avoided by running portable version from vendor.example<br/>The full error is:<br/>" + ex.Message;
                                            }

                                            // A message containing either marker replaces the text
                                            // chosen above with the encrypted-folder explanation,
                                            // whatever the release.
                                            if (ex.Message.Contains("(6000)")
                                                || ex.Message.Contains("crypted"))
                                            {
                                                msg = "User folder " + SettingsManager.AllSettingsDir + " is encrypted so program cannot save settings there and cannot run. <br/>Please uninstall Store version of the program and download standalone installer from https://vendor.example because that version saves settings in different folder.";
                                            }

                                            // Invoke blocks the copy thread until the dialog
                                            // closes and the process exits.
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                Serilog.Log.Information(msg);

                                                var dlg = new SimpleMessageBox(msg, MessageBoxButton.OK);
                                                dlg.ShowDialog();

                                                Environment.Exit(0);
                                            });
                                        }
                                    }
                                    Thread.Sleep(500);
                                    Serilog.Log.Information("Retrying...");
                                    TempLogStartup("Resource updates retrying");
                                }
                                // After the loop, copyFinished is flipped on the UI thread through
                                // the dispatcher, where the wait loop further down polls it every
                                // 100 ms.
                                this.Dispatcher?.BeginInvoke(new Action(() =>
                                {
                                    copyFinished = true;
                                    Serilog.Log.Information("Update finished");

                                }));
                            });
                            doCopy.Name = "InitialCopyOfResources";
                            doCopy.IsBackground = false;
                            doCopy.Start();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Startup copy interrupted");
                            Telemetry.TrackException(ex);
                            // If the thread could not be started, the copy counts as finished so
                            // startup does not wait forever.
                            copyFinished = true;
                        }
                    }
                    else
                    {
                        copyFinished = true;
                    }
                } else
                {
                    copyFinished = true;
                }

                // On a StoreFree first run, an older configuration file in the user profile makes
                // V2ToV3UpdateWindow appear before anything else.
                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree && !Properties.Settings.Default.LicenseAccepted)
                {
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Melratra.config");
                    if (cHelperFiles.FileExists(path))
                    {
                        var dlg = new V2ToV3UpdateWindow();
                        dlg.ShowDialog();
                    }
                }

                if (!MainSettings.Instance.IsMemoryLeakChecking)
                {
                    if (!Properties.Settings.Default.LicenseAccepted)
                    {
                        TempLogStartup("Showing first run win");

                        Serilog.Log.Information("Showing First-Run window");

                        // The splash is hidden while the modal first-run window is open and shown
                        // again after it closes.
                        this.Visibility = Visibility.Hidden;

                        var dlg = new FirstRunWindow2();
                        dlg.ShowDialog();

                        Serilog.Log.Information("First-Run window closed");

                        this.Visibility = Visibility.Visible;

                        TempLogStartup("First run closed");

                        DispatcherHelper.FlushDispatcher(this);

                        // After the first run, an external preview program that is already running
                        // becomes PreviewProgram; Seer is checked before QuickLook.
                        if (SeerAdapter.IsRunning())
                        {
                            Properties.Settings.Default.PreviewProgram = PreviewPrograms.Seer;
                        }
                        else
                        {
                            bool result = await QuickLookAdapter.IsQuickLookRunning();

                            if (result)
                            {
                                Properties.Settings.Default.PreviewProgram = PreviewPrograms.QuickLook;
                            }
                        }

                        TempLogStartup("Preview programs checked");

                        HelperRegistry.SetPowerToysSvgWorkaround(); // Needs to be called on first run as well as here, after it sets the other variables needed
                    }
                    else
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(savedVersion) && !(thisVersion == savedVersion)) //it will run when new version is detected
                            {
                                TempLogStartup("Saved version different");

                                Serilog.Log.Information("Updating settings...");
                                Telemetry.TrackEvent("Successful update from " + savedVersion + " to " + thisVersion);

                               
                                // The discovery tips are collapsed on every upgrade.
                                Properties.Settings.Default.DiscoverTipColumns = Visibility.Collapsed;
                                Properties.Settings.Default.DiscoverTipLayouts = Visibility.Collapsed;
                                Properties.Settings.Default.DiscoverTipPathEdit = Visibility.Collapsed;

                                string extraMessage = string.Empty;

                                if (Version.TryParse(savedVersion, out Version av))
                                {
                                    // DisableTaskbarGrouping is reset on every upgrade whose
                                    // previous version parses.
                                    Properties.Settings.Default.DisableTaskbarGrouping = false;

                                    Version v33002 = new Version(3, 30, 2, 0);

                                    if (av <= v33002)
                                    {
                                        try
                                        {
                                            HelperWindow.FixBrokenTaskbarIcons();
                                        }
                                        catch (Exception ex)
                                        {
                                            Telemetry.TrackException(ex);
                                        }
                                    }

                                    Version v33100 = new Version(3, 31, 0, 0);

                                    if (av < v33100)
                                    {
                                        // Versions below 3.31 store the old hide flag inverted
                                        // into the new show flag.
                                        Properties.Settings.Default.ShowTemporaryFiles = !Properties.Settings.Default.HideTempFiles;
                                    }


                                    Version v34000 = new Version(3, 34, 0, 0);

                                    if (av < v34000)
                                    {
                                        Properties.Settings.Default.SelectFileAfterShellOpen = true;
                                    }


                                    Version v37199 = new Version(3, 37, 1, 0);

                                    if (av <= v37199)
                                    {
                                        Properties.Settings.Default.UseLocalThumbsDb = false;
                                    }

                                    Version v34100 = new Version(3, 41, 0, 0);

                                    if (av < v34100)
                                    {
                                        // Revert back to the default if the granular move to 350 and 400 was not reverted by user, the new default is 190
                                        if (Properties.Settings.Default.DragCancellationThresholdMs == 400 || Properties.Settings.Default.DragCancellationThresholdMs == 350)
                                        {
                                            Properties.Settings.Default.DragCancellationThresholdMs = 190;
                                        }
                                    }


                                    Version v34899 = new Version(3, 48, 99, 0);

                                    if (av < v34899)
                                    {
                                        Properties.Settings.Default.HotkeyChar = "O";
                                    }


                                    // The settings backup receives the previous version string. It
                                    // runs after the earlier migrations in this block and before
                                    // the later ones.
                                    SettingsManager.SettingsUpgradeBackup(av.ToString());

                                    Version v35030 = new Version(3, 50, 3, 0);
                                    if (av < v35030)
                                    {
                                        Properties.Settings.Default.ShowTemporaryFiles = true;
                                    }

                                    Version v35203 = new Version(3, 52, 99, 0);
                                    if (av < v35203)
                                    {
                                        Properties.Settings.Default.AllowThumbsLargerThan256 = true;
                                    }

                                    Version v3570 = new Version(3, 56, 99, 0);

                                    if (av < v3570)
                                    {
                                        Properties.Settings.Default.ShowKeepFoldersOnTopToggle = true;
                                    }

                                    Version v3640 = new Version(3, 64, 0, 0);

                                    if (av < v3640)
                                    {
                                        Properties.Settings.Default.WatchClipboardForPasteableText = false;
                                    }

                                   

                                    Version v3790 = new Version(3, 79, 0, 0);

                                    if (av < v3790)
                                    {
                                        Properties.Settings.Default.ScriptsV2 = false;
                                    }

                                    Version v37850 = new Version(3, 78, 5, 0);

                                    if (av < v37850)
                                    {
                                        // The upgrade notice applies only to Pro users with an
                                        // activation key, no named licence and a non-StoreFree
                                        // release, and only before a fixed cutoff date.
                                        if(Properties.Settings.Default.IsPro && string.IsNullOrEmpty(Properties.Settings.Default.NamedLicense) && !string.IsNullOrEmpty(Properties.Settings.Default.ActivationKey) && MainSettings.Instance.ProgramRelease != ProgramReleases.StoreFree)
                                        {

                                            var date = DateTime.Now;
                                            var validUntil = new DateTime(2023, 06, 01);
                                            if (date < validUntil)
                                            {
                                                extraMessage += "Promotion to upgrade from Machine-based to User-based license for $9.99 is ending soon. You can complete the upgrade from About>Upgrade to user-based license. \r\n\r\nReminder - the Machine-based license is for lifetime of one PC and can be moved only once within 1-year of purchase in case the licensed PC breaks, while the User-based licenses are user-lifetime and can be moved to any new PCs owned by the same person without time limitations.\r\n";
                                            }
                                        }
                                    }

                                    Version v37999 = new Version(3, 81, 0, 0);

                                    if (av < v37999)
                                    {
                                        // Non-Pro, non-StoreFree users upgrading from below 3.81
                                        // get the price notice, again only before a fixed cutoff
                                        // date.
                                        if (!Properties.Settings.Default.IsPro && MainSettings.Instance.ProgramRelease != ProgramReleases.StoreFree)
                                        {
                                            var date = DateTime.Now;
                                            var validUntil = new DateTime(2024, 07, 01);
                                            if (date < validUntil)
                                            {
                                                extraMessage += "Lifetime User-based licenses are increasing from $25 to $30 soon. Upgrade now to lock in the lower price!\r\n\r\n";
                                            }
                                        }
                                    }

                                    Version v38999 = new Version(3, 89, 99, 0);

                                    if (av < v38999)
                                    {
                                        HelperRegistry.SetPowerToysSvgWorkaround(); // Needs to be called here first, before removing the caching, then again after it runs below.

                                        if (!Properties.Settings.Default.PowerToysSvgWorkaround)
                                        {
                                            // SVG thumbnails are deleted from the local database
                                            // only when the workaround is off after the call
                                            // above; ICO thumbnails are deleted in every case.
                                            V4.ThumbsDb.Instance.DelThumbsWithExtensionInThread(".svg");
                                        } 

                                        V4.ThumbsDb.Instance.DelThumbsWithExtensionInThread(".ico"); // No longer storing ico thumbs, these need updating
                                    }

                                    Version v39299 = new Version(3, 92, 99, 0);

                                    if (av < v39299)
                                    {
                                        Properties.Settings.Default.CollapsedFolderNameAlignment = VerticalAlignment.Center; // Change the default for the new setting
                                    }

                                    Version v39599 = new Version(3, 95, 0, 0);

                                    if (av < v39599)
                                    {
                                        // Upgrades from below 3.95 report the default-program
                                        // registration once.
                                        HelperRegistry.ReportDefaults();
                                    }
                                }

                                
                                Serilog.Log.Information("Updating settings... done");

                                TempLogStartup("Updating settings... done");

                                // The changes log, preceded by any notices collected above, is
                                // shown after an upgrade. The start time is then reset, so the
                                // startup duration measured later leaves out reading time.
                                string readChanges = cHelper.LoadChangesLog();

                                if (!string.IsNullOrWhiteSpace(readChanges))
                                {

                                    SimpleMessageBox dlg = new SimpleMessageBox(extraMessage + readChanges, MessageBoxButton.OK, "");
                                    dlg.Margin = new Thickness(0, 300, 0, 0);
                                    dlg.ShowDialog();

                                    Telemetry.TrackMetric("ReadingChangesLogDuration", Math.Max(30, (DateTime.Now - MainSettings.programStartTime).TotalSeconds)); // So we don't get 4 hour durations
                                    MainSettings.programStartTime = DateTime.Now;
                                }


                                string extraStartupMessage = "Pro license is on sale on Microsoft Store today at 20% discount!" + Environment.NewLine + Environment.NewLine + "Click: <b>About, Get Pro license</b> when you are ready to purchase";
                                // A StoreFree promotion, shown to non-Pro users only between two
                                // fixed dates.
                                if (!Properties.Settings.Default.IsPro && MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
                                {
                                    var date = DateTime.Now;
                                    var validFrom = new DateTime(2023, 11, 15);
                                    var validUntil = new DateTime(2024, 1, 4);
                                    if (date > validFrom && date < validUntil)
                                    {
                                        SimpleMessageBox dlg2 = new SimpleMessageBox(extraStartupMessage, MessageBoxButton.OK, "");
                                        dlg2.ShowDialog();
                                    }
                                }

                                Version v3960 = new Version(3, 96, 0, 2);

                                if (av < v3960 && Properties.Settings.Default.NumberOfRuns>10)
                                {
                                    var urlnow = "https://forms.example/survey";
                                    var dlgNow = new SimpleMessageBox("Help shape the future of Melratra" + Environment.NewLine + "Would you like to open the survey page to share your feedback and wishlist for version 4?", MessageBoxButton.YesNo, "");
                                    var result4 = dlgNow.ShowDialog();

                                    if (result4 == true)
                                    {
                                        WebHelper.OpenBrowserWithURL(urlnow);
                                    }
                                }

                                TempLogStartup("Trying to update pinned shortcut");

                                cHelperFiles.TryUpdateShortcutForExeIfPinned();

                                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandaloneX86 && cHelper.SizeWord == string.Empty)
                                {
                                    cHelper.GetInfoTipOnDir(ResourcesHelper.ProgramDir);
                                }

                                TempLogStartup("Finished getting size word setup");

                                try
                                {
                                    LogIfDetailedMessagesEnabled("Backing up tags...");

                                    // Tags are backed up to a file whose name carries the date and
                                    // time to the second, so backups from different upgrades get
                                    // different names.
                                    var tagsBackupPath = Path.Combine(SettingsManager.UserSettingsDir, "TagsBackup" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".json");

                                    if (cHelperFiles.FileExists(SettingsManager.TagsFullPath))
                                    {
                                        File.Copy(SettingsManager.TagsFullPath, tagsBackupPath);
                                    }

                                    LogIfDetailedMessagesEnabled("Backing up tags... done");
                                }
                                catch (ArgumentException ex)
                                {
                                    // For an ArgumentException, telemetry receives the settings
                                    // folder path instead of the exception.
                                    Log.Error(ex.Message);
                                    Telemetry.TrackException(new Exception(SettingsManager.UserSettingsDir));
                                }
                                catch (Exception ex)
                                {
                                    Telemetry.TrackException(ex);
                                    Log.Error(ex.Message);
                                }

                                // The old UseQuickLook flag is turned into the PreviewProgram
                                // setting and cleared, so this conversion happens once.
                                if (Properties.Settings.Default.UseQuickLook)
                                {
                                    Properties.Settings.Default.PreviewProgram = PreviewPrograms.QuickLook;
                                    Properties.Settings.Default.UseQuickLook = false;
                                }

                                // AskedToUpgradeLicense is set before the check, so the popup is
                                // offered at most once, and only to machine-based licences.
                                if (!Properties.Settings.Default.AskedToUpgradeLicense)
                                {
                                    Properties.Settings.Default.AskedToUpgradeLicense = true;

                                    if (LicHelper.IsMachineBasedLicensed())
                                    {
                                        LicHelper.ShowLicenseUpdatePopup();
                                    }
                                }

                                TempLogStartup("Other upgrades done");
                            }
                        } catch (Exception ex)
                        {
                            Log.Error(ex, "Error showing changes");

                            TempLogStartup("Error showing changes "+ex.Message);
                        }
                    }

                    // On Windows 11 the version saved before this start decides: coming from
                    // 3.96.2 or 3.96.3 turns on the old file dialogs, and anything older opens a
                    // web page. ProgramVersion is overwritten below, so the next start sees the
                    // new version.
                    if (cHelper.IsWin11()  && Version.TryParse(savedVersion, out Version av2))
                    {
                        if (av2 == new Version(3, 96, 2, 0) || av2 == new Version(3, 96, 3, 0))
                        {
                            Properties.Settings.Default.UseOldFileOpDialogs = true; // Set once to use old dialogs for known issue
                        } else if (av2 < new Version(3, 96, 2, 0))
                        {
                            WebHelper.OpenBrowserWithURL("https://vendor.example/Win11issue.html");
                        }
                    }
                }
                if (!copyFinished)
                {
                    Serilog.Log.Information("Waiting for initial resources copy to finish");

                    TempLogStartup("Waiting for initial resources copy to finish");

                    // Polls every 100 ms without blocking the UI thread until the copy thread
                    // signals through the dispatcher.
                    while (!copyFinished)
                    {
                        await Task.Delay(100);
                    }

                    Serilog.Log.Information("Initial copy finished");

                    TempLogStartup("Initial copy finished");
                }

                // Store Pro and beta builds always count as Pro.
                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro)
                {
                    Properties.Settings.Default.IsPro = true;
                }
                if (MainSettings.IsBeta)
                {
                    Properties.Settings.Default.IsPro = true;
                }

                // Saving the current version here keeps the copy and the migrations from running
                // again on the next start.
                Properties.Settings.Default.ProgramVersion = thisVersion;

                Properties.Settings.Default.Save();

                LogIfDetailedMessagesEnabled("Settings saved");

                // The DPI of this window's monitor is stored for the rest of the program.
                MainSettings.Instance.DPI = VisualTreeHelper.GetDpi(this).PixelsPerInchX;
                MainSettings.Instance.PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                MainSettings.UpdateStaticSettings();

                MainSettings.UpdateSharePointFolders();

                MainSettings.Instance.ReloadWindowBackground();
                TempLogStartup("UpdateStaticSettings done");

                ThemeManager.Current.AccentColor = Properties.Settings.Default.AccentColor;

                // ScrollbarType picks a scrollbar style. Type 2 loads keys through Themer, while
                // types 1, 3 and 4 merge XAML dictionaries; each sets the width used elsewhere
                // (10, 10, 14 and 16). Any other value keeps the default style and width.
                if (Properties.Settings.Default.ScrollbarType == 2)
                {
                    Themer.LoadKeysFromXaml("Scrollbar");
                    MainSettings.Instance.ScrollbarWidth = 10;
                }
                else if (Properties.Settings.Default.ScrollbarType == 1)
                {
                    var res = new ResourceDictionary();
                    res.Source = new Uri("pack://application:,,,/Melratra;component/ScrollbarWithButtons.xaml", UriKind.Absolute);
                    Application.Current.Resources.MergedDictionaries.Add(res);
                    MainSettings.Instance.ScrollbarWidth = 10;
                }
                else if (Properties.Settings.Default.ScrollbarType == 3)
                {
                    var res = new ResourceDictionary();
                    res.Source = new Uri("pack://application:,,,/Melratra;component/Scrollbar2023Thinner.xaml", UriKind.Absolute);
                    Application.Current.Resources.MergedDictionaries.Add(res);
                    MainSettings.Instance.ScrollbarWidth = 14;
                }
                else if (Properties.Settings.Default.ScrollbarType == 4)
                {
                    var res = new ResourceDictionary();
                    res.Source = new Uri("pack://application:,,,/Melratra;component/Scrollbar2023.xaml", UriKind.Absolute);
                    Application.Current.Resources.MergedDictionaries.Add(res);
                    MainSettings.Instance.ScrollbarWidth = 16;
                } // Else use the default

                // A focus visual other than the breathing default replaces the list item focus
                // styles, and the marching ants choice uses its no-offset variant for the system
                // focus key. A style name that is not found leaves all defaults in place.
                if (Properties.Settings.Default.FocusVisualStyle != "FocusVisualBreathing")
                {
                    var fvsNew = System.Windows.Application.Current.TryFindResource(Properties.Settings.Default.FocusVisualStyle);

                    if (fvsNew != null)
                    {
                        App.Current.Resources["LBIFocusVisual"] = (Style)fvsNew;
                        App.Current.Resources["LBIFocusVisualGrid"] = (System.Windows.Style)fvsNew;

                        if (Properties.Settings.Default.FocusVisualStyle == "FocusVisualMarchingAnts")
                        {
                            App.Current.Resources[System.Windows.SystemParameters.FocusVisualStyleKey] = (System.Windows.Style)App.Current.Resources["FocusVisualMarchingAntsNoOffset"];
                        }
                        else
                        {
                            App.Current.Resources[System.Windows.SystemParameters.FocusVisualStyleKey] = (System.Windows.Style)fvsNew;
                        }
                    }
                }

               
                TempLogStartup("Loaded resource dicts");

                // The accent colour chosen in the settings window; a theme that forces its own
                // accent and the system accent colour, applied below, take its place.
                SettingsWindow.ApplyAccentColor(Properties.Settings.Default.AccentColor);

                // A custom theme file takes priority and falls back to the named theme if it
                // cannot be loaded. Otherwise the system theme is followed, through a subscription
                // that keeps it in sync and that Window_Closed removes.
                if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.CustomThemePath))
                {
                    var themeok = Themer.LoadThemeFromPath(Properties.Settings.Default.CustomThemePath);

                    if (!themeok)
                    {
                        Themer.ThemeChange(Properties.Settings.Default.ThemeName);
                    }
                }
                else 
                {
                    if (Properties.Settings.Default.UseSystemTheme) {
                        ApplySystemTheme();

                        if (Properties.Settings.Default.UseSystemAccentColor) {
                            UpdateAccentColor();
                        }
                        
                        Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
                    }
                    else
                    {
                        Themer.ThemeChange(Properties.Settings.Default.ThemeName);
                    }
                }

                TempLogStartup("Theme loaded");

                if (cHelper.IsWin11())
                {
                    // Windows 11 gets a different symbol font from older versions for the same
                    // resource key.
                    System.Windows.Application.Current.Resources["SymbolThemeFontFamily"] = new System.Windows.Media.FontFamily("Segoe Fluent Icons");
                } else
                {
                    System.Windows.Application.Current.Resources["SymbolThemeFontFamily"] = new System.Windows.Media.FontFamily("Segoe MDL2 Assets");
                }

                LogIfDetailedMessagesEnabled("Resource keys updated");

                // Memory-leak checking stops startup here. Drives are listed without a window
                // handle, the tray icon is shown and isStartupInitialized is set, skipping hooks,
                // hotkeys, licence checks and argument handling.
                if (MainSettings.Instance.IsMemoryLeakChecking)
                {
                    DrivesManager.Instance.ListDrives(IntPtr.Zero);

                    myNotifyIcon.Visibility = Visibility.Visible;

                    isStartupInitialized = true;
                    myNotifyIcon.Visibility = Visibility.Visible;

                    return;
                }

                // Licence acceptance is persisted only now, after the first-run window and
                // migrations; an exception earlier leaves it unaccepted, so the first-run window
                // appears again next time.
                if (!Properties.Settings.Default.LicenseAccepted)
                {
                    Properties.Settings.Default.LicenseAccepted = true;
                    Properties.Settings.Default.Save();
                }
                TempLogStartup("Settings saved");
                // A close request during the awaits above ends startup here.
                if (isTerminating)
                {
                    return;
                }

                // The native handle is created now because the hook, shell notifications and drive
                // listing below all need it.
                WindowInteropHelper wih = new WindowInteropHelper(this);
                wih.EnsureHandle();

                WindowChrome wc = new WindowChrome();
                wc.GlassFrameThickness = WindowChrome.GlassFrameCompleteThickness;
                wc.CaptionHeight = 0;
                WindowChrome.SetWindowChrome(this, wc);

                hWndSource = HwndSource.FromHwnd(wih.Handle);
                hWndSource.AddHook(MainWindowProc);

                // Desktop change notifications, subitems included, arrive at this window and are
                // decoded in MainWindowProc.
                Notifications.RegisterChangeNotify(wih.Handle, ShellNotifications.CSIDL.CSIDL_DESKTOP, true);

                _handle = wih.Handle;

                notificationListener = new DeviceNotificationListener();
                notificationListener.StartListen(this);
                LogIfDetailedMessagesEnabled("Change notification system initialized");

                // Drives are listed with this window's handle, which the listing receives
                // alongside the notifications registered above.
                DrivesManager.Instance.ListDrives(wih.Handle);

                try
                {
                    LogIfDetailedMessagesEnabled("Loading tags db...");

                    // The tags database loads asynchronously. Access errors end the program when
                    // the standalone build runs from Program Files or from a network share, and
                    // otherwise only disable tags for the session; a cloud-provider failure also
                    // ends it.
                    await DatabaseSingleton.Instance.LoadAsync();

                    LogIfDetailedMessagesEnabled("Loading tags db... done");
                }
                catch (UnauthorizedAccessException ex)
                {
                    Serilog.Log.Error(ex.Message);

                    if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandaloneX86 && cHelperFiles.IsInProgramFiles(ResourcesHelper.ProgramDir))
                    {
                        MessageBox.Show("This program needs to write in its own folder so it cannot live in Program Files or other system folders.");
                        Environment.Exit(0);
                    } else if (ResourcesHelper.ProgramDir.StartsWith(@"\\"))
                    {
                        // A program folder starting with \\ is a UNC network path; the explanation
                        // is shown and the process exits with -1.
                        var msg = "The program cannot run properly from network storage!" + Environment.NewLine;
                        msg += "- Accessing the exe by multiple users isn't possible as there is a single settings file per program, so users would constantly be overwriting each other's settings. " + Environment.NewLine;
                        msg += "- There will be a sharing violation with access to program settings" + Environment.NewLine;
                        msg += "- Performance would be bad due to the network latency with access to program settings, resource and dll files" + Environment.NewLine;
                        msg += "- A glitch in network access would cause program to freeze or crash" + Environment.NewLine;
                        msg += "At this time the error is: UnauthorizedAccessException to tags database file" + Environment.NewLine + Environment.NewLine;
                        msg += "Please move the entire Melratra folder to the local disk (preferably SSD for faster startup) before running again.";

                        MessageBox.Show(msg);
                        Environment.Exit(-1);
                    }
                    else
                    {
                        var msg = "There was an issue accessing the tags database, so saving tags will be disabled for this session." + Environment.NewLine
                            + "Make sure the program has access to its own Settings folder by trying following fixes: " + Environment.NewLine
                            + "- Move the entire program folder no a non-system folder" + Environment.NewLine
                            + "- Try redownloading program zip file and unblock the archive before extracting as described on homepage" + Environment.NewLine
                            + "- Manually set correct owner and premissions on folder" + Environment.NewLine
                            + "- Contact support@vendor.example" + Environment.NewLine
                            + "System message is:" + Environment.NewLine + Extensions.TrimException(ex);
                        MessageBox.Show(msg);
                    }
                }
                catch (Exception ex)
                {
                    TempLogStartup("Db loading ex: "+ex.Message);
                    Log.Error(ex.Message);
                    
                    if (ex.ToString().Contains("The cloud file provider is not running."))
                    {
                        var msg = "The program couldn't load properly because the cloud file provider is not running." + Environment.NewLine
                            + "Software shouldn't be run from cloud synchronized folders because of issues like this one, and because some program settings are machine specific (folder favorites locations, tags, etc.), and because a cloud provider performing a sync may lock one of the settings file at the moment Melratra needs to update it and cause crash, settings loss, or just being slow for every folder change." + Environment.NewLine
                            + "Please move program folder to a non-cloud folder to avoid issues like this";

                        SimpleMessageBox dlg = new SimpleMessageBox(msg, MessageBoxButton.OK, Properties.Resources.Error);
                        dlg.ShowDialog();

                        Environment.Exit(-1);
                    }
                    else
                    {
                        var msg = "The program couldn't load Tags database file, so working with tags will be disabled in this session." + Environment.NewLine
                        + "The exact error is: " + Environment.NewLine + ex.Message;                        

                        SimpleMessageBox dlg = new SimpleMessageBox(msg, MessageBoxButton.OK, Properties.Resources.Error);
                        dlg.ShowDialog();
                    }             
                }

                bool isLicenseVerified = false;

                // A named licence is checked first and sets IsPro either way. If it is not
                // verified, a licence file is tried, but only when no activation key of either
                // kind is stored, and then an education activation on the first two runs.
                // isLicenseVerified later decides whether background licence checks run.
                if (Properties.Settings.Default.NamedLicense.Length > 0)
                {
                    if (Melratra.Helpers.LicHelper2.IsCompanyLicValid(Properties.Settings.Default.NamedLicense) && !LicHelper.isBlacklisted(Properties.Settings.Default.NamedLicense))
                    {
                        Properties.Settings.Default.IsPro = true;
                        isLicenseVerified = true;
                    }
                    else
                    {
                        Properties.Settings.Default.IsPro = false; // License expired or no longer valid
                    }

                    HWDInfo.UpdateLicWatermarks();
                }

                if (!isLicenseVerified && Properties.Settings.Default.ActivationKey.Length == 0 && Properties.Settings.Default.ActivationKeyStore.Length == 0 && LicHelper.VerifyLicenseFromFile() == true)
                {
                    isLicenseVerified = true;

                    HWDInfo.UpdateLicWatermarks();

                    if (Properties.Settings.Default.NamedLicense.Length > 0)
                    {
                        LicHelper.ReportLicenseActivation(Properties.Settings.Default.NamedLicense);
                    }
                }

                if (!isLicenseVerified && Properties.Settings.Default.NumberOfRuns < 2 && LicHelper.ActivateIfEdu())
                {
                    isLicenseVerified = true;
                }

                TempLogStartup("Additional tests done");

                // File type and thumbnail blacklist lists are filled before isStartupInitialized
                // is set, so windows opened from arguments find them ready.
                FileTypeHelper.RePopulateAll();
                MainSettings.PopulateThumbnailBlacklist();

                LogIfDetailedMessagesEnabled("Finished populating type and thumbnail lists");

                isStartupInitialized = true;

                // Process the command-line arguments AFTER the isStartupInitialized is set to true in code above
                if (App.CommandLineArgs != null && App.CommandLineArgs.Length != 0)
                {
                    // Switches are handled first and then path arguments. With -nowindow no path
                    // is opened and no window is created.
                    ProcessNonPathArguments(App.CommandLineArgs);
                }

                TempLogStartup("Finished processing other path arguments");

                try
                {
                    if (App.CommandLineArgs != null && App.CommandLineArgs.Any(x => x.ToLower() == "-nowindow"))
                    {
                        // Do nothing
                    }
                    else if (App.CommandLineArgs != null)
                    {
                        OpenFromArgs(App.CommandLineArgs);
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                    try
                    {
                        // The raw argument list is reported separately, so a failure can be
                        // matched with the input that caused it.
                        Telemetry.TrackException(new Exception(String.Join(",", App.CommandLineArgs)));
                    }
                    catch
                    {
                        ;
                    }
                }

                TempLogStartup("Open from args done");

                // Clearing the arguments stops CreateWindow from applying -resetwindowposition to
                // windows created later.
                App.CommandLineArgs = null;

                // Remove those no longer needed controls to potentially reduce memory footprint
                logoHolderViewBox.Child = null;

                VersionText.Visibility = Visibility.Collapsed;

                // Hide the WindowManager
                Width = 1;
                // The splash becomes a 1×1 window at 0,0, is removed from Alt+Tab and is then
                // hidden; from here on MainWindowProc turns any later show into a hide.
                Height = 1;
                Top = 0;
                Left = 0;

                ExtraWndProc.HideWindowFromAltTab(wih.Handle);
                Title = "Melratra Window Manager";

                DispatcherHelper.FlushDispatcher(this);

                Hide();
                LogIfDetailedMessagesEnabled("Splash screen hidden");

                // The main hotkey always includes Win plus one of Ctrl, Shift or Alt, with Alt for
                // any other setting. HotkeyChar "O" with Control, for example, gives Win+Ctrl+O; a
                // key that does not translate registers nothing.
                Key hotKeyKey = ShortcutManager.TranslateKey(Properties.Settings.Default.HotkeyChar);
                if (hotKeyKey != Key.None)
                {
                    KeyModifier hotKeyKeyModifier = KeyModifier.Win;

                    switch (Properties.Settings.Default.HotkeyModifier)
                    {
                        case ModifierKeysSingle.Control:
                            hotKeyKeyModifier |= KeyModifier.Ctrl;
                            break;

                        case ModifierKeysSingle.Shift:
                            hotKeyKeyModifier |= KeyModifier.Shift;
                            break;

                        default:
                            hotKeyKeyModifier |= KeyModifier.Alt;
                            break;
                    }

                    hotkey = new HotKey(hotKeyKey, hotKeyKeyModifier, OnHotKeyHandler, true);
                }

                if (Properties.Settings.Default.UseVisorHotkey)
                {
                    // The visor hotkey is Ctrl with the Oem3 key and slides the last window in;
                    // the optional Win+E hotkey shares the main handler.
                    hotkeyVisor = new HotKey(Key.Oem3, KeyModifier.Ctrl, OnHotKeyHandlerVisor, true);
                }

                if (Properties.Settings.Default.UseWinEHotkey)
                {
                    hotkeyWinE = new HotKey(Key.E, KeyModifier.Win, OnHotKeyHandler, true);
                }

                // WMI setup runs on a pool thread, so a slow WMI service does not delay the UI
                // thread.
                Task.Run(() =>
                {
                    USBWatcherInit();
                    LogIfDetailedMessagesEnabled("Incoming storage device monitoring initialized");
                })
                .ConfigureAwait(continueOnCapturedContext: true);

                // The incremented run count is persisted by the Settings.Save below.
                Properties.Settings.Default.NumberOfRuns += 1;

                // Use a custom (png only) icon for the system tray
                // (This is done inside this Window's Loaded event so the image can be found)
                if (!string.IsNullOrEmpty(Properties.Settings.Default.CustomIconPath))
                {
                    try
                    {
                        myNotifyIcon.IconSource = ImageHelper.PngToImageSource(Properties.Settings.Default.CustomIconPath, true);
                    } catch(Exception ex)
                    {
                        Serilog.Log.Error(ex.Message);
                    }
                    
                }

                if (Properties.Settings.Default.ShowSystemTrayIcon)
                {
                    myNotifyIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    myNotifyIcon.Visibility = Visibility.Collapsed;
                }

                Serilog.Log.Information("Initializations finished");

                if (Properties.Settings.Default.LogDetailedMessages)
                {
                    Serilog.Log.Information("Program started in " + (int)(DateTime.Now - MainSettings.programStartTime).TotalMilliseconds + " ms");
                }

                try
                {

                    // Reports a crash of the last session. If the context-menu debugger's temp
                    // file shows the session died while a context menu was opening, the system-log
                    // error since the last start is matched against module names in order, and the
                    // first match picks the message. Hardware rendering is then turned off, or, if
                    // it is already off, the user is asked about shell extensions. Otherwise a
                    // non-zero previous exit code shows the logged error or a help link.
                    if (ShellContextMenuDebugger.IsLastSilentlyCrashedWithContextMenu())
                    {
                        Serilog.Log.Information("Last session may have crashed while opening context menu");

                        if (string.IsNullOrEmpty(Properties.Settings.Default.Guid))
                        {
                            Properties.Settings.Default.Guid = Guid.NewGuid().ToString();
                        }

                        // The extension is read before the temp file it comes from is removed.
                        var ext = ShellContextMenuDebugger.GetExtFromLast();
                        ShellContextMenuDebugger.RemoveTempFile();

                        string osLogError = cHelper.GetLastCrashingError(Properties.Settings.Default.LastSessionStartDateTime,true);

                        if (!string.IsNullOrEmpty(osLogError))
                        {
                            // The first matching module switches PDF thumbnails to the built-in
                            // handler and the local thumbnail database, and saves this at once.
                            if (osLogError.IndexOf("PDFShell64.dll") != -1)
                            {
                                var reason2 = "Last session crashed because of a bug in [BOLDSTART]Adobe Acrobat[BOLDEND]'s PDF thumbnail handler<br/>Melratra will switch to the built-in thumbnail handler for PDFs, and to Local thumbnail database to prevent future issues with PDFs. Close OC from system tray and reopen to apply new settings.";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();

                                Properties.Settings.Default.UsePdfHandler = true;
                                Properties.Settings.Default.UseLocalThumbsDb = true;
                                Properties.Settings.Default.Save();
                            } else if (osLogError.IndexOf("Pdfium.dll") != -1)
                            {
                                var reason2 = "Last session crashed because of a corrupted PDF file or a bug in PDF viewer. Please consider emailing the PDF file that is causing the crash to support@vendor.example for analysis if it doesn't contain any sensitive information?";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();

                            } else if (osLogError.IndexOf("ExplorerPatcher") != -1)
                            {
                                var reason2 = "Last session crashed because of a bug with [BOLDSTART]ExplorerPatcher[BOLDEND]. While ExplorerPatcher is great and I (developer) find it essential for Windows 11 usability and use it myself, I am not able to reproduce this crash. Please consider exporting ExplorerPatcher settings and sending it to support@vendor.example for analysis (or provide instruction on what particualr setting or action causes this crash).";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();

                            }
                            else if (osLogError.IndexOf("shell32", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                var reason2 = "Last session crashed in external system module [NEWLINE]"+osLogError+"[NEWLINE]. This can be related to icons, thumbnail images, context menu or similar. If the crash keeps happening in the same folder, try to isolate which file is causing this issue.";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            } else if (osLogError.IndexOf("NativeImages", StringComparison.OrdinalIgnoreCase) != -1 && osLogError.IndexOf("ni.dll", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                var reason2 = "Last session crashed because of an issue with [BOLDSTART].NET Framework 4.8[BOLDEND] installation. This issue might also affect other programs that also rely on it. [NEWLINE]Suggested action: [NEWLINE]Google [BOLDSTART].NET Framework Repair Tool[BOLDEND] but download it only from Microsoft's official website. ";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            }
                            else if (osLogError.IndexOf("XCShellExt64", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                var reason2 = "Last session crashed because [BOLDSTART]XCShellExt64.dll crashed (belonging to ExtremeCopy)[BOLDEND] and took Melratra down with it. [NEWLINE]Suggested action: [NEWLINE] Select [BOLDSTART] Taskmaster [BOLDEND] in advanced settings as an alternative file operation manager. ";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            }
                            else if (osLogError.IndexOf("SvgShellExtensions", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                var reason2 = "Last session crashed because [BOLDSTART]SvgShellExtensions.dll crashed[BOLDEND] and took Melratra down with it. [NEWLINE]This is most likely because SVG file that is being previewed/thumbnailed is not fully supported by SvgShellExtensions and it crashed both. [NEWLINE]The best would be if you send that svg file to developers of SvgShellExtensions but please also consider sending it to support@vendor.example so I can try to find a temporary workaround.[NEWLINE]You can also try uninstalling that svg preview generator first and and try user-suggested [NEWLINE]https://code.example/resvg";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            }
                            else if (osLogError.IndexOf("thumbcache", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                var reason2 = "Last session crashed because Windows [BOLDSTART]thumbcache.dll crashed[BOLDEND] and took Melratra down with it. [NEWLINE]This could be caused by a faulty 3rd party thumbnail generator.[NEWLINE]If it keeps happening you can try searching for 'Disk Cleanup' in Start menu, and clearing Windows thumbnail cache.[NEWLINE]If that doesn't help, you can use free ShellExView software to show all 3rd party thumbnail handlers and temporarily disable some to see which one was causing the crash.";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            } else if (osLogError.IndexOf("SageThumbs.dll") != -1)
                            {
                                var reason2 = "Last session crashed because SageThumbs crashed while generating thumbail or preview of a file for Melratra and took Melratra down with it.[NEWLINE]Please consider emailing the faulty file to SageThumbs team so they can fix it. If you email the same file to support@vendor.example for analysis maybe there can be a temporary workaround implemented for those type of crashes, but SageThumbs has to fix the issue with their thumbnail generation for this variation of that file type.";

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            }
                            else
                            {
                                var reason2 = "Last session didn't end properly.<br/>Please check this potential cause of crash:<br/>[BOLDSTART]" + osLogError + "[BOLDEND]";

                                // Within this fallback branch, later checks overwrite earlier
                                // ones. A crashing module under Program Files that is not part of
                                // this program therefore replaces any message set above with the
                                // path segment that HelperWindow extracts.
                                if (osLogError.IndexOf("mfmp4srcsnk.dll", System.StringComparison.InvariantCultureIgnoreCase) != -1)
                                {
                                    reason2 = "Last session didn't end properly.<br/>Microsoft's MPEG4 module was cause of the crash (mfmp4srcsnk.dll).<br/>If you were playing specific mp4 file when it happened, please consider sharing the causing file with support or share where the mp4 came from.";
                                }
                                
                                if (osLogError.IndexOf("XCShellExt64.dll", StringComparison.InvariantCultureIgnoreCase) != -1)
                                {
                                    reason2 = "Last session was crashed by program [BOLDSTART]ExtremeCopy[BOLDEND]<br/>If this keeps happening, consider uninstalling it.";
                                }

                                if (osLogError.Contains("Program Files") && !osLogError.Contains("Melratra"))
                                {
                                    var slashesCut = cHelper.WrapTextBetweenSecondAndThirdBackslash(osLogError);
                                    reason2 = "Last session didn't end properly.<br/>System log indicates that the following program/library crashed Melratra:[NEWLINE]" + slashesCut + "[NEWLINE]If this keeps happening, consider disabling context menu of that program or uninstalling it";
                                }

                                // The same conflict warning shown in FirstStartCheckup is repeated
                                // here when that software is installed.
                                if (HelperRegistry.IsInvisibleSecretsInstalled())
                                {
                                    Serilog.Log.Error("InvisibleSecrets detected");

                                    MessageBox.Show("Melratra has detected east-tec InvisibleSecrets installation. " + Environment.NewLine + "Their context menu extension is causing OC to crash. " + Environment.NewLine + "If you need InvisibleSecrets program, you will need to disable their context menu extension by ticking checkbox under " + Environment.NewLine + "InvisibleSecrets Settings>General>Stealth Mode" + Environment.NewLine + "Otherwise, will crash Melratra each time context menu is opened");
                                }

                                SimpleMessageBox dlg1 = new SimpleMessageBox(reason2, MessageBoxButton.OK, "");
                                dlg1.ShowDialog();
                            }
                        }

                        if (Properties.Settings.Default.UseHardwareRendering)
                        {
                           
                            // ProcessRenderMode takes effect for the current process, and the
                            // saved setting carries it into later starts.
                            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                            Properties.Settings.Default.UseHardwareRendering = false;
                            Properties.Settings.Default.Save();
                            var reason = "Program will switch to Software rendering in case Graphics Card driver was the cause of the issue.";

                            if (string.IsNullOrEmpty(osLogError))
                            {
                                reason = "Last session didn't end properly. "+reason;
                            }

                            SimpleMessageBox dlg = new SimpleMessageBox(reason, MessageBoxButton.OK, "");
                            dlg.ShowDialog();
                        } else
                        {


                            var canBeAFix = false;

                            // An extension of more than two characters, dot included, that maps to
                            // an image or photo type chooses the image-specific help page.
                            if (ext != null && ext.Length>2)
                            {
                                var filetype = ext.TrimStart(new char[] { '.' }).ToLower();
                                var generalFileType = FileTypeHelper.GetGeneralFileType(filetype);

                                if (generalFileType == GeneralFileTypes.Image || generalFileType == GeneralFileTypes.Photo)
                                {
                                    canBeAFix = true;
                                }
                            }

                            string reason = "";
                            if (canBeAFix)
                            {
                                reason = "Did Melratra crash when Context Menu was opened?<br/>Since this happened with an image file, possible cause is a broken Microsoft Photos App<br/>Do you want to open page with instructions on how to reinstall Microsoft Photos?";
                            }
                            else
                            {
                                reason = "Did Melratra crash when Context Menu was opened?<br/>This is most likely caused by a faulty Shell Extension from one of the installed programs<br/>Do you want to open page with instructions on how to fix the issue?";
                            }

                            var dlgNow = new SimpleMessageBox(reason, MessageBoxButton.YesNo, "");

                            var result = dlgNow.ShowDialog();

                            if (result == true)
                            {
                                if(canBeAFix)
                                {
                                    WebHelper.OpenBrowserWithURL("https://help.example/reinstall-photos");
                                } else
                                {
                                    WebHelper.OpenBrowserWithURL("https://help.example/context-menu-crash");
                                }
                            }

                            // Set so the context-menu debugger reports when the program closes.
                            ShellContextMenuDebugger.reportOnClose = true;
                        }

                        
                    } else
                    {
                        if (previousSessionExitCode != 0)
                        {
                            Serilog.Log.Information("Previous session was terminated without properly closing");

                            var reason = "The program wasn't closed properly in the previous session.<br/>";

                            var osLogError = cHelper.GetLastCrashingError(Properties.Settings.Default.LastSessionStartDateTime, true);

                            if (!string.IsNullOrEmpty(osLogError))
                            {
                                // "hang" is a special result of GetLastCrashingError; it offers a
                                // help page instead of showing the error text.
                                if (osLogError == "hang")
                                {
                                    reason += "Do you want to open webpage with suggested fixes?";
                                    SimpleMessageBox dlg = new SimpleMessageBox(reason, MessageBoxButton.YesNo);
                                    var result4 = dlg.ShowDialog();

                                    if (result4 == true)
                                    {
                                        WebHelper.OpenBrowserWithURL("https://help.example/hang-fixes");
                                    }
                                } else
                                {
                                    reason += "Please check this potential cause of the crash:<br/>[BOLDSTART]" + osLogError + "[BOLDEND]" + "<br/>";

                                    SimpleMessageBox dlg = new SimpleMessageBox(reason, MessageBoxButton.OK);
                                    dlg.ShowDialog();
                                }
                            }
                            else
                            {
                                try
                                {
                                    // When no application error is logged, a system crash reason
                                    // since the last start is only written to the log.
                                    string bsod = cHelper.GetBSODReason(Properties.Settings.Default.LastSessionStartDateTime);

                                    if (!string.IsNullOrEmpty(bsod))
                                    {
                                        Serilog.Log.Information("It looks like computer crashed since last session and settings weren't saved. System log shows:");
                                        Serilog.Log.Error(bsod);
                                    }
                                }
                                catch
                                {
                                    ;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }

                // The start time saved here is the lower bound that the next start uses when
                // searching the system log for this session's crash.
                Properties.Settings.Default.LastSessionStartDateTime = DateTime.Now;
                Properties.Settings.Default.Save();

                ShortcutManager.Init();
                LogIfDetailedMessagesEnabled("Shortcuts manager initialized");

                try
                {
                    // Further work waits 4 s. If Window_Closed cancels in that time, startup ends
                    // here.
                    await Task.Delay(4000, ctsFlush.Token).ConfigureAwait(true);
                }
                catch (TaskCanceledException)
                {
                    return; // Terminating
                }

                // Started without awaiting; the loop runs on the UI thread's context until
                // ctsFlush is cancelled.
                AsyncStartPeriodicChangesFlush(ctsFlush.Token);

                LogIfDetailedMessagesEnabled("FSW initialized");

                Telemetry.TrackEvent("Started");

                // A drop in the local thumbnail count since the last start is reported with the
                // old count and the delta, and the current count is then stored.
                if (MainSettings.UseLocalThumbsDb)
                {
                    var count = V4.ThumbsDb.Instance.GetCount();
                    var delta = count - Properties.Settings.Default.TempThumbsCount;

                    if (delta < 0)
                    {
                        // Down since last startup check, deleting thumbs is common, for example deleting old picture carouseel items
                        Telemetry.TrackEvent("ThumbsCount",  new Dictionary<string, string> { { "ThumbsDelta", delta.ToString() }, { "Was", Properties.Settings.Default.TempThumbsCount.ToString() } });
                        
                    }

                    Properties.Settings.Default.TempThumbsCount = count;
                }

                JumplistSingleton.CreateJumpList("");
                AddRunAsDifferentUser();

                // The connector starts 6 s later, and never on the very first run.
                if (Properties.Settings.Default.OpenConnectorOnStart && Properties.Settings.Default.NumberOfRuns > 1)
                {
                    OpenConnectorDelayed();
                }
                
                // Background licence checks run only when no licence was verified above. Store
                // releases check a portable activation key if one is stored, clearing it when the
                // check leaves the program non-Pro, or else the store licence. Other releases
                // check the key, or set the commercial watermark when none exists.
                if (MainSettings.IsBeta)
                {
                    Properties.Settings.Default.IsPro = true;
                } else if(!isLicenseVerified)
                {
                    if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree || MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro)
                    {
                        Task.Run(() =>
                        {

                            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.ActivationKey))
                            {
                                HWDInfo.CheckIfValidPortableLicense();

                                if (!Properties.Settings.Default.IsPro)
                                {
                                    Properties.Settings.Default.ActivationKey = "";
                                }
                            }
                            else
                            {
                                StoreCheck sc = new StoreCheck();
                                
                                // The store check is started and not awaited.
                                sc.CheckIfValidLicenseStore().ConfigureAwait(true);
                            }
                        })
                        .ConfigureAwait(continueOnCapturedContext: true);
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(Properties.Settings.Default.ActivationKey) && string.IsNullOrWhiteSpace(Properties.Settings.Default.ActivationKeyStore))
                        {
                            HWDInfo.SetLiceseWatermarkIfCommercial();
                        }
                        else
                        {
                            Task.Run(() =>
                            {
                                HWDInfo.CheckIfValidPortableLicense();
                            })
                            .ConfigureAwait(continueOnCapturedContext: true);
                        }
                    }
                }

                ApplyDefaultStyleToTextBoxContextMenu();

                var validFromNew = MainSettings.Instance.lastupdate + TimeSpan.FromDays(8);

                // Runs when lastupdate lies within the last 8 days, the program is Pro, the
                // release is not StoreFree and the program has run more than five times. If
                // LicHelper.CheckIfPir returns true, there is a one-in-five chance (rnd.Next(0, 5)
                // == 0) that, after a wait of 20 to 1199 seconds, the licence settings are cleared
                // and saved, a message and page are shown, and the process exits.
                if (validFromNew > DateTime.Now && Properties.Settings.Default.IsPro && MainSettings.Instance.ProgramRelease != ProgramReleases.StoreFree && Properties.Settings.Default.NumberOfRuns > 5)
                {
                    try
                    {
                        Task.Run(async () =>
                        {
                            var isPir = LicHelper.CheckIfPir();

                            if (isPir)
                            {
                                var rnd = new Random();
                                int promoProbability = rnd.Next(0, 5);

                                if (promoProbability == 0)
                                {
                                    await Task.Delay(rnd.Next(20, 1200) * 1000);

                                    Properties.Settings.Default.NamedLicense = "";
                                    Properties.Settings.Default.ActivationKey = "";
                                    Properties.Settings.Default.IsPro = false;
                                    Properties.Settings.Default.Save();

                                    var msgpir = LicHelper.PrepareMessage2();

                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SimpleMessageBox dlg = new SimpleMessageBox(msgpir, MessageBoxButton.OK);
                                        dlg.ShowDialog();

                                        WebHelper.OpenBrowserWithURL("https://vendor.example/licenseall.html");
                                        Environment.Exit(0);
                                    }), System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            
                        })
                        .ConfigureAwait(continueOnCapturedContext: true);
                    } catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                    }
                }

                LogIfDetailedMessagesEnabled("Completed all initialization tasks");
                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
                {
                    try
                    {
                        // Created only for the StoreFree release; a failure is only reported.
                        _msAppUET = new MsAppUET.MsAppUET();
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                Log.Error(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Adds a run-as-different-user entry to the tray menu, two places before its end; for
        /// non-Pro users it is disabled and marked. Clicking asks for credentials and starts the
        /// program's executable with them, and a cancelled prompt (null) does nothing.
        /// </summary>
        private void AddRunAsDifferentUser()
        {
            System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem();
            mi.Header = Properties.Resources.Menu_RunAsDifferentUser;

            if (!Melratra.Properties.Settings.Default.IsPro)
            {
                mi.Header += " [PRO]";
                mi.IsEnabled = false;
            }

            mi.Click += ((a, b) => {
                try
                {
                    var cred = RunAsDifferentUser.GetCredentials("Melratra", Properties.Resources.Menu_RunAsDifferentUser);

                    if (cred != null)
                    {
                        ProcessHelper.LaunchAsDifferentUser(SettingsManager.ExePath(), cred);
                    }
                } catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                    MyEventAggregator.LogError2(ex.Message, "");
                }
            });

            var items = myNotifyIcon.ContextMenu.Items;

            // Count - 2 places the entry above the last two items of the XAML menu, so that menu
            // must hold at least two items.
            myNotifyIcon.ContextMenu.Items.Insert(items.Count-2, mi);
        }

        /// <summary>
        /// Fires for any user preference change. ApplySystemTheme returns early when the theme
        /// already matches, and the accent colour is refreshed whenever UseSystemAccentColor is on.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            
            ApplySystemTheme();

            if (Properties.Settings.Default.UseSystemAccentColor)
            {
                UpdateAccentColor();
            }
        }

        private void UpdateAccentColor()
        {
            SettingsWindow.GetSystemAccentColorAndApply();
        }

        /// <summary>
        /// Switches to the configured dark or light theme to match Windows, and flips folder icons
        /// to the opposite set: a light Windows theme uses "Dark" icons and a dark one uses
        /// "Light". Nothing happens when ModernWpf's application theme already equals the Windows
        /// theme; when that theme is null, the change always runs.
        /// </summary>
        private void ApplySystemTheme()
        {
            var isLight = GetWindowsTheme();

            if (ModernWpf.ThemeManager.Current.ApplicationTheme != null)
            {
                if (ModernWpf.ThemeManager.Current.ApplicationTheme == ModernWpf.ApplicationTheme.Dark && isLight == WindowsTheme.Dark || ModernWpf.ThemeManager.Current.ApplicationTheme == ModernWpf.ApplicationTheme.Light && isLight == WindowsTheme.Light)
                {
                    return;
                }
            }

            Themer.ThemeChange(isLight == WindowsTheme.Dark ? Properties.Settings.Default.ThemeDark : Properties.Settings.Default.ThemeLight);

            bool somethingChanged = false;

            if (isLight == WindowsTheme.Light)
            {
                if (Properties.Settings.Default.FolderIconsTheme == "Light")
                {
                    Properties.Settings.Default.FolderIconsTheme = "Dark";
                    somethingChanged = true;
                }
            }
            else
            {
                if (Properties.Settings.Default.FolderIconsTheme == "Dark")
                {
                    Properties.Settings.Default.FolderIconsTheme = "Light";
                    somethingChanged = true;
                }
            }

            // Icons are rebuilt only when the icon set changed, while views of windows that are
            // not closing are refreshed in every case past the early return.
            if (somethingChanged)
            {
                IconsManager.ResetAndPopulateAllIconsFromTheme(Properties.Settings.Default.FolderIconsTheme);
            }

            foreach (OCWinBase window in ProgramWindows)
            {
                if (!window._isClosing)
                {
                    window._browsers?.RefreshAllViews();
                }
            }
        }

        /// <summary>
        /// Text box context menus use internal PresentationFramework types that implicit
        /// ContextMenu and MenuItem styles do not reach. The types are found by name through
        /// reflection and given styles based on the application's own ones. Resources.Add throws
        /// for a key that already exists, so a second call would throw; a type that is not found is
        /// skipped.
        /// </summary>
        private void ApplyDefaultStyleToTextBoxContextMenu()
        {
                var presentationFramework = typeof(System.Windows.Application).Assembly;

                var style = this.FindResource(typeof(ContextMenu)) as Style;

                var type = Type.GetType("System.Windows.Documents.TextEditorContextMenu+EditorContextMenu, " + presentationFramework);
            if (type != null)
            {
                var newStyle = new Style(type, style);
                Application.Current.Resources.Add(type, newStyle);
            }

                var style2 = Application.Current.FindResource(typeof(MenuItem)) as Style;

                var type2 = Type.GetType("System.Windows.Documents.TextEditorContextMenu+EditorMenuItem, " + presentationFramework);
            if (type2 != null)
            {
                var newStyle2 = new Style(type2, style2);
                Application.Current.Resources.Add(type2, newStyle2);
            }
        }

        /// <summary>
        /// Hotkey callback, moved onto the UI thread. With HotkeySwitchesToWindow on, pressing it
        /// while a program window is active opens another window; otherwise the last one is brought
        /// forward. With the setting off, it always asks for a new window.
        /// </summary>
        private void OnHotKeyHandler(HotKey hotKey)
        {
            DispatcherHelper.RunOnMainThread(new Action(() =>
            {
                
                if (Properties.Settings.Default.HotkeySwitchesToWindow)
                {
                    if(HelperWindow.IsActiveWindowAnyOfOCWindows())
                    {
                       
                        CreateWindow("");

                        return;
                    }

                    SwitchToLastUsedWindow(false);
                }
                else
                {
                    CreateWindow("");
                }
            }));
        }

        private void OnHotKeyHandlerVisor(HotKey hotKey)
        {
            // The visor hotkey always targets the last used window and slides it in, creating one
            // if none is open.
            DispatcherHelper.RunOnMainThread(new Action(() =>
            {
                SwitchToLastUsedWindow(true);   
            }));
        }

        /// <summary>
        /// True when exactly one explorer window is open.
        /// </summary>
        internal bool IsOneWindowOpen()
        {
            if (ProgramWindows != null && ProgramWindows.Count == 1 && ProgramWindows.OfType<OCWinBase>().Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the single quick window under the same terminating, closing and startup guards as
        /// CreateWindow; if one already exists, a message is shown and that one is returned.
        /// winName is not used, and the quick window is neither added to ProgramWindows nor tracked
        /// for focus.
        /// </summary>
        private OCWinBase CreateQuickWindow(string winName = "")
        {
            if (isTerminating)
            {
                return null;
            }

            if (MainSettings.Instance.ClosingState != ClosingStates.None)
            {
                return null;
            }

            if (isStartupInitialized == false)
            {
                return null;
            }

            if (_ocQuickWin == null)
            {
                _ocQuickWin = new OcQuickWin();

            } else
            {
                var dlgNow = new SimpleMessageBox("At this time, only one of windows of this type is allowed", MessageBoxButton.OK);
                dlgNow.ShowDialog();

                return _ocQuickWin;
            }

            _ocQuickWin.Show();
            _ocQuickWin.Closed += OCQuickWindow_Closed;

            Serilog.Log.Information("QuickWindow created");

            return _ocQuickWin;
        }

        /// <summary>
        /// Creates and shows an explorer window and returns it, or null when refused. A named
        /// request reuses an open window of that name or loads its saved settings. An unnamed
        /// request opens the last opened window when none is open, and otherwise shows
        /// WindowNewWindow, where cancelling returns null. Missing settings fall back to defaults
        /// named "Personal", and WinType picks OCWindow for Browser and OcWinS otherwise.
        /// </summary>
        private OCWinBase CreateWindow(string winName = "")
        {
            if (isTerminating)
            {
                return null;
            }

            if (MainSettings.Instance.ClosingState != ClosingStates.None)
            {
                return null;
            }

            if (isStartupInitialized == false)
            {
                return null;
            }

            OCWinBase win = null;

            if (!string.IsNullOrEmpty(winName))
            {
                OCWindowProperties settings = null;

                if (winName == "temp")
                {
                    // "temp" copies the type and split of the last used window into fresh default
                    // settings when the index is valid; otherwise settings are loaded under the
                    // name "temp" below.
                    if (lastUsedWindowIndex < ProgramWindows.Count && lastUsedWindowIndex != -1 && ProgramWindows.Count > lastUsedWindowIndex)
                    {
                        settings = WindowsPlacementManager.CreateDefaultWindowSettings(IntPtr.Zero, "");

                        var lastWin = ProgramWindows[lastUsedWindowIndex]._ocWindowProperties;

                        settings.WinType = lastWin.WinType;
                        settings.browsersLayoutSplit = lastWin.browsersLayoutSplit;
                    }
                }
                else
                {
                    // An open window with this name is brought forward and returned as it is,
                    // without being added again.
                    foreach (var w in ProgramWindows)
                    {
                        if (w is OCWindow && w._ocWindowProperties != null && w._ocWindowProperties.Name == winName)
                        {
                            w.SwitchToWindow(false);
                            return w;
                        }
                        else if (w is OcWinS && w._ocWindowProperties != null && w._ocWindowProperties.Name == winName)
                        {
                            w.SwitchToWindow(false);
                            return w;
                        }
                    }
                }

                if (settings == null)
                {
                    settings = WindowsPlacementManager.LoadSettingsForWindow(IntPtr.Zero, winName);
                }

                if (settings == null)
                {
                    settings = WindowsPlacementManager.CreateDefaultWindowSettings(IntPtr.Zero, "Personal");
                }

                if (settings != null)
                {
                    if (settings.WinType == OCWinTypes.Browser)
                    {
                        win = new OCWindow(winName);
                    }
                    else
                    {
                        win = new OcWinS(winName);
                    }

                    win._ocWindowProperties = settings;
                }
                 
            }
            else if (ProgramWindows.Count==0 || (!ProgramWindows.OfType<OCWindow>().Any() && !ProgramWindows.OfType<OcWinS>().Any()))
            {
                // When no explorer window is open, the last opened window's settings are used
                // without asking.
                OCWindowProperties settingsNew = null;

                if (!string.IsNullOrEmpty(Properties.Settings.Default.LastOpenedWindow))
                {
                    settingsNew = WindowsPlacementManager.LoadSettingsForWindow(IntPtr.Zero, Properties.Settings.Default.LastOpenedWindow);
                }

                if (settingsNew == null)
                {
                    settingsNew = WindowsPlacementManager.CreateDefaultWindowSettings(IntPtr.Zero, "Personal");
                }

                if (settingsNew != null)
                {
                    if (settingsNew.WinType == OCWinTypes.Browser)
                    {
                        win = new OCWindow(settingsNew.Name);
                    }
                    else
                    {
                        win = new OcWinS(settingsNew.Name);
                    }

                    win._ocWindowProperties = settingsNew;
                }

                
            } else
            {
               

                // Names of the open windows are passed to the dialog; a window without properties
                // contributes null.
                var windowNames = new List<string>();

                foreach (var w in ProgramWindows)
                {
                    if (w is OCWindow || w is OcWinS)
                    {
                        windowNames.Add(w._ocWindowProperties?.Name);
                    }
                }

                var dialog = new WindowNewWindow(windowNames);

                var owner = ProgramWindows[(lastUsedWindowIndex < ProgramWindows.Count && lastUsedWindowIndex != -1) ? lastUsedWindowIndex : 0];

                // The dialog is centred on the last used window only if that window is visible on
                // the current virtual desktop. Otherwise it is owned by the hidden manager and
                // centred on screen.
                if (owner != null && owner.IsVisible && owner.IsWindowOnCurrentVirtualDesktop())
                {
                    dialog.Owner = owner;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                } else
                {
                    dialog.Owner = Window.GetWindow(this);
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                if (dialog.ShowDialog() == true)
                {
                    var settingsNewer = dialog.SelectedWindowProps;
                    var name = dialog.SelectedWindow;

                    // The Browser type receives the dialog's properties through its constructor,
                    // while the other type is built from the name only.
                    if (settingsNewer.WinType == OCWinTypes.Browser) {
                        win = new OCWindow(settingsNewer);
                    }
                    else {
                        win = new OcWinS(name);
                    }
                } else
                {
                    return null;
                }
            }

            // Termination is checked again here because a modal dialog may have run in the
            // meantime.
            if (win == null || win._isClosing || isTerminating)
            {
                return null;
            }

            // The window is added before Show, and the Closed and focus handlers keep
            // ProgramWindows and lastUsedWindowIndex current from then on.
            ProgramWindows.Add(win);

            win.Show();

            win.SwitchToWindow(false);
            win.Closed += OCWindow_Closed;
            win.IsKeyboardFocusWithinChanged += OCWindow_IsKeyboardFocusWithinChanged;

            lastUsedWindowIndex = ProgramWindows.IndexOf(win);

            if (App.CommandLineArgs != null)
            {
                // Applies only while the startup arguments are still set; Window_Loaded clears
                // them after handling.
                if (App.CommandLineArgs.Any(x => x.ToLower() == "-resetwindowposition"))
                {
                    HelperWindow.ResetWindowPositionToMain(win);
                }
            }

            Serilog.Log.Information("Window created");

            return win;
        }

        private void OCWindow_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus entering a window makes it the last used one. A window missing from the list
            // gives -1, which readers treat as index 0.
            if ((bool)e.NewValue)
            {
                lastUsedWindowIndex = ProgramWindows.IndexOf((sender as OCWinBase));
            }
        }

        private void OCQuickWindow_Closed(object sender, EventArgs e)
        {
            var window = (OcQuickWin)sender;
            window.Closed -= OCQuickWindow_Closed;
            window.CleanupBrowsers();

            _ocQuickWin = null;
        }

        /// <summary>
        /// Detaches the handlers, drops the window from ProgramWindows and cleans up its browsers;
        /// if it was the last used window, the index falls back to 0. With no windows left, the
        /// manager closes itself unless CloseToSystray is set, the program is terminating, a layout
        /// switch is running or memory-leak checking is on.
        /// </summary>
        private void OCWindow_Closed(object sender, EventArgs e)
        {
            OCWinBase window = (OCWinBase)sender;
            window.Closed -= OCWindow_Closed;
            window.IsKeyboardFocusWithinChanged -= OCWindow_IsKeyboardFocusWithinChanged;

            if (lastUsedWindowIndex == ProgramWindows.IndexOf(window))
            {
                lastUsedWindowIndex = 0;
            }

            if (ProgramWindows.IndexOf(window) != -1)
            {
                ProgramWindows.Remove(window);
            }

            window.CleanupBrowsers();

            if (ProgramWindows.Count == 0 && !MainSettings.Instance.IsMemoryLeakChecking && !_isSwitchingLayout)
            {
                try
                {
                    // Close WindowManager (the tray app) if it was was planned to not stay open after all windows closed
                    if (!Properties.Settings.Default.CloseToSystray && !isTerminating && !MainSettings.Instance.IsMemoryLeakChecking)
                    {
                        TryClose();
                        
                    }
                }
                catch
                {
                    ;
                }
            }

            if (MainSettings.Instance.IsMemoryLeakChecking)
            {
                // In memory-leak mode, icons are cleared and two full collections run with
                // finalizers in between, so leftover objects show up.
                IconsManager.ClearAllIcons();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForFullGCComplete();
            }
        }

        /// <summary>
        /// Replaces a window with one of the other type in the same place. It changes WinType in
        /// the window's properties, saves the old window's state, creates and shows the new window
        /// sharing the same properties object, and then closes and removes the old one.
        /// _isSwitchingLayout is set for the duration.
        /// </summary>
        internal void SwitchWindowLayout(OCWinBase ocwb, OCWinTypes newtype)
        {
            var oldSettings = ocwb._ocWindowProperties;
            oldSettings.WinType = newtype;
            
            _isSwitchingLayout = true;

            // Save the state of the old one
            ocwb.SaveState();

            // Create new window at the same position (change the type in settings)

            var name = oldSettings.Name;
            OCWinBase win = null;
            if (oldSettings.WinType == OCWinTypes.Browser)
            {
                win = new OCWindow(name);
            }
            else
            {
                win = new OcWinS(name);
            }

            if (win == null || win._isClosing || isTerminating)
            {
                return;
            }

            win._ocWindowProperties = oldSettings;

            ProgramWindows.Add(win);

            win.Show();

            win.SwitchToWindow(false);
            win.Closed += OCWindow_Closed;
            win.IsKeyboardFocusWithinChanged += OCWindow_IsKeyboardFocusWithinChanged;

            lastUsedWindowIndex = ProgramWindows.IndexOf(win);



            // Close the current window
            ocwb.Close();
            // The old window is removed explicitly after Close, and the earlier IndexOf check in
            // OCWindow_Closed keeps the two removals from clashing.
            ProgramWindows.Remove(ocwb);
            _isSwitchingLayout = false;
        }

        /// <summary>
        /// Refresh loop started near the end of Window_Loaded. Each pass asks every window that is
        /// not closing to apply pending file changes and refreshes drive info, then waits. Errors
        /// in a pass are swallowed so the loop keeps running, and only cancellation of the token
        /// ends it.
        /// </summary>
        private async Task AsyncStartPeriodicChangesFlush(CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    if (!this.Dispatcher.HasShutdownStarted && !isTerminating)
                    {
                        if (DrivesManager.Instance.IsReady)
                        {
                            if (!cancellationToken.IsCancellationRequested)
                            {
                                foreach (OCWinBase window in ProgramWindows)
                                {
                                    if (!window._isClosing)
                                    {
                                        window._browsers?.UpdatePanelsForFileChanges();
                                    }
                                }

                                DrivesManager.Instance.UpdateInfoOnAllActiveDrives();
                            }
                        }
                    }
                }
                catch
                {
                    ;
                }

                // Adjust Timer based on allowable range from settings
                var periodicFlush = Properties.Settings.Default.FolderRefreshTimer;
                // FolderRefreshTimer is used only between 200 and 2000 ms, and 600 ms otherwise;
                // while the app is inactive the delay is 1200 ms whatever the setting. For
                // example, 150 becomes 600, and 400 becomes 1200 when inactive.
                if (periodicFlush < 200 || periodicFlush > 2000)
                {
                    periodicFlush = 600;
                }

                if (!App.isApplicationActive)
                {
                    periodicFlush = 1200;
                }

                Task delayedTask = Task.Delay(TimeSpan.FromMilliseconds(periodicFlush), cancellationToken);
                try
                {
                    await delayedTask;
                }
                catch (TaskCanceledException)
                {
                    break; // Terminating
                }
            }
        }

        #region Programwindows and creation
        private void OpenLogButton_Click(object sender, RoutedEventArgs e)
        {
            OpenLogFile();
        }

        /// <summary>
        /// Opens today's log file, named from the date as yyyyMMdd, with its default app; errors
        /// such as a missing file are ignored.
        /// </summary>
        private void OpenLogFile()
        {
            try
            {
                var now = DateTime.Now.ToString("yyyyMMdd");

                Process.Start(SettingsManager.AllSettingsDir + "\\logs\\OCLog" + now + ".txt");
            }
            catch (Exception)
            {
            }
        }

        private void OpenTwitterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://social.example/vendor");
            }
            catch
            {

            }
        }

        public ICommand ShowWindowCommand
        {
            get
            {
                // Each get returns a new command object; the tray binding uses it to show the last
                // used window.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => true,
                    CommandAction = () =>
                {
                    SwitchToLastUsedWindow(false);
                }
                };
            }
        }

        public ICommand NewWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => true,
                    CommandAction = () =>
                {
                    // Holding exactly Alt, with no other modifier, asks for the quick window,
                    // which only Pro users get; any other state asks for a normal new window.
                    if (Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        if (Properties.Settings.Default.IsPro)
                        {
                            CreateQuickWindow("");
                        }
                        else
                        {
                            MyEventAggregator.LogError2("QuickWindow (experimental) is currently available only to license holders", "");
                        }
                    }
                    else
                    {
                        CreateWindow("");
                    }
                }
                };
            }
        }

        public ICommand OpenLogCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => true,
                    CommandAction = () =>
                {
                    OpenLogFile();
                }
                };
            }
        }

        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        TryClose();
                    }
                };
            }
        }

        /// <summary>
        /// Closes the manager and with it the program. While file transfers run, the user is asked
        /// first unless the computer is shutting down, and an explicit false keeps the program
        /// running with ClosingState reset. Otherwise isTerminating is set before Close, so new
        /// windows and remaining startup steps stop.
        /// </summary>
        internal void TryClose()
        {
            if (MainSettings.fileTransferInProgressCount > 0)
            {
                Log.Information("Transfer in progress");

                if (MainSettings.Instance.ClosingState != ClosingStates.ComputerShuttingDown)
                {
                    Telemetry.TrackEvent("Transfer in progress");

                    FilesOperationsInProgressWindow dlg = new FilesOperationsInProgressWindow();
                    Log.Information("Showing warning that there are file transfers in progress");

                    var result = dlg.ShowDialog();

                    // Only an explicit false cancels; a null result carries on with closing.
                    if (result == false)
                    {
                        Log.Information("User chose to keep running");
                        MainSettings.Instance.ClosingState = ClosingStates.None;
                        return; // Do not close
                    }

                    Log.Information("User chose to close program");
                    Properties.Settings.Default.SessionExitCode = 0; // Set this earlier as closing can take a while with threads and hanging drives (10s)

                    Properties.Settings.Default.Save();
                }
            }

            isTerminating = true;

            Close();
        }
        #endregion

        protected override void OnClosing(CancelEventArgs e)
        {
            // Also set here, to cover closes that do not go through TryClose.
            isTerminating = true;

            Serilog.Log.Information("Application closing");

            base.OnClosing(e);
        }

        
        
        /// <summary>
        /// Shutdown after the manager closes. Settings are saved with the exit marker first, then
        /// explorer windows are closed, caches, hooks, listeners and helper processes are shut
        /// down, and a restart is started if ClosingState asks for one. Several steps are skipped
        /// when ClosingState is ComputerShuttingDown.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            TempLogStartup("Window closing");

            // Only an exit code of -1 keeps the crash marker; any other code records a clean exit,
            // and codes other than 0 and -1 are also reported.
            if (Environment.ExitCode == -1)
            {
                Properties.Settings.Default.SessionExitCode = -1;
            }
            else
            {
                Properties.Settings.Default.SessionExitCode = 0;
                
            }

            if (Environment.ExitCode > 0 || Environment.ExitCode < -1)
            {
                Telemetry.TrackException(new System.Exception("Exit code is "+ Environment.ExitCode.ToString()));
            }

            

            Properties.Settings.Default.Save();

            Log.Information("Main settings saved");
            TempLogStartup("Main settings saved");

            // Copy of CloseAllWindows() code since this can't get called after MainWindow is closed

            for (int i = ProgramWindows.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps the remaining indices valid while Close runs
                // OCWindow_Closed, which removes the window from the list.
                if (!ProgramWindows[i]._isClosing)
                {
                    ProgramWindows[i].Close();
                }
            }

            ProgramWindows.Clear();

            Serilog.Log.Information("Windows closed");
            TempLogStartup("window closed");

            // Paths and the thumbnail database are saved and closed only after every explorer
            // window has closed.
            PathsSingleton.Instance.SaveAll();

            ThumbsDb.Instance.Disconnect();

            TempLogStartup("db disconnected");

            if (ModernWpf.ThemeManager.Current.AccentColor.HasValue)
            {
                Properties.Settings.Default.AccentColor = ModernWpf.ThemeManager.Current.AccentColor.Value;
            }

            // Stops the startup wait and the periodic refresh loop.
            ctsFlush.Cancel();    

            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

            if (hWndSource != null)
            {
                // The hook is removed only if Window_Loaded got far enough to add it.
                hWndSource.RemoveHook(MainWindowProc);
            }

            TempLogStartup("Removed hook");

            notificationListener?.EndListen();

            TempLogStartup("End notification");

            ShellContextMenuDebugger.RemoveTempFile();

            PreviewWindowManager.Instance.Terminate();

            TempLogStartup("Preview terminated");
            
            if (!Properties.Settings.Default.CloseToSystray)
            {
                // The program only really closes when the tray closes if closeToSystray is false.
                Telemetry.TrackMetric("SessionDuration", (DateTime.Now - MainSettings.programStartTime).TotalMinutes);
            }

            if (MainSettings.Instance.ClosingState != ClosingStates.ComputerShuttingDown)
            {
                TelemetryCustom.Flush(); // Flush is async and less reliable when shutting down computer. Did try bool overload to make sync but it didn't seem to be sync.
                Telemetry.Flush();
            }

            TempLogStartup("Removing fav backup");
            // Remove the favorites backup if it exists.
            try
            {
                Alphaleonis.Win32.Filesystem.File.Delete(SettingsManager.FavoritesBackupFileFullPath);
            }
            catch (Exception)
            {
                ;
            }

            TempLogStartup("Unregistered single");

            cHelperFiles.TryUpdateShortcutForExeIfPinned(); // Taskbar pinned shortcut is updated here so next time the program shows updated version in taskbar (if there is any)

            if (MainSettings.Instance.ClosingState != ClosingStates.ComputerShuttingDown)
            {
                // On a system shutdown, unregistering and stopping the USB watcher are skipped,
                // along with the telemetry flush above.
                Notifications.UnregisterChangeNotify();

                if (USBWatcher != null)
                {
                    USBWatcher.EventArrived -= USBWatcherEventHandler;

                    try
                    {
                        USBWatcher.Stop();
                    }
                    catch
                    {
                        ;
                    }
                }
            }

            Serilog.Log.Information("Application closed");

            // The connector process is killed only on an ordinary close, not on a restart or a
            // system shutdown.
            if (MainSettings.Instance.ClosingState == ClosingStates.None)
            {
                AttemptCloseConnector("MelratraConnector");
            }

            ThumbnailManager.StopProcessingThread();

            try
            {
                if (MainSettings.Instance.ClosingState == ClosingStates.RestartAsAdmin)
                {
                    RestartAsAdmin();
                }
                else if (MainSettings.Instance.ClosingState == ClosingStates.RestartProgram)
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // cmd waits 3 s through choice with its default answer and then starts the
                    // executable again, which gives this process time to exit first.
                    startInfo.Arguments = "/C choice /C Y /N /D Y /T 3 & START \"\" \"" + Assembly.GetEntryAssembly().Location + "\"";
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    startInfo.FileName = "cmd.exe";
                    Process.Start(startInfo);
                }

                TempLogStartup("Closed");
       
                if (Application.Current?.Windows != null)
                {
                    try
                    {

                        // The window list is copied with ToList because closing windows changes
                        // the collection. Message boxes are only logged with their text, file
                        // processors are terminated and other non-explorer windows are closed.
                        foreach(var x in Application.Current?.Windows.OfType<Window>().ToList())
                        {
                            Serilog.Log.Information("Window closing: " + x.ToString());
                            
                            if(x is SimpleMessageBox)
                            {
                                Serilog.Log.Information("Has message: " + (x as SimpleMessageBox).messageShown);
                            }
                            else if (x is WindowFileProcessor)
                            {
                                (x as WindowFileProcessor).Terminate();
                            }
                            else if (!(x is OCWinBase))
                            {
                                x.Close();
                            }
                        }

                        foreach (var w in Application.Current?.Windows.OfType<Window>().ToList())
                        {
                            Serilog.Log.Information("Window left: " + w.ToString());
                        }
                    } catch (Exception)
                    {
                    }
                }


            }
            catch (Exception ex)
            {
                // A failed restart, including an elevation error rethrown by RestartAsAdmin, is
                // logged and reported to the user.
                Serilog.Log.Error(ex, "Restarting failed");

                MyEventAggregator.LogError2("Restarting program refused by Windows. Close first (Ctrl+CloseButton) and start again", "");

                TempLogStartup("Restart failed "+ex.Message);
            }
        }

        /// <summary>
        /// Kills every process with the given name; processes that cannot be killed are skipped.
        /// </summary>
        private void AttemptCloseConnector(string name)
        {
            string processName = name;
            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Starts an elevated copy of the program. Store releases go through the PowerShell helper
        /// with the executable alias. Other releases use the entry assembly's CodeBase, through
        /// PowerShell when UseAlternativeWayToRestartAsAdmin is set and through the runas verb
        /// otherwise.
        /// </summary>
        private void RestartAsAdmin()
        {
            string path = "";

            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro || MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
            {
                // https://github.com/dotnet/runtime/issues/34278 aliases not supported for Process.Path
                path = "Melratra.exe";

                RestartAsAdminWithPowershel(path);

                return;
            }

            else
            {
                // CodeBase is a file URI, not a plain file path.
                path = Assembly.GetEntryAssembly().CodeBase;
            }

            if (Properties.Settings.Default.UseAlternativeWayToRestartAsAdmin)
            {
                RestartAsAdminWithPowershel(path);

                return;
            }

            var processInfo = new ProcessStartInfo();
            processInfo.Verb = "runas";
            processInfo.UseShellExecute = true;
            processInfo.FileName = path;
            try
            {
                var process = new Process();
                process.StartInfo = processInfo;
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Declining the UAC prompt raises this code and is ignored; any other start error
                // is rethrown to the handler in Window_Closed.
                const int ERROR_CANCELLED = 1223; //The operation was canceled by the user.

                if (ex.NativeErrorCode != ERROR_CANCELLED)
                {
                    throw;
                }
            }
        }

        private void RestartAsAdminWithPowershel(string path)
        {
            // PowerShell checks once a second until no process named Melratra is left, then
            // starts the path elevated. Any other running instance with that name also holds the
            // restart back. Single quotes in the path are doubled because that is how a PowerShell
            // single-quoted literal escapes them: O'Dir becomes 'O''Dir'.
            var psc = "Set-Variable -Name 'occlosed' -Visibility Public -Value 'false';" +
              "Write-Host 'Waiting for Melratra to close before restarting...';" +
              "While ($occlosed -eq 'false'){" +
              "\tStart-Sleep -Seconds 1;" +
              "\t$oc = Get-Process Melratra -ErrorAction SilentlyContinue;" +
              "\tif ($oc){} else { Write-Host 'Restarting...'; Set-Variable -Name 'occlosed' -Visibility Public -Value 'true';}}; " +
              "Start-Process '" + path.Replace("'", "''") + "' -Verb RunAs";
            HelperCMD.RunPowershellCommand(psc);
        }

        /// <summary>
        /// Update entry point, not awaited by callers. It refuses while file transfers run or
        /// another update is active, and holding Ctrl forces the latest version. Standalone x86
        /// uses the separate updater or a PowerShell download, and the Installed release downloads
        /// an MSI. Success closes the program through TryClose, and failure clears isUpdating.
        /// </summary>
        internal async void TryUpdate(bool forcelatest)
        {
            if (MainSettings.fileTransferInProgressCount > 0)
            {
                System.Windows.MessageBox.Show("Please wait until all file operations are finished because Melratra needs to close in order to update.");
                return;
            }

            if (isUpdating) return;

            isUpdating = true;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                forcelatest = true;
            }

            Serilog.Log.Information("Manual update started");

            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandaloneX86)
            {
                Helpers.UpdaterPortable h = new Helpers.UpdaterPortable();
                bool wasSuccess = false;

                // The separate updater is used only when the setting is on and
                // melratraupdater.exe sits in the program folder; otherwise the update goes
                // through PowerShell.
                if (Properties.Settings.Default.UseMelratraUpdater && cHelperFiles.FileExists(System.IO.Path.Combine(ResourcesHelper.ProgramDir,"melratraupdater.exe"))) {
                    // The separate updater only reports whether it started; the program then
                    // closes so the updater can replace its files.
                    wasSuccess = h.StartMelratraUpdater();
                }
                else
                {
                    bool res = await h.DownloadAndInstallWithPS(forcelatest);

                    wasSuccess = res;
                }

                if (wasSuccess)
                {
                    try
                    {
                        // On the standalone path the connector is closed before TryClose, and
                        // errors doing so are ignored.
                        await TaskmasterConnector.AttemptCloseConnector();
                    } catch
                    {
                        ;
                    }
                    TryClose();
                }
                else
                {
                    isUpdating = false;
                }
            }
            else if (MainSettings.Instance.ProgramRelease == ProgramReleases.Installed)
            {
                Helpers.UpdaterPortable h = new Helpers.UpdaterPortable();
                bool wasSuccess = false;

                // The Installed release always goes through the MSI download, whatever forcelatest
                // says.
                bool res = await h.DownloadAndInstallMSI();

                wasSuccess = res;
                
                if (wasSuccess)
                {
                    TryClose();
                }
                else
                {
                    isUpdating = false;
                }
            }
        }
        #region System Tray

        private void myNotifyIcon_TrayRightMouseUp(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the cursor position in screen pixels from WinForms, not in WPF
        /// device-independent units.
        /// </summary>
        public Point GetMousePosition()
        {
            var p = System.Windows.Forms.Control.MousePosition;
            return new Point(p.X, p.Y);
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
        }

        private void ShowSystrayBalloon2()
        {
            TextBlock tbb = new TextBlock();
            tbb.TextWrapping = TextWrapping.Wrap;

            var reason = Melratra.Properties.Resources.DLG_ProgramRunningInBackground + Environment.NewLine + Melratra.Properties.Resources.DLG_HowToCloseProgram;

            RichTextBlock.UpdateText(tbb, reason);

            // Shows the standard tray balloon with the background-running text and an info icon.
            myNotifyIcon.ShowBalloonTip("", reason, BalloonIcon.Info);
        }

        private void ShowSystrayBalloon()
        {
            try
            {
                // Shows a custom balloon built from a packaged image for 6000 ms with a slide
                // animation; failures are ignored.
                System.Windows.Controls.Image image = new System.Windows.Controls.Image { Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Systray.png", UriKind.Absolute)) };
                myNotifyIcon.ShowCustomBalloon(image, PopupAnimation.Slide, 6000);

                myNotifyIcon.HideBalloonTip();
            }
            catch
            {

            }
        }
           
        #endregion

        /// <summary>
        /// Kept in a field so Window_Closed can detach the same delegate from USBWatcher.
        /// </summary>
        private event EventArrivedEventHandler USBWatcherEventHandler;

        private void USBWatcherInit()
        {
            try
            {
                USBWatcher = null;
                USBWatcher = new ManagementEventWatcher();

                // WQL query for device change events of type 2 or 3, which USBWatcher_EventArrived
                // maps to a drive being added or removed.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE (EventType = 2 OR EventType = 3)");

                USBWatcherEventHandler = new EventArrivedEventHandler(USBWatcher_EventArrived);
                USBWatcher.EventArrived += USBWatcherEventHandler;
                USBWatcher.Query = (EventQuery)query;
                USBWatcher.Start();
                
            }
            catch (Exception ex)
            {
                // A WMI failure is logged and shown to the user; USBWatcher is then left
                // unstarted, or null if creating it failed.
                Log.Error(ex, "Couldn't initialize USB Watcher. WMI service issue?");
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_WMI, "");
            }
        }
        
        private void USBWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Runs on a WMI thread, not the UI thread. The first character of EventType picks add
            // or remove, the drive name read from the event is passed to DrivesManager, and any
            // failure is ignored.
            switch (e.NewEvent["EventType"].ToString()[0])
            {
                case '2':
                    try
                    {
                        string driveAdd = e.NewEvent.GetPropertyValue("DriveName").ToString();
                        DrivesManager.Instance.DriveAdd(driveAdd);
                    }
                    catch (Exception)
                    {
                        ;
                    }
                    break;

                case '3':
                    try
                    {
                        string driveRemove = e.NewEvent.GetPropertyValue("DriveName").ToString();
                        DrivesManager.Instance.DriveRemove(driveRemove);
                    }
                    catch (Exception)
                    {
                        ;
                    }
                    break;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

        }

        private void SysTrayMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Log.Information("Tray menu opening");
        }

        private void TrayIcon_MMB(object sender, RoutedEventArgs e)
        {
            CreateWindow("");
        }

        private void TrayIcon_LMB(object sender, RoutedEventArgs e)
        {
            SwitchToLastUsedWindow(false);
        }

        /// <summary>
        /// Waits 6 s, then starts the connector unless the dispatcher is shutting down; errors are
        /// logged and shown to the user.
        /// </summary>
        private async void OpenConnectorDelayed()
        {
            try
            {
                await Task.Delay(6000);

                if (this.Dispatcher == null || this.Dispatcher.HasShutdownStarted)
                {
                    return; // User probably closed the app in 5 seconds...
                }

                OpenConnector();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.Message);

                MyEventAggregator.LogError2("Opening MelratraConnector failed with: " + Extensions.TrimException(ex), "");
            }
        }

        /// <summary>
        /// Starts the connector executable from the program folder. If it is missing or fails to
        /// start, the user is told, OpenConnectorOnStart is turned off (persisted by the next
        /// settings save) and false is returned.
        /// </summary>
        internal static bool OpenConnector()
        {
            var path = Alphaleonis.Win32.Filesystem.Path.Combine(ResourcesHelper.ProgramDir, "MelratraConnector.exe");

            bool opened = false;
            string error = string.Empty;

            try
            {
                if (cHelperFiles.FileExists(path))
                {
                    Process.Start(path);
                    opened = true;
                }
            }
            catch (Exception ex)
            {
                error = Extensions.TrimException(ex);
                Log.Error(ex.Message);
            }

            if (!opened)
            {
                var reason = "MelratraConnector.exe was not found in the program folder or couldn't be started. Check if your antivirus software deleted it. This utility has no startup window and has code to monitor for the active system open and save dialogs and a way to interact with them, so antivirus software may consider this as suspicious behavior. For now, the feature will be turned off to disable this warning. It can be reenabled in Settings|Advanced once the file is restored.<br/>Full error message is<br/>"+error;
                SimpleMessageBox dlg = new SimpleMessageBox(reason, MessageBoxButton.OK);
                dlg.ShowDialog();

                Properties.Settings.Default.OpenConnectorOnStart = false;
                
                return false;
            }

            return true;
        }

        #region Helper functions
        
        /// <summary>
        /// Always adds the message to the in-memory startup log, and writes it to Serilog only when
        /// detailed logging is on.
        /// </summary>
        private void LogIfDetailedMessagesEnabled(string msg)
        {
            if (Properties.Settings.Default.LogDetailedMessages)
            {
                Serilog.Log.Information(msg);
            }

            TempLogStartup(msg);
        }

        private void TempLogStartup(string msg)
        {
            tempLog.AppendLine(msg);
        }

        /// <summary>
        /// Static in-memory log of startup steps. It is never cleared and is shown in a message box
        /// from ShowTempMessages_PreviewMouseDown.
        /// </summary>
        private static StringBuilder tempLog = new StringBuilder();

        private void ShowTempMessages_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show(tempLog.ToString());
        }

        /// <summary>
        /// Full path of the process's current directory, used for "." arguments; null if it cannot
        /// be read.
        /// </summary>
        internal static string GetEnvDir()
        {
            try
            {
                DirectoryInfo dinfo = new DirectoryInfo(".");
                var di = dinfo.FullName;
                return di;
            }
            catch
            {
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Last used explorer window, with the same index fallback as the other readers; returns
        /// the manager itself when none is open, so callers always get a window.
        /// </summary>
        internal Window GetLastUsedWindow()
        {
            if (ProgramWindows.Count > 0 && ProgramWindows.OfType<OCWinBase>().Any())
            {
                var window = ProgramWindows[(lastUsedWindowIndex < ProgramWindows.Count && lastUsedWindowIndex != -1) ? lastUsedWindowIndex : 0];
                
                return window;
            }
            else
            {
                return this; // No windows opened, get itself
            }
        }

        /// <summary>
        /// Uses the handle stored in the window's properties when it is set, otherwise
        /// WindowInteropHelper's handle, which is zero while the window has no native window;
        /// returns zero when no window is open.
        /// </summary>
        internal IntPtr GetLastUsedWindowHandle()
        {
            if (ProgramWindows.Count > 0 && ProgramWindows.OfType<OCWinBase>().Any())
            {
                var window = ProgramWindows[(lastUsedWindowIndex < ProgramWindows.Count && lastUsedWindowIndex != -1) ? lastUsedWindowIndex : 0];
                
                if (window._ocWindowProperties != null && window._ocWindowProperties.Handle != IntPtr.Zero)
                {
                   return window._ocWindowProperties.Handle; 
                } else
                {
                    return new WindowInteropHelper(window).Handle;
                }
               
            }
            else
            {
                return IntPtr.Zero;
            }

        }
    }
}
