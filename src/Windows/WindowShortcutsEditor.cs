/*
 * Loads the base and updated shortcuts into a collection of ShortcutEditorEntry rows and binds it
 * to the grid. While a capture text box has focus, each key release is written into that row's
 * entry as its key and modifiers. When the window closes, the user is asked whether to save. A yes
 * answer runs the modifier rules first, then the conflict scan, then rebuilds ShortcutManager's
 * dictionary and saves it. Any failed step cancels the close so the user can keep editing. The
 * entries raise PropertyChanged so the grid and the changed-state columns follow every edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melratra.Properties;

namespace Melratra.Windows
{
    /// <summary>
    /// Interaction logic for WindowShortcutsEditor.xaml
    /// </summary>
    public partial class WindowShortcutsEditor : Window
    {
        /// <summary>
        /// Init is async void, so the constructor returns at Init's first await and the rest of
        /// loading resumes later on the UI thread.
        /// </summary>
        public WindowShortcutsEditor()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Holds one row per action. It is empty when nothing loaded, and OnClosing then closes
        /// without asking to save.
        /// </summary>
        public ObservableCollection<ShortcutEditorEntry> ShortcutCollection { get; set; } = new ObservableCollection<ShortcutEditorEntry>();

        /// <summary>
        /// An empty result closes the window before the grid is bound or AllowedKeys is filled;
        /// OnClosing then sees an empty collection and skips the save prompt.
        /// </summary>
        private async void Init()
        {
            var dict = await ShortcutManager.LoadBaseAndUpdatedShortcuts();
            if (dict.Count == 0)
            {
                Close();
                return;
            }
            
           
            foreach (var sh in dict)
                ShortcutCollection.Add(new ShortcutEditorEntry(sh));

            DG.SetBinding(DataGrid.ItemsSourceProperty, new Binding
            {
                Source = ShortcutCollection
            });

            // Distinct is needed because several Key names share one value (Return and Enter,
            // Prior and PageUp), and Enum.GetValues yields each alias separately.
            AllowedKeys = Enum.GetValues(typeof(Key)).Cast<Key>().Distinct().ToList();
            AllowedKeys.Remove(Key.Delete);
            foreach (Key key in DisallowedKeys)
                AllowedKeys.Remove(key);

            // The index only advances when nothing is removed, because RemoveAt shifts the next
            // key into slot i and that key must be checked too.
            for (int i = 0; i < AllowedKeys.Count;)
            {
                var k = AllowedKeys[i].ToString();
                if (k.Contains("Mode") || k.Contains("Convert") || k.Contains("Ime"))
                    AllowedKeys.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Stays empty until Init finishes, and stays empty if Init closes the window early.
        /// </summary>
        public List<Key> AllowedKeys { get; set; } = new List<Key>();
  

        /// <summary>
        /// Returns true only when no pair clashes and no reserved combination is used. As a side
        /// effect it fills ConflictWith on every row so the grid can show the clash.
        /// </summary>
        bool CheckConflicts()
        {
            int conflicts = 0;
            // Clears every row first so that messages from an earlier run do not survive.
            for (int i = 0; i < ShortcutCollection.Count; i++)
            {
                ShortcutCollection[i].ConflictWith = string.Empty;
            }


            // Compares each pair once and counts only enabled rows with equal key and modifiers.
            // Example: rows A, B and C are all Ctrl+K, giving 3 conflicts. The pairs are visited
            // as AB, AC, BC, so A ends showing C, B shows C and C shows B.
            for (int i = 0; i < ShortcutCollection.Count - 1; i++)
                for (int j = i + 1; j < ShortcutCollection.Count; j++)
                {
                    if (ShortcutCollection[i].Key == ShortcutCollection[j].Key &&
                        ShortcutCollection[i].Modifiers == ShortcutCollection[j].Modifiers &&
                        ShortcutCollection[i].Enabled && ShortcutCollection[j].Enabled
                        )
                    {
                        ShortcutCollection[i].ConflictWith = ShortcutCollection[j].ShortcutAction;
                        ShortcutCollection[j].ConflictWith = ShortcutCollection[i].ShortcutAction;
                        conflicts++;
                    }
                }

            // These checks ignore Enabled and overwrite any pair message on the same row. Insert
            // is reserved only with exactly Ctrl or exactly Shift. Return is rejected with any
            // modifiers, which also covers Enter because both names share one value.
            for (int i = 0; i < ShortcutCollection.Count; i++)
            {
                    if (ShortcutCollection[i].Key == Key.Space && ShortcutCollection[i].Modifiers == 0)
                    {
                        ShortcutCollection[i].ConflictWith = "Space is reserved for Preview";
                        conflicts++;
                    }
                    else if (ShortcutCollection[i].Key == Key.Insert && (ShortcutCollection[i].Modifiers == ModifierKeys.Control || ShortcutCollection[i].Modifiers == ModifierKeys.Shift))
                    {
                        ShortcutCollection[i].ConflictWith = "Reserved";
                        conflicts++;
                    }
                    else if (ShortcutCollection[i].Key == Key.Z && ShortcutCollection[i].Modifiers == ModifierKeys.Control)
                    {
                        ShortcutCollection[i].ConflictWith = "Reserved";
                        conflicts++;
                    }
                    else if (ShortcutCollection[i].Key == Key.Return)
                    {
                        ShortcutCollection[i].ConflictWith = "Enter keys are not allowed";
                        conflicts++;
                    }
                }

            return conflicts == 0;
        }

        /// <summary>
        /// Keys that KeyUp ignores and Init removes from AllowedKeys. Listing the Ctrl, Shift and
        /// Alt keys here stops a modifier release from being recorded as the shortcut's key.
        /// </summary>
        List<Key> DisallowedKeys = new List<Key>()
            {
                Key.LeftCtrl, Key.LeftShift, Key.LeftAlt,
                Key.RightCtrl, Key.RightShift, Key.RightAlt,
                Key.Delete, Key.Left, Key.Right, Key.Up, Key.Down, Key.Prior,
                Key.Next, Key.Escape, Key.Return, Key.Tab,
                Key.System, Key.Cancel, Key.None,
                Key.LWin, Key.RWin
        };
        
        /// <summary>
        /// Records the released key together with the modifiers held at release time. Example:
        /// releasing K while Ctrl is still down stores Ctrl+K. Releasing Ctrl first stores plain K,
        /// because the Ctrl KeyUp is ignored and Keyboard.Modifiers is empty by the time K comes
        /// up.
        /// </summary>
        private void ListenTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            
            if (sender is TextBox)
            {
                if (DisallowedKeys.Contains(e.Key))
                {
                    return;
                }
                var t = ((TextBox)sender);
                // The cast assumes the text box sits in a row whose DataContext is a
                // ShortcutEditorEntry.
                var shortcutEntry = (ShortcutEditorEntry)t.DataContext;
                shortcutEntry.Key = e.Key;
                shortcutEntry.Modifiers = Keyboard.Modifiers;
                t.Text = e.Key.ToString();
            }  
        }
        /// <summary>
        /// Clears the box on every key press, so while keys are held it shows nothing. If only a
        /// disallowed key is then released, the box stays empty even though the entry keeps its
        /// earlier key.
        /// </summary>
        private void ListenTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox t = sender as TextBox;
            t.Text = "";
        }

        /// <summary>
        /// Replaces ShortcutManager's dictionary wholesale with one Shortcut per row, keyed by
        /// action name. If two rows had the same action, Add would throw, and OnClosing's catch
        /// would handle it.
        /// </summary>
        void ReapplyShortcuts()
        {
            Settings.Default.UseCustomShortcuts = true;
            var dict = new Dictionary<string, Shortcut>();
            foreach (var sh in ShortcutCollection)
            {
                var s = new Shortcut();
                s.Key = sh.Key;
                s.Modifiers = sh.Modifiers;
                s.Description = sh.Description;
                s.Enabled = sh.Enabled;
                dict.Add(sh.ShortcutAction, s);
            }
            ShortcutManager.ShortcutsDict = dict;
            ShortcutManager.UpdateAllRoutedUICommands();
        }

        /// <summary>
        /// Stops at the first invalid row, shows why, and returns false. Disabled rows are checked
        /// too. UseCustomShortcuts is set before any check, so it stays set even when false is
        /// returned.
        /// </summary>
        private bool AreModifierKeysValid()
        {
            Settings.Default.UseCustomShortcuts = true;
            foreach (var sh in ShortcutCollection)
            { 
                //numbers and letters need ctrl shift or alt key
                //if we don't have modifiers we check the range of the numbers and letters in the enumeration
                if (sh.Modifiers == 0)
                {
                    // These ranges rely on A to Z, D0 to D9 and NumPad0 to NumPad9 being
                    // contiguous in the Key enum.
                    if (
                        (sh.Key >= Key.A && sh.Key <= Key.Z)
                        || (sh.Key >= Key.D0 && sh.Key <= Key.D9)
                        || (sh.Key >= Key.NumPad0 && sh.Key <= Key.NumPad9)
                        || sh.Key == Key.OemPeriod
                       )
                    {
                        string msg = $"Shortcut [BOLDSTART]{sh.Key}[BOLDEND] that was set for [BOLDSTART]{sh.ShortcutAction}[BOLDEND] is not valid. [NEWLINE]" +
                                     "Shortcuts with letters and numbers must use Ctrl, Shift and/or Alt.";
                        if ((sh.Key >= Key.A && sh.Key <= Key.Z) || sh.Key == Key.OemPeriod)
                        {
                            msg += "[NEWLINE][NEWLINE]Single letters and . are used for view QuickFilter";
                        }

                        var msbInvalidKeys = new SimpleMessageBox(msg, MessageBoxButton.OK); 
                        msbInvalidKeys.ShowDialog();
                        return false;
                    }
                }
                //if we have "Shift" as only modifier we also need to check for possible letter or number shortcuts
                if (sh.Modifiers == ModifierKeys.Shift)
                {
                    if (
                        (sh.Key >= Key.A && sh.Key <= Key.Z)
                        || (sh.Key >= Key.D0 && sh.Key <= Key.D9)
                        || (sh.Key >= Key.NumPad0 && sh.Key <= Key.NumPad9)
                        )
                    {
                        var msbInvalidKeys = new SimpleMessageBox($"Shortcut [BOLDSTART]{sh.Key}[BOLDEND] that was set for [BOLDSTART]{sh.ShortcutAction}[BOLDEND] is not valid.[NEWLINE]" +
                                                                  "Shortcuts with only Shift are not valid ('A' is the same as 'a')[NEWLINE](Windows limitation with KeyGestures)", 
                            MessageBoxButton.OK);
                        msbInvalidKeys.ShowDialog();
                        return false;
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// A No answer, or closing the prompt without a choice, lets the window close without
        /// saving. Every path except a failed modifier check reaches base.OnClosing, with e.Cancel
        /// already set where the close must stop.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (ShortcutCollection.Count == 0)
            {
                base.OnClosing(e);
                return;
            }
            SimpleMessageBox msb = new SimpleMessageBox(ResourcesShortcuts.DLG_YN_SaveShortcuts, MessageBoxButton.YesNo);
            bool? result = msb.ShowDialog();
            if (result == true)
            {
                // The modifier rules run before the conflict scan, so the user sees the rule
                // message first.
                if (!AreModifierKeysValid())
                {
                    e.Cancel = true;
                    return;
                }
                // A false result leaves ConflictWith filled, so after the close is cancelled the
                // grid shows which rows clash.
                var res = CheckConflicts();
                if (res)
                {
                    string saveShortcutDialogText;
                    try
                    {
                        // The format string is built inside the try, so a formatting failure is
                        // handled the same way as an apply or save failure. Its placeholder is
                        // filled with the settings file path.
                        saveShortcutDialogText =
                            string.Format(ResourcesShortcuts.DLG_ShortcutsSaved + Environment.NewLine +
                                          ResourcesSettings.UseCustomShortcutsInfo, @"\Settings\Shortcuts.json");
                        // Apply runs before save, so if applying throws, nothing is saved.
                        ReapplyShortcuts();
                        ShortcutManager.SaveShortcuts();
                    }
                    catch (Exception err)
                    {
                        saveShortcutDialogText =
                            "Error applying or saving shortcuts. Error message is:" + Environment.NewLine +
                            err.TrimException();
                        MyEventAggregator.LogException(err);
                        Telemetry.TrackException(err);
                        e.Cancel = true;
                    }


                    // Shows either the success text or the error text, depending on which branch
                    // set it.
                    SimpleMessageBox msb2 = new SimpleMessageBox(saveShortcutDialogText, MessageBoxButton.OK);
                    msb2.ShowDialog();

                }
                else
                {
                    string exceptionText = ResourcesShortcuts.DLG_ShortcutsSavingFailed;
                    var msb3 = new SimpleMessageBox(exceptionText, MessageBoxButton.OK);
                    msb3.ShowDialog();
                    e.Cancel = true;
                }
            }
            
            base.OnClosing(e);
        }

        /// <summary>
        /// The button's Tag holds an action name. Only the first row with that action is reset to
        /// the gesture read from file. Setting Key and Modifiers raises IsUserChanged, but the
        /// conflict scan is not re-run.
        /// </summary>
        private void ResetShortcut(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            string tag = b.Tag.ToString();
            foreach (var i in ShortcutCollection)
            {
                if (i.ShortcutAction == tag)
                {
                    i.Key = i.originalKeyGestureFromFile.Key;
                    i.Modifiers = i.originalKeyGestureFromFile.Modifiers;
                    return;
                }
            }
        }
    }





    /// <summary>
    /// One editable grid row wrapping a Shortcut. It keeps both the Shortcut as loaded and the
    /// gesture read from file, so edits can be compared against each.
    /// </summary>
    public class ShortcutEditorEntry : INotifyPropertyChanged
    {
        private Shortcut shortcutAtLoad;
        /// <summary>
        /// May be null; IsUserChanged and OriginalShortcut treat null as unchanged and empty.
        /// </summary>
        public KeyGesture originalKeyGestureFromFile;
        public ShortcutEditorEntry(KeyValuePair<string, Shortcut> sh)
        {
            shortcutAction = sh.Key;
            key = sh.Value.Key;
            modifier = sh.Value.Modifiers;
            shortcutAtLoad = sh.Value;
            description = sh.Value.Description;
            originalKeyGestureFromFile = sh.Value.OriginalKeyGesture;
            enabled = sh.Value.Enabled;
        }

        Key key;
        bool enabled;
        ModifierKeys modifier;
        string shortcutAction;

        /// <summary>
        /// The setter always notifies, even when the value is the same. It also notifies
        /// IsUserChanged and Character, which both derive from the key.
        /// </summary>
        public Key Key
        {
            get { return key; }
            set { key = value;
                this.OnPropertyChanged("Key");
                this.OnPropertyChanged("IsUserChanged");
                this.OnPropertyChanged("Character");
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Returns the key's character in upper case, or a space when GetCharFromKey throws.
        /// </summary>
        public char Character
        {
            get
            {
                try
                {
                    return Char.ToUpperInvariant(KeyEventUtility.GetCharFromKey(Key));
                }
                catch
                {
                    return ' ';
                }
            }
        }
        /// <summary>
        /// The setter notifies the three flag properties rather than Modifiers itself, so checkbox
        /// bindings pick up the new flags.
        /// </summary>
        public ModifierKeys Modifiers
        {
            get { return modifier; }
            set
            {
                modifier = value;
                this.OnPropertyChanged("HasControl");
                this.OnPropertyChanged("HasShift");
                this.OnPropertyChanged("HasAlt");
                this.OnPropertyChanged("IsUserChanged");
            }
        }

        /// <summary>
        /// Each flag setter toggles only its own bit. Example: Shift becomes Control|Shift when set
        /// true, then Shift again when set false.
        /// </summary>
        public bool HasControl { 
            get 
            {
                return modifier.HasFlag(ModifierKeys.Control);
            }
            set
            {
                if (value) modifier |= ModifierKeys.Control;
                else modifier &= ~ModifierKeys.Control;
                this.OnPropertyChanged("IsUserChanged");
            } 
        }

     
        public bool HasShift
        {
            get
            {
                return modifier.HasFlag(ModifierKeys.Shift);
            }
            set
            {
                if (value) modifier |= ModifierKeys.Shift;
                else modifier &= ~ModifierKeys.Shift;
                this.OnPropertyChanged("IsUserChanged");
            }
        }

        public bool HasAlt
        {
            get
            {
                return modifier.HasFlag(ModifierKeys.Alt);
            }
            set
            {
                if (value) modifier |= ModifierKeys.Alt;
                else modifier &= ~ModifierKeys.Alt;
                this.OnPropertyChanged("IsUserChanged");
            }
        }

        public string ShortcutAction
        {
            get { return shortcutAction; }
            set { shortcutAction = value; }
        }

        /// <summary>
        /// Compares the current key and modifiers against the gesture read from file.
        /// </summary>
        public bool IsUserChanged
        {
            get
            {
                if (originalKeyGestureFromFile == null)
                {
                    return false;
                }
                else
                {
                    return originalKeyGestureFromFile.Key != key || originalKeyGestureFromFile.Modifiers != modifier;
                }
            }
        }

        /// <summary>
        /// Compares against the values the editor opened with, which may already differ from the
        /// gesture read from file.
        /// </summary>
        public bool IsUserChangedSecondTime
        {
            get
            {
                return shortcutAtLoad.Key != key || shortcutAtLoad.Modifiers != modifier;
            }
        }

        public string OriginalShortcut
        {
            get
            {
                if (originalKeyGestureFromFile == null)
                {
                    return string.Empty;
                }
                else
                {
                    return ShortcutManager.GetLocalizedKeyString(originalKeyGestureFromFile);
                }
            }
        }

        string conflictWith;
        /// <summary>
        /// Null until the first conflict scan. After a scan, an empty string means the row has no
        /// clash.
        /// </summary>
        public string ConflictWith { 
            get
            {
                return conflictWith;
            }
            set
            {
                conflictWith = value;
                this.OnPropertyChanged("ConflictWith");
            } 
        }


        string description;
        /// <summary>
        /// Notifies only when the text actually changes.
        /// </summary>
        public string Description {
            get
            {
                return description;
            }
            set
            {
                if(description != value)
                {
                    description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only if a handler is attached; the name must match a property for
        /// bindings to refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
