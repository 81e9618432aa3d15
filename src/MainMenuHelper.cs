/*
 * Builds and shows the drop-down main menu for a browser window and runs the actions behind its
 * entries. CreateMainMenu creates each entry and wires it either to a routed command aimed at the
 * window or to a click handler. Each handler opens its own window: About, Settings, Search and the
 * file processor. Settings and About are modal dialogs owned by the clicked window, while Search
 * and the file processor open non-modally under WindowManager.Instance.
 */
using System;
using System.Deployment.Application;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Taskbar;
using Melratra.Properties;

namespace Melratra
{
    class MainMenuHelper
    {
        /// <summary>
        /// The caller is cast to UIElement to anchor the menu below it, so a caller that is not a
        /// UIElement throws InvalidCastException before anything is shown.
        /// </summary>
        public void CreateMainMenu(object caller, OCWinBase win)
        {
            AcrylicContextMenu cmenu = new AcrylicContextMenu();
            cmenu.PlacementTarget = (UIElement)caller;
            cmenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            cmenu.FixMenuAlignment();
            cmenu.FontFamily = MainSettings.systemFontFamily;

            // A maximized window gets a 16-unit horizontal shift for the popup, while normal
            // windows keep offset 0.
            if (win.WindowState == WindowState.Maximized)
            {
                cmenu.HorizontalOffset = 16d;
            }

            var nwmi = new MenuItem();
            nwmi.Header = Properties.Resources.NewWindow_TT;
            // This entry runs the routed command with the window as target, so the window's
            // command bindings handle it; InputGestureText only displays the shortcut and does not
            // bind it.
            nwmi.Command = WindowCommands.NewWindowCommand;
            nwmi.CommandTarget = win;
            nwmi.IsEnabled = true;
            nwmi.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uF407");
            nwmi.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewWindow");
            cmenu.Items.Add(nwmi);


            MenuItem mi3 = new MenuItem();
            mi3.Header = Properties.Resources.WindowLayout;
            mi3.Click += (a, b) => { win.OpenLayoutsPopup(null); };
            mi3.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uED35");
            cmenu.Items.Add(mi3);


            var mis = new MenuItem();
            mis.Header = Properties.Resources.Search_TT;
            mis.InputGestureText = ShortcutManager.GetLocalizedShortcut("Search");
            mis.Click += (a, b) => { Search(win); };
            mis.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE721");
            cmenu.Items.Add(mis);

            var mfa = new MenuItem();
            mfa.Header = Properties.Resources.FileAutomator_TT;
            mfa.Click += (a, b) => { FileAutomator(win); };
            mfa.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE99A");
            cmenu.Items.Add(mfa);

            var mtm = new MenuItem();
            mtm.Header = ("Taskmaster");
            mtm.Click += (a, b) => {
                // Rather than opening a window here, this entry only sends the instruction string
                // through TaskmasterConnector.
                Melratra.V4.TaskmasterConnector.SendInstruction("TaskmasterShow");
            };
            cmenu.Items.Add(mtm);


            MenuItem mi = new MenuItem();
            mi.Header = Properties.Resources.Settings_TT;
            mi.Click += (a, b) => { Settings(win); };
            mi.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE713");
            cmenu.Items.Add(mi);

            MenuItem mi2 = new MenuItem();
            mi2.Header = Properties.Resources.About_TT;
            mi2.Click += (a, b) => { About(win); };
            mi2.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE946");
            cmenu.Items.Add(mi2);


            cmenu.ShowMenu(false);
        }

        private void About(OCWinBase win)
        {
            // The check uses equality, so Alt alone opens the debug window, while Alt combined
            // with another modifier falls through to About; the path is null when the window has
            // no current path.
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                string path = win.CurrentPath?.path;
                DebugWindow wnd = new DebugWindow(path);
                wnd.Show();
                return;
            }

            WindowAbout AboutdWnd = new WindowAbout();
            AboutdWnd.Owner = win;
            AboutdWnd.ShowDialog();
        }

        private void Settings(OCWinBase win)
        {
            try
            {
                SettingsWindow settingsWnd = new SettingsWindow();
                settingsWnd.Owner = win;
                settingsWnd.ShowDialog();

                // Once the modal dialog closes, views and path icons are refreshed to pick up
                // changed settings, unless the application is shutting down.
                if (!WindowManager.isTerminating)
                {
                    win._browsers?.RefreshAllViews();
                    (win as OCWindow)?.pathlistbox?.RefreshIcons(); 
                }
            }
            catch (ArithmeticException err)
            {
                cHelper.ShowMessageIfHardwareRenderingAndClose(err);
                Telemetry.TrackException(err);
                Telemetry.TrackException(new Exception("UseLayoutRounding is: " + Properties.Settings.Default.UseLayoutRounding.ToString()));

            }
            catch
            {
            }
        }


        private void Search(OCWinBase win)
        {
            // With no current path there is nothing to search, so an error is logged and no window
            // opens.
            if (win.CurrentPath == null)
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidPath);
                return;
            }
            var wnd = new WindowSearch(win.CurrentPath.path, win);
            wnd.Owner = WindowManager.Instance;
            wnd.Show();
        }

        private void FileAutomator(OCWinBase win)
        {
            WindowFileProcessor wnd = null;
            try
            {
                // The file processor is opened with the current browser's selected files when at
                // least one is selected; an exception is only tracked.
                var files = cHelper.GetSelectedFilesAsStringCollection(win._browsers.CurrentFLB);

                if (files.Count > 0)
                {
                    wnd = new WindowFileProcessor(win, files, "");
                }
            }
            catch (Exception err) { Telemetry.TrackException(err); ; };


            // This fallback covers both an empty selection and a failure above, so a window always
            // opens.
            if (wnd == null)
                wnd = new WindowFileProcessor(win);

            wnd.Owner = WindowManager.Instance;
            wnd.Show();


        }

    }
}
