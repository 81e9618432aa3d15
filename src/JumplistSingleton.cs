/*
 * Builds and applies the application's Windows jump list, with tasks that relaunch the entry
 * assembly with command-line switches. The list holds a reset-window-position action, one task per
 * saved window found on disk, an optional extra window named by the caller, and a
 * create-new-window task, in that order. Saved window names come from the file names of the
 * window-*.json files in the user settings folder. Any exception is logged and the jump list is
 * not applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Vanara.PInvoke;
using Melratra;
using Serilog;

namespace Melratra
{
    internal sealed class JumplistSingleton
    {
        /// <summary>
        /// Creates the single instance on first access. CreateJumpList is static and does not go
        /// through this instance.
        /// </summary>
        public static JumplistSingleton Instance => lazy.Value;

        public JumplistSingleton()
        {
        }

         /// <summary>
         /// The extrawin name is added after the names read from disk without a duplicate check, so
         /// a name that is also saved on disk shows up twice.
         /// </summary>
         internal static void CreateJumpList(string extrawin = "")
        {
            try
            {
                var jumplist = new JumpList();

                var rrActions = new JumpTask
                {
                    ApplicationPath = System.Reflection.Assembly.GetEntryAssembly().Location,
                    Arguments = "-resetwindowposition",
                    Title = Properties.Resources.JumplistResetWindow,
                    CustomCategory = Properties.Resources.JumplistActions,
                };
                jumplist.JumpItems.Add(rrActions);
                // This inner try means a failure to read the settings folder drops only the
                // saved-window tasks, while the other tasks are still applied.
                try
                {
                     List<string> fileNames = LoadListOfWindows();

                    foreach (var name in fileNames)
                    {
                        // The name is wrapped in quotes so that a window name with spaces reaches
                        // the application as one argument after -openwin.
                        var jumpTask = new JumpTask
                        {
                            IconResourcePath = "%SystemRoot%\\System32\\SHELL32.dll",
                            IconResourceIndex = 2,
                            ApplicationPath = System.Reflection.Assembly.GetEntryAssembly().Location,
                            Arguments = "-openwin \"" + name + "\"",
                            Title = name,
                            CustomCategory = Properties.Resources.JumplistSavedWindows,
                        };
                        jumplist.JumpItems.Add(jumpTask);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }

                if (!string.IsNullOrEmpty(extrawin))
                {
                    var jumpTask = new JumpTask
                    {
                        IconResourcePath = "%SystemRoot%\\System32\\SHELL32.dll",
                        IconResourceIndex = 2,
                        ApplicationPath = System.Reflection.Assembly.GetEntryAssembly().Location,
                        Arguments = "-openwin \"" + extrawin + "\"",
                        Title = extrawin,
                        CustomCategory = Properties.Resources.JumplistSavedWindows,
                    };
                    jumplist.JumpItems.Add(jumpTask);
                }

                // This is -openwin with no name, which the create-new-window title labels as
                // opening a new window.
                var x = new JumpTask
                {
                    ApplicationPath = System.Reflection.Assembly.GetEntryAssembly().Location,
                    Arguments = "-openwin",
                    Title = Properties.Resources.JumplistCreateNewWindow,
                    CustomCategory = Properties.Resources.JumplistSavedWindows,
                };
                jumplist.JumpItems.Add(x);
                



                // SetJumpList attaches the list to the running WPF application, and Apply then
                // commits it to the shell. Items added after Apply would not show until Apply is
                // called again.
                JumpList.SetJumpList(System.Windows.Application.Current, jumplist);
                jumplist.Apply();

            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }

        }


        private static List<string> LoadListOfWindows()
        {
            var names = new List<string>();

            // Only files matching the window-*.json pattern count as saved windows. If the folder
            // is missing, an exception is thrown and caught by the caller's inner try.
            string[] files = Directory.GetFiles(SettingsManager.UserSettingsDir, "window-*.json");
            foreach (var file in files)
            {
                string n = Path.GetFileNameWithoutExtension(file);
                // Removes the seven-character "window-" prefix. For example, "window-Work.json"
                // becomes "window-Work" and then "Work".
                n=n.Substring(7);
                names.Add(Path.GetFileName(n));

            }

            return names;
        }

        /// <summary>
        /// Lazy uses its default thread-safe mode, so concurrent first accesses still create only
        /// one instance.
        /// </summary>
        private static readonly Lazy<JumplistSingleton>
            lazy =
            new Lazy<JumplistSingleton>
                (() => new JumplistSingleton());


    }
}
