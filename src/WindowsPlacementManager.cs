/*
 * Moves window placement and window settings between live windows and storage. Main windows keep a
 * full OCWindowProperties in a JSON file per window name, read by LoadSettingsForWindow and
 * written by Save(OCWindowProperties, string) after the current placement is captured from the
 * window handle. A few utility windows keep only a serialized WINDOWPLACEMENT in application
 * settings, written by Save(Window, string) and applied by Restore. Files whose placement uses
 * named fields are read by retrying deserialization with WindowPlacementConverter.
 */
using Alphaleonis.Win32.Filesystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Vanara.InteropServices;
using Vanara.PInvoke;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;

namespace Melratra
{
    public class WindowsPlacementManager
    {
        /// <summary>
        /// Returns null when the file is missing or neither read succeeds; otherwise the handle and
        /// name are set from the arguments.
        /// </summary>
        public static OCWindowProperties LoadSettingsForWindow(IntPtr window, string windowName)
        {
            var windowSettingsFile = SettingsManager.GetWindowSettingsFullPath("Window-" + windowName);

            OCWindowProperties windowProperties = new OCWindowProperties();
            if (cHelperFiles.FileExists(windowSettingsFile))
            {
                // The first attempt deserializes the struct directly; any failure falls through to
                // a second attempt with WindowPlacementConverter on the same serializer.
                JsonSerializer obj = new JsonSerializer();
                try
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(new StreamReader(System.IO.File.OpenRead(windowSettingsFile))))
                        windowProperties = obj.Deserialize<OCWindowProperties>(jsonTextReader);

                    // An empty file deserializes to null, so this line throws
                    // NullReferenceException; both attempts then fail, and the error is only
                    // logged because telemetry skips that exception type.
                    windowProperties.Handle = window;
                    windowProperties.Name = windowName;

                    return windowProperties;
                   
                }
                catch (Exception)
                {
                    // old type!

                }

                obj.Converters.Add(new WindowPlacementConverter());
                try
                {
                    using (JsonTextReader jsonTextReader2 = new JsonTextReader(new StreamReader(System.IO.File.OpenRead(windowSettingsFile))))
                    {
                        windowProperties = obj.Deserialize<OCWindowProperties>(jsonTextReader2);
                    }

                    windowProperties.Handle = window;
                    windowProperties.Name = windowName;

                    return windowProperties;

                } 
                catch (Exception ex)
                {
                    Log.Error(ex, "Error restoring windowProperties even though the file exists");
                    if (!(ex is NullReferenceException))
                    {
                        Telemetry.TrackException(ex);
                        // Sends the whole settings file text along with the exception so the
                        // failing content can be seen.
                        Telemetry.TrackException(new Exception("Window init auto send crash" + Environment.NewLine + System.IO.File.ReadAllText(windowSettingsFile)));
                    }
                }

            }

