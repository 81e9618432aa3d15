/*
 * Keeps a list box of tabs whose items are string pairs and links it to the cPath object held in
 * Tabs. The mPath1 property reads and writes the list's selected value, and UpdateSelectedTab
 * hands the selection to Tabs.ControlOpenTab. GetFromHistory picks a path from the LiteDB
 * "history" collection of pairs: first an entry on SimpleDrive that differs from the current
 * selection, then, failing that, an existing directory counted back from the newest entry. Tabs is
 * assigned only in AddTab(string, bool) and AddTabAndFilterFile, so one of them must run before
 * anything reaches ControlOpenTab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LiteDB;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melratra;
using Melratra.Classes;
using static Melratra.GlobalPaths;
using static Melratra.Classes.Utils;

using System.Reflection.Emit;
using System.Security.Cryptography;

using u = Melratra.Classes.Utils;
using Alphaleonis.Win32.Filesystem;
using Alphaleonis.Win32;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;
using ShellBrowser;
using System.Runtime.CompilerServices;

namespace Melratra
{
    public partial class TabListControl : UserControl
    {
        /// <summary>
        /// Null until a path that exists is added; a call that reaches Tabs.ControlOpenTab before
        /// then throws NullReferenceException.
        /// </summary>
        private cPath Tabs;

        #region dependency_property
        /// <summary>
        /// The change callback runs only through SetValue; the mPath1 wrapper below writes
        /// TabListBox.SelectedValue directly, so assigning mPath1 does not trigger it.
        /// </summary>
        public static readonly DependencyProperty mPath1Property =
          DependencyProperty.Register(nameof(mPath1), typeof(Tuple<string, string>),
            typeof(TabListControl), new PropertyMetadata(onMpath1Changed));


        public Tuple<string, string> mPath1
        {
            get
            {
                // With no items the getter returns a pair of empty strings instead of null; with
                // items but no selection, the as cast yields null.
                return TabListBox.Items.Count == 0 ? new Tuple<string, string>("", "") : (TabListBox.SelectedValue as Tuple<string, string>);
            }

            set
            {
                TabListBox.SelectedValue = value;
            }
        }

        #endregion



        [MethodImpl(MethodImplOptions.NoInlining)]
        public TabListControl()
        {
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TabItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Tabs.ControlOpenTab(TabListBox.SelectedValue as Tuple<string, string>);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSelectedTab()
        {

            Tabs.ControlOpenTab(SelectedTab);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetFromHistory(int n)
        {
            
           // All the work is in the local function picker, which captures and increments n in its
           // fallback loop.
           return picker();

            string picker()
            {
                LiteCollection<Tuple<string, string>> liteCollection = AppDB.SingleInstanceDB.GetCollection<Tuple<string, string>>("history");
                HashSet<Tuple<string, string>> tuples = new HashSet<Tuple<string, string>>();
                Tuple<string, string> t;

                // Fewer than two history entries return null without touching the selection.
                if (liteCollection.Count() < 2)
                    return default;

                foreach (Tuple<string, string> item in liteCollection.FindAll())
                {
                    if (item.Item1.Length > 0 && item.Item1[0] == SimpleDrive && tuples.Any(u => u.Item1.Equals(item.Item2)) == false)
                    {
                        // Saves the current selection and reopens it through Tabs before comparing
                        // against the entry.
                        t = mPath1;
                        UpdateSelectedTab();
                        // An entry whose Item2 equals the selected Item1, ignoring case, is
                        // skipped, so the current tab is not offered again.
                        if (t != null && t.Item1.Equals(item.Item2, StringComparison.OrdinalIgnoreCase))
                            continue;

                        
                        {
                            t = item;
                            tuples.Add(t);
                            // Selecting the entry and calling UpdateSelectedTab opens it through
                            // Tabs before its path is returned.
                            mPath1 = t;
                            UpdateSelectedTab();
                            return item.Item2;
                        }
                    }
                }

                // Fallback: n counts how many of the newest entries to skip. With 5 entries and n
                // = 0, the test 0 >= 5 fails, n becomes 1 and index 4 (the newest) is checked;
                // when n reaches 5 the loop returns null.
                while (true)
                {
                    if (n++ >= liteCollection.Count())
                    {

                        return default;
                    }

                    // Takes an entry whose Item2 directory exists and whose Item1 either equals
                    // AppSettings.select or differs from AppSettings.Last of select's last
                    // character other than '~'. select needs such a character, or LINQ Last
                    // throws.
                    if (Directory.Exists((t = TestIndexOut(liteCollection.Count(), liteCollection.Count() - n)).Item2) && (t.Item1.Equals(AppSettings.select, StringComparison.OrdinalIgnoreCase) || t.Item1.Equals(AppSettings.Last(AppSettings.select.Last(c => c != '~')), StringComparison.OrdinalIgnoreCase) == false))
                        return t.Item2;

                }
            }
            Tuple<string, string> TestIndexOut(int count, int index)
            {
                if (count < 0 || index < 0)
                {
                    return default;
                }
                // Loads the whole collection into an array on every call, so each fallback step
                // rescans history.
                return AppDB.SingleInstanceDB.GetCollection<Tuple<string, string>>("history").FindAll().ToArray()[index];
            }
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTab()
        {
            AddTab(@"ConfigManager::GetFullPath()", false);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTab(string newpath, bool shouldOpen)
        {
            // A missing directory is ignored silently, and Tabs keeps its previous value.
            if (Directory.Exists(newpath) == false)
            {
                return;
            }

            AddTab(Tabs = new cPath(newpath), shouldOpen);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTabAndFilterFile(string newpath,string fileToFilter)
        {
            if (Directory.Exists(newpath) == false)
            {
                return;
            }
            // The history key is "A" followed by AppSettings.select, paired with the folder path.
            Tuple<string, string> tp = new Tuple<string, string>("A"+AppSettings.select, newpath);
            Tabs = new cPath(newpath);
            // Inserts only when no entry matches both items exactly (ordinal, case-sensitive), so
            // repeat calls do not duplicate history.
            if (AppDB.SingleInstanceDB.GetCollection<Tuple<string, string>>("history").Any(u => u.Item1.Equals(tp.Item1) && u.Item2.Equals(tp.Item2)) == false)
            {
                AppDB.SingleInstanceDB.GetCollection<Tuple<string, string>>("history").Insert(tp);
            }
            Switch(Tabs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseTab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Passes whenever the list has any item, since a positive SelectedIndex implies items;
            // with no selection, Remove receives null.
            if(TabListBox.SelectedIndex>0 || TabListBox.Items.Count>0)
            {
                RemoveSelectedTab();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveSelectedTab()
        {
            Remove(TabListBox.SelectedValue as Tuple<string, string>);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectedNextTab()
        {
            int s = TabListBox.SelectedIndex;
            // Wraps forward: with three tabs, index 2 goes to 0; no selection (-1) goes to 0.
            TabListBox.SelectedIndex = ++s < TabListBox.Items.Count ? s :0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectedPreviousTab()
        {
            int s = TabListBox.SelectedIndex;
            // Wraps backward: from 0 with three tabs it goes to 2; -1 also goes to the last tab.
            TabListBox.SelectedIndex = --s < 0 ? TabListBox.Items.Count - 1 : s;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            UpdateView();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectTabAt(int index)
        {
            TabListBox.SelectedIndex = index;
            UpdateSelectedTab();//updates pointer on other tab if deleted a tab on the left and stay on same tab you are
        }

        #region events
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void onMpath1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The values are boxed, so != compares references; two distinct tuples with equal
            // strings still count as a change.
            if (e.NewValue != e.OldValue)
            {
                (d as TabListControl)?.UpdateSelectedTab();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TabListBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
        }
        #endregion events
    }
}
