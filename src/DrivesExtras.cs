/*
 * Builds the drives context menu and runs the flow for mapping a network share to a drive letter.
 * The menu is shown to the right of the clicked element. It offers a refresh command routed to the
 * window, mapping through this class's own dialogs, the Windows connect dialog started through
 * RUNDLL32, and an Explorer shell folder with a help button in its header. MountDrive asks for a
 * letter and then a path, and keeps the entered path in static state so the next call prefills it.
 * A successful mapping makes the menu item reload the drive list.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System;
using Melratra;
using System.Diagnostics;

namespace Melratra
{
    class DrivesExtras
    {
        /// <summary>
        /// Static, so both values outlive the menu and are shared by every window.
        /// </summary>
        private static string lastLetter = string.Empty;
        private static string lastPath = string.Empty;

        public static void CreateMenu(object caller, Window win)
        {
            AcrylicContextMenu menu = new AcrylicContextMenu();
            menu.PlacementTarget = (FrameworkElement)caller;
            menu.Placement = PlacementMode.Right;
            menu.FixMenuAlignment();

            MenuItem Refresh = new MenuItem();
            Refresh.Header = Properties.Resources.Menu_Refresh;
            Refresh.Command = WindowCommands.RefreshCommand;
            // The window is the command target, so refresh is routed to it rather than to the
            // focused element.
            Refresh.CommandTarget = win as IInputElement;
            Refresh.IsEnabled = true;
            Refresh.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE72C");
            Refresh.InputGestureText = ShortcutManager.GetLocalizedShortcut("Refresh");
            menu.Items.Add(Refresh);

            MenuItem miMapNetDrive = new MenuItem();
            miMapNetDrive.Header = Properties.Resources.Menu_MapNetDrive;
            miMapNetDrive.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE8CE");
            miMapNetDrive.Click += delegate
            {
                // The drive list is reloaded only when MountDrive reports a mapped drive.
                if (MountDrive(win))
                    DrivesManager.Instance.ListDrives();
            };
            menu.Items.Add(miMapNetDrive);

            MenuItem miMapNetDriveWindowsDialog = new MenuItem();
            miMapNetDriveWindowsDialog.Header = Properties.Resources.Menu_MapNetDrive + " (Windows)";
            miMapNetDriveWindowsDialog.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE8CE");
            miMapNetDriveWindowsDialog.Click += delegate
            {
                try
                {
                    // https://www.urtech.ca/2017/07/solved-use-c-to-programmatically-open-the-connect-to-network-folder-dialog-windows/
                    var p = new Process();
                    // UseShellExecute is false, so the executable is started directly with its
                    // arguments.
                    p.StartInfo = new ProcessStartInfo()
                    {
                        FileName = "RUNDLL32.exe",
                        Arguments = $@"SHELL32.DLL,SHHelpShortcuts_RunDLL Connect",
                        UseShellExecute = false
                    };
                    p.Start();
                }
                catch (Exception ex)
                {
                    // A failure to start the process is reported to telemetry and otherwise
                    // ignored.
                    Telemetry.TrackException(ex);
                }
            };

            menu.Items.Add(miMapNetDriveWindowsDialog);

            MenuItem miMTP = new MenuItem();
            miMTP.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE8EA");

            // The help button is docked right and the text, added last, fills the rest of the
            // header.
            DockPanel panel = new DockPanel();
            Button button = new Button();
            button.Content = "?";
            DockPanel.SetDock(button, Dock.Right);
            button.Click += delegate
            {
                WebHelper.OpenBrowserWithURL(@"https://help.example/phone-in-file-manager");
            };
            Style styleSmall = win.FindResource("TinyButton") as Style;
            button.Style = styleSmall;
            button.Width = 24;
            button.MinWidth = 24;
            button.VerticalAlignment = VerticalAlignment.Stretch;
            button.MinHeight = 18;

            TextBlock text = new TextBlock();
            text.Text = Properties.Resources.Menu_OpenMTP + " (Explorer)";
            text.VerticalAlignment = VerticalAlignment.Center;

            panel.Children.Add(button);
            panel.Children.Add(text);

            miMTP.Header = panel;
            miMTP.Click += delegate
            {
                try
                {
                    var p = new Process();
                    // Explorer opens a shell folder given by its class identifier.
                    p.StartInfo = new ProcessStartInfo()
                    {
                        FileName = "explorer.exe",
                        Arguments = $@"shell:::{{35786D3C-B075-49B9-88DD-029876E11C01}}"
                    };
                    p.Start();
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            };

            menu.Items.Add(miMTP);

            menu.ShowMenu(false);
        }

        public static bool MountDrive(Window win)
        {
            string driveLetter;

            // show dialog and ask for drive letter
            WindowDriveLetter dialog1 = new WindowDriveLetter(null);
            dialog1.Owner = win;
            // A cancelled letter dialog returns false before any path is asked for.
            if (dialog1.ShowDialog() == true)
            {
                // The check below accepts one character, or two with a colon second: "Z" and "Z:"
                // pass, while "ZZ" and "Z:\" are logged as invalid.
                driveLetter = dialog1.SelectedLetter;

                // validate drive letter
                if (string.IsNullOrWhiteSpace(driveLetter) || (driveLetter.Length == 2 && driveLetter[1] != ':') || driveLetter.Length > 2)
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidDriveLetter, "");
                }
                else
                {
                    lastLetter = driveLetter;

                    // The path dialog is prefilled with the last path entered in any earlier call.
                    WindowTextInput dialog = new WindowTextInput(Properties.Resources.MapNetDrive_Path, lastPath);
                    dialog.Owner = win;
                    if (dialog.ShowDialog() == true)
                    {
                        if (!string.IsNullOrWhiteSpace(dialog.ResponseText))
                        {
                            try
                            {
                                // Stored before the checks, so a refused path is still offered
                                // next time.
                                lastPath = dialog.ResponseText;
                                if (lastPath.ToLower().StartsWith(@"smb://"))
                                {
                                    lastPath = lastPath.Substring(6);
                                }
                            // A UNC path with no backslash after the server name is refused.
                            // "\\nas" fails, while "\\nas\share" passes because a backslash
                            // follows at index 5.
                            if (lastPath.Length > 4 && lastPath.StartsWith(@"\\") && lastPath.IndexOf('\\', 3) == -1)
                                {
                                    MyEventAggregator.LogException("Only network shares can be mounted. This looks to be path to a computer only");
                                    return false;
                                }
                                // A one-letter choice such as "Z" is passed as "Z:", and the
                                // mapping call's result becomes this method's result.
                                return ConnectToNas.PinvokeWindowsNetworking.MapNetworkDrive(lastPath, driveLetter + @":");
                            }
                            catch (Exception ex)
                            {
                                // Any exception during mapping is logged by its message and ends
                                // in false.
                                MyEventAggregator.LogException(ex.Message.ToString());
                                return false;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