            return null;
        }



        /// <summary>
        /// Builds settings for a window that has no file yet: type and split from application
        /// settings, placement from HelperWindow.
        /// </summary>
        public static OCWindowProperties CreateDefaultWindowSettings(IntPtr window, string windowName)
        {
            OCWindowProperties t = new OCWindowProperties();
            t.WinType = Melratra.Properties.Settings.Default.DefaultWinType;
            t.browsersLayoutSplit = Melratra.Properties.Settings.Default.DefaultBrowserLayout;
            t.Handle = window;
            t.Name = windowName;
            t.WindowPlacement = HelperWindow.GetDefaultWINDOWPLACEMENT();



            return t;
        }

        /// <summary>
        /// Applies the stored placement to the stored handle. The struct is copied into a local
        /// because SetWindowPlacement takes it by ref, and it is written back only on success.
        /// Returns false after logging when the API call fails or throws.
        /// </summary>
        public static bool RestoreWindowPosition(ref OCWindowProperties windowProperties)
        {
            try
            {
                var windowPlacement = windowProperties.WindowPlacement;

                bool result = User32.SetWindowPlacement(windowProperties.Handle, ref windowPlacement);
                if (!result)
                {
                    var l = cHelper.GetLastWin32Error();

                    Log.Error(l);
                    return false;
                }
                else
                {
                    windowProperties.WindowPlacement = windowPlacement;

                }

            }
            catch (Exception e)
            {
                Log.Error(e, "Restoring Window position error");
                return false;
            }

            return true;
        }


        public static void SetWindowPosition(OCWindowProperties windowProperties, RECT r)
        {

            var wp = new User32.WINDOWPLACEMENT();

            // SetWindowPlacement needs length set to the struct size; the window is then shown
            // normally at rectangle r.
            wp.length = (uint)Marshal.SizeOf(wp);

            wp.rcNormalPosition = r;
            wp.ptMinPosition.x = -1;
            wp.ptMinPosition.y = -1;
            wp.showCmd = ShowWindowCommand.SW_SHOWNORMAL;

            var result = User32.SetWindowPlacement(windowProperties.Handle, ref wp);

        }

        /// <summary>
        /// Same as the overload above but for a raw handle; here length is filled in after the
        /// other fields, which is fine as long as it comes before the call.
        /// </summary>
        public static void SetWindowPosition(IntPtr h, RECT r)
        {

            var wp = new User32.WINDOWPLACEMENT();

            wp.rcNormalPosition = r;
            wp.ptMinPosition.x = -1;
            wp.ptMinPosition.y = -1;
            wp.showCmd = ShowWindowCommand.SW_SHOWNORMAL;
            wp.length = (uint)Marshal.SizeOf(wp);
            var result = User32.SetWindowPlacement(h, ref wp);

        }
        /// <summary>
        /// Restores a utility window from its placement string in application settings. Only
        /// preview, Settings, FileAutomator and Search are handled; other names and blank strings
        /// return without change. Any exception is logged and ignored.
        /// </summary>
        public static void Restore(Window window, string windowname)
        {
            try
            {
                JsonSerializer obj = new JsonSerializer();


                User32.WINDOWPLACEMENT wp;

                string placement = Melratra.Properties.Settings.Default["WindowPlacement" + windowname].ToString();
                if (String.IsNullOrWhiteSpace(placement))
                    return;

                bool gotWindowPlacement = false;


                if (windowname == "preview" || windowname == "Settings" || windowname == "FileAutomator" || windowname == "Search")
                {
                    try
                    {
                        // Tries the direct struct format first; on failure the converter reads the
                        // named-field format. If that fails too, control goes to the outer catch
                        // and nothing is applied.
                        wp = JsonConvert.DeserializeObject<User32.WINDOWPLACEMENT>(placement);

                        gotWindowPlacement = true;
                    }
                    catch
                    {
                        // old type!
                        obj.Converters.Add(new WindowPlacementConverter());
                        using (JsonTextReader placementReader = new JsonTextReader(new System.IO.StringReader(placement)))
                            wp = obj.Deserialize<User32.WINDOWPLACEMENT>(placementReader);

                        gotWindowPlacement = true;


                    }


                }
                else
                    return;



                // EnsureHandle creates the native window if it does not exist yet, so the
                // placement can be applied before the window is shown.
                var handle = new System.Windows.Interop.WindowInteropHelper(window).EnsureHandle();

                if (gotWindowPlacement)
                    User32.SetWindowPlacement(handle, ref wp);


                // FIX for the offscreen windows
                if (!HelperWindow.IsWindowOnScreen(window))
                {

                    // Runs after the placement is applied, so a window that the restored placement
                    // leaves off every screen is moved back relative to the main window.
                    HelperWindow.ResetWindowPositionToMain(window, true);
                }



            }
            catch (Exception e)
            {
                Log.Error(e, "Could not restore window settings for " + windowname);
            }
        }

        /// <summary>
        /// Captures the live placement of windowInfo.Handle, adjusts it and writes the whole
        /// properties object as indented JSON to the window's file. A blank name writes nothing;
        /// any failure, including GetWindowPlacement throwing for a bad handle, is logged.
        /// </summary>
        public static void Save(OCWindowProperties windowInfo , string windowName)
        {
            if (String.IsNullOrWhiteSpace(windowName))
                return;

            JsonSerializer obj = new JsonSerializer();


            try
            {
                windowInfo.WindowPlacement = GetWindowPlacement(windowInfo.Handle);

                var swpFix = ScreenHelper.GetFixedWindowPlacement(windowInfo.WindowPlacement);
                // A minimized window is saved so that it reopens maximized if it was maximized
                // before minimizing, and normal otherwise, so it never reopens minimized. A normal
                // window has its flags cleared. Any other state keeps the raw placement instead of
                // the fixed one.
                if (windowInfo.WindowPlacement.showCmd == ShowWindowCommand.SW_SHOWMINIMIZED)
                {
                    if (windowInfo.WindowPlacement.flags == User32.WindowPlacementFlags.WPF_RESTORETOMAXIMIZED)
                        swpFix.showCmd = ShowWindowCommand.SW_MAXIMIZE;
                    else
                        swpFix.showCmd = ShowWindowCommand.SW_SHOWNORMAL;
                    windowInfo.WindowPlacement = swpFix;
                }

                else if (windowInfo.WindowPlacement.showCmd == ShowWindowCommand.SW_NORMAL)
                {
                    swpFix.flags = 0;
                    windowInfo.WindowPlacement = swpFix;
                }


                var windowSettingsFile = SettingsManager.GetWindowSettingsFullPath("Window-" + windowName);

                // Handle and WindowIconGeometry are left out by JsonIgnore.
                var wininfotext = JsonConvert.SerializeObject(windowInfo, Formatting.Indented);
                try
                {
                    // Writes inside a kernel transaction so the file is replaced as a whole; if
                    // the transaction cannot be used or anything in it fails, a plain write is
                    // used instead.
                    var trans = new KernelTransaction();
                        File.WriteAllTextTransacted(trans, windowSettingsFile, wininfotext);
                        trans.Commit();


                } catch
                {
                    File.WriteAllText(windowSettingsFile, wininfotext);

                }

            }
            catch (Exception e)
            {

                Log.Error(e, "Could not save window position on closing ");
            }
        }

        // old
        public static void Save(Window window, string windowname)
        {
            try
            {
                // Unlike EnsureHandle, Handle is zero if the native window was never created;
                // GetWindowPlacement then throws and the catch logs it.
                IntPtr handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
             

                var swp = GetWindowPlacement(handle);

                //compensate for Win8.1 -- maximize state is saved even though normal pos after restart is shown
                var swpFix = ScreenHelper.GetFixedWindowPlacement(swp);

                var text = JsonConvert.SerializeObject(swpFix);


                // Only these four names are stored; the value goes into the matching
                // WindowPlacement setting, which Restore reads back.
                if(windowname == "preview" || windowname=="Settings" || windowname == "FileAutomator"||windowname=="Search")
                {
                    Melratra.Properties.Settings.Default["WindowPlacement" + windowname] = text;

                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not save window settings for " + windowname);
            }
        }

        public static User32.WINDOWPLACEMENT CreateWindowPlacement()
        {
            var lpwndpl = new User32.WINDOWPLACEMENT();
            // length must equal the struct size for the Get and Set placement calls to accept it.
            lpwndpl.length = (uint)Marshal.SizeOf<User32.WINDOWPLACEMENT>();
            return lpwndpl;
        }

        public static User32.WINDOWPLACEMENT GetWindowPlacement(IntPtr hWnd)
        {
            var placement = CreateWindowPlacement();
            if (!User32.GetWindowPlacement(hWnd, ref placement))
            {
                // Win32Exception without arguments takes the last Win32 error code of the failed
                // call.
                throw new Win32Exception();
            }

            return placement;
        }
    }
}
