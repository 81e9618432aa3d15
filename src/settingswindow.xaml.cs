/*
 * Builds a settings window that loads stored application settings into its controls, writes each
 * change back to the settings object as the user makes it, and saves everything to disk on Apply
 * or when the window closes. A single preview list item shows the running executable and is
 * rebuilt after font size, padding, size-format or age-format changes, so their effect is visible
 * at once. The accent colour reaches TryUpdateKeyColor from four places: the hex box, the
 * named-colour picker, the system glass colour and reset. The theme list is read from subfolders
 * of a Themes folder next to the executable once the window has loaded. Choosing a theme only
 * records its name and shows a notice. Other buttons open helper windows, start registry files or
 * commands, or reset the settings file.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Controls;
using System.Windows.Interop;
using Vanara.PInvoke;
using System.Windows.Media.Imaging;

namespace Melratra
{
   public partial class SettingsWindow : Window
   {
      /// <summary>
      /// Describes the running executable and is the preview item's first content; RefreshLBI later
      /// replaces it with a fresh instance.
      /// </summary>
      private FileData dummyfile;
      /// <summary>
      /// The one preview item placed in OneFileHolder; its content is drawn with
      /// PreviewItemTemplate from this window's resources.
      /// </summary>
      private ListBoxItem lbi = new ListBoxItem();
      private string ThemeOnOpen = "";
      private bool mustRestart = false;
      /// <summary>
      /// Set when any restart-flagged checkbox is clicked; nothing in this window clears it.
      /// </summary>
      private bool RefreshRequired;
      /// <summary>
      /// Column count for the colour grid in table_Loaded, where children fill rows left to right,
      /// five per row.
      /// </summary>
      private static readonly int COLUMS = 5;

      public SettingsWindow()
      {
         // Named controls such as OneFileHolder and the sliders exist only after
         // InitializeComponent, so it must run before anything below.
         InitializeComponent();
         lbi.VerticalContentAlignment = VerticalAlignment.Top;
         // A resource reference rather than a fixed brush, so the background follows later
         // replacement of that resource key.
         lbi.SetResourceReference(BackgroundProperty, "CurrentFolderPanelBackgroundBrush");

         // The entry assembly's location is the executable path, which gives the preview a real
         // file to describe.
         string filepath = System.Reflection.Assembly.GetEntryAssembly().Location;
         dummyfile = new FileData(new Alphaleonis.Win32.Filesystem.FileInfo(filepath));
         lbi.Content = dummyfile;
         lbi.ContentTemplate = (DataTemplate)Resources["PreviewItemTemplate"];

         lbi.HorizontalAlignment = HorizontalAlignment.Stretch;
         lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;

         OneFileHolder.Children.Add(lbi);

         SliderSettingItemFontSize.Value = Melratra.Properties.Settings.Default.ItemFontSize;
         SliderItemBorder.Value = Melratra.Properties.Settings.Default.ListItemPadding;
         // The theme manager's accent colour is used when it has one; the stored AccentColor is
         // the fallback only when that is null.
         KeyColorHex.Text = "#" + cHelper.ColorToHexString(ModernWpf.ThemeManager.Current.AccentColor ?? Melratra.Properties.Settings.Default.AccentColor);
         SizeViewLoad();
         FileAgeLoad();
         FolderColumnsOptionsLoad();

         CreateFileAgeGradient();

         // Lists every public static colour property of Colors as PropertyInfo objects;
         // comboColors_SelectionChanged recovers the colour name from each item's text.
         comboColors.ItemsSource = typeof(System.Windows.Media.Colors).GetProperties();

          ThemeOnOpen = Melratra.Properties.Settings.Default.ThemeName;


     // PreviewKeyDown tunnels, so Escape is seen even when a child control has focus; closing then
     // runs Window_Closing, which saves.
     this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
      }

    private void HandleEsc(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      { Close();
        }
   }


   private void RefreshLBI()
      {
         string filepath = System.Reflection.Assembly.GetEntryAssembly().Location;
         // A new FileData object is assigned instead of changing the old one, so the content
         // change makes the template render again with the current settings.
         lbi.Content = new FileData(new Alphaleonis.Win32.Filesystem.FileInfo(filepath));
      }


      /// <summary>
      /// The constructor sets both sliders from the settings before the window is loaded, so
      /// only later changes are written.
      /// </summary>
      private void SliderSettingItemFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         if (!IsLoaded)
         {
            return;
         }
         // Both slider values are written whichever slider moved, so one handler can serve both.
         // The font size is rounded to a whole number, e.g. 12.6 is stored as 13; padding is
         // stored unrounded.
         Melratra.Properties.Settings.Default.ItemFontSize = (int)Math.Round(SliderSettingItemFontSize.Value);
         Melratra.Properties.Settings.Default.ListItemPadding = SliderItemBorder.Value;
         RefreshLBI();
     }

      private void ShowDatesToggle_Click(object sender, RoutedEventArgs e)
      {

      }

      /// <summary>
      /// The B button stands for the byte count. NumberOnly, which no button offers, shows as
      /// Variable; the stored value is not changed.
      /// </summary>
      private void SizeViewLoad()
      {
         switch (Melratra.Properties.Settings.Default.FileSizeFormat)
         {
            case FileSizeFormats.B: SizeKB.IsChecked = true; break;
            case FileSizeFormats.MB: SizeMB.IsChecked = true; break;
            default: Sizevar.IsChecked = true; break;
         }
      }

      private void SizeView_Click(object sender, RoutedEventArgs e)
      {
         if (SizeKB.IsChecked == true)
         {
            Melratra.Properties.Settings.Default.FileSizeFormat = FileSizeFormats.B;
         }
         else if (SizeMB.IsChecked == true)
         {
            Melratra.Properties.Settings.Default.FileSizeFormat = FileSizeFormats.MB;
         }
         else
         {
            // Radio buttons are checked in order and the first checked one wins; anything else,
            // including none checked, stores Var.
            Melratra.Properties.Settings.Default.FileSizeFormat = FileSizeFormats.Var;
         }

         RefreshLBI();
      }

      private void FileAgeLoad()
      {
         switch (Melratra.Properties.Settings.Default.FileAgeType)
         {
            case "days": FileAgeDays.IsChecked = true; break;
            case "var": FileAgeMixed.IsChecked = true; break;
            // An unknown or empty stored value shows as mixed, like "var", and the stored string
            // is left as it is.
            default: FileAgeMixed.IsChecked = true; break;
         }
      }

      private void FileAge_Click(object sender, RoutedEventArgs e)
      {

         if (FileAgeDays.IsChecked == true)
         {
            Melratra.Properties.Settings.Default.FileAgeType = "days";
         }
         else
         {
            // Only two strings are ever stored: "days" when that button is checked, "var"
            // otherwise.
            Melratra.Properties.Settings.Default.FileAgeType = "var";
         }

         RefreshLBI();

      }

      private void FolderColumnsOptionsLoad()
      {
         int FolderColumnsMode = Melratra.Properties.Settings.Default.FolderColumnsMode;

         switch (FolderColumnsMode)
         {
            case 0: FolderColumnsOpt0.IsChecked = true; break;
            case 1: FolderColumnsOpt1.IsChecked = true; break;
            case 2: FolderColumnsOpt2.IsChecked = true; break;
            // A mode outside 0 to 2 shows as option 0, without changing the stored mode.
            default: FolderColumnsOpt0.IsChecked = true; break;
         }

         FolderPanelWidthSlider.Value = Melratra.Properties.Settings.Default.ColumnsPanelWidth;

      }

      private void FolderPanelWidthSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
      {
         // The width is stored when a thumb drag ends, not on each intermediate value.
         Melratra.Properties.Settings.Default.ColumnsPanelWidth = FolderPanelWidthSlider.Value;
      }

      private void FolderColumnsOption_Click(object sender, RoutedEventArgs e)
      {
         // Option 2 checked gives 2, else option 1 checked gives 1, else 0.
         Melratra.Properties.Settings.Default.FolderColumnsMode = FolderColumnsOpt2.IsChecked == true ? 2 : FolderColumnsOpt1.IsChecked == true ? 1 : 0;
      }


      /// <summary>
      /// Paints AgeGradient as a vertical legend, with now at the top and about five years back at
      /// the bottom. Six stops at offsets 0 to 1 in steps of 0.2 take their colours from
      /// cHelper.ConvertToFileColor for now and for 1, 7, 30, 365 and 1800 days ago, with the same
      /// false argument for every stop.
      /// </summary>
      public void CreateFileAgeGradient()
      {
         LinearGradientBrush myBrush = new LinearGradientBrush();
         myBrush.StartPoint = new Point(0, 0);
         myBrush.EndPoint = new Point(0, 1);

         GradientStop gradStopNow = new GradientStop();
         // One reference time is read once so that all stops are measured from the same instant.
         DateTime dtRef = DateTime.Now;

         gradStopNow.Color = cHelper.ConvertToFileColor(dtRef, false);
         gradStopNow.Offset = 0;
         myBrush.GradientStops.Add(gradStopNow);

         GradientStop gradStop1 = new GradientStop();
         // Date truncates to midnight, so at 15:00 today this stop is 00:00 yesterday, 39 hours
         // back; the top stop alone keeps the time of day.
         gradStop1.Color = cHelper.ConvertToFileColor(dtRef.AddDays(-1).Date, false);
         gradStop1.Offset = 0.2;
         myBrush.GradientStops.Add(gradStop1);

         GradientStop gradStop2 = new GradientStop();
         gradStop2.Color = cHelper.ConvertToFileColor(dtRef.AddDays(-7).Date, false);
         gradStop2.Offset = 0.4;
         myBrush.GradientStops.Add(gradStop2);

         GradientStop gradStop3 = new GradientStop();
         gradStop3.Color = cHelper.ConvertToFileColor(dtRef.AddDays(-30).Date, false);
         gradStop3.Offset = 0.6;
         myBrush.GradientStops.Add(gradStop3);

         GradientStop gradStop4 = new GradientStop();
         gradStop4.Color = cHelper.ConvertToFileColor(dtRef.AddDays(-365).Date, false);
         gradStop4.Offset = 0.8;
         myBrush.GradientStops.Add(gradStop4);

         GradientStop gradStop5 = new GradientStop();
         gradStop5.Color = cHelper.ConvertToFileColor(dtRef.AddDays(-1800).Date, false);
         gradStop5.Offset = 1;
         myBrush.GradientStops.Add(gradStop5);

         AgeGradient.Fill = myBrush;
      }

      private void SliderSettingSaturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         // The binding writes the setting only after this event, so it is written here first.
         ((Slider)sender).GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty)?.UpdateSource();
         // Rebuilt so that the legend shows the new saturation right away.
         CreateFileAgeGradient();
      }


      /// <summary>
      /// Colour text boxes share this handler. Each box's Tag is used both as the application
      /// resource key for the brush and as the setting name.
      /// </summary>
      private void TextBox_KeyUp_1(object sender, KeyEventArgs e)
      {
         // Only Return commits; other keys leave the text uncommitted.
         if (e.Key != Key.Return)
         {
            return;
         }
         TextBox textBox = (TextBox)sender;
         string text = textBox.Text;

         if (String.IsNullOrWhiteSpace(text))
         {
            return;
         }

         // A leading # is added when missing, e.g. "FF8000" becomes "#FF8000"; a single character
         // is left unchanged.
         if (text.Length > 1 && (text.Substring(0, 1) != "#"))
         {
            text = "#" + text;
         }


         try
         {
            string keyToUpdate = textBox.Tag.ToString();
            // The conversion throws on text that is not a colour, and the empty catch then leaves
            // both the resource and the setting as they were.
            var brush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(text));
            // Replacing the resource entry updates every dynamic reference to that key at once.
            Application.Current.Resources[keyToUpdate] = brush;
            // The setting keeps the text the user typed, not the brush.
            Melratra.Properties.Settings.Default[keyToUpdate] = text;
         }
         catch
         {

         }
      }

      private void ColorTXT_Loaded(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;
         // The Tag must name an existing setting, because the box is filled from the setting of
         // that name.
         textBox.Text = Melratra.Properties.Settings.Default[textBox.Tag.ToString()].ToString();
      }

      private void ApplyBtn_Click(object sender, RoutedEventArgs e)
      {
         ApplyChanges();
      }

      private void ApplyChanges()
      {
         // Reloads the custom theme, applies the accent from the hex box, then saves all settings
         // to disk. Apply and window closing both come through here, so changes held in the
         // settings object are written either way.
         Themer.LoadThemeFromPath(Melratra.Properties.Settings.Default.CustomThemePath);
         TryUpdateKeyColor(KeyColorHex.Text);
         Melratra.Properties.Settings.Default.Save();
      }

      private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         ApplyChanges();
      }

      private void ThemesComboPopulate()
      {
         // Cleared first because it runs both on load and from CheckBox_Checked, and would
         // otherwise add duplicates.
         ThemesCombo.Items.Clear();

         string themesPath = "";

         try
         {
            string filepath = System.Reflection.Assembly.GetEntryAssembly().Location;
            // The Themes folder is looked for beside the executable. A missing folder shows a
            // message; an error while building the path returns silently.
            themesPath = Alphaleonis.Win32.Filesystem.Path.Combine(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(filepath), "Themes");
            if (!cHelperFiles.DirectoryExists(themesPath))
            {
               MessageBox.Show("There is no Themes folder");
               return;
            }

         }
         catch (Exception)
         {
            return;
         }

         try
         {
            // Each subfolder becomes a ThemeData named after the folder, with its thumbnail.png as
            // picture or null. Select is lazy, so folders are read and thumbnails loaded during
            // the foreach below.
            var directories = Alphaleonis.Win32.Filesystem.Directory.GetDirectories(themesPath).Select(dir => new ThemeData
            {
               ThemeName = new Alphaleonis.Win32.Filesystem.FileInfo(dir).Name,
               ThemePath = dir,
               Thumbnail = GetThemeThumbnailFromPath(System.IO.Path.Combine(dir, "thumbnail.png"))
            });

            foreach (var ddir in directories)
            {
               // The Scrollbar folder is never listed. Names containing "Acrylic" (case-sensitive
               // here) are listed only while UseAcrylic is on.
               if (ddir.ThemeName != "Scrollbar")
               {
                  if (!ddir.ThemeName.Contains("Acrylic") || Melratra.Properties.Settings.Default.UseAcrylic)
                  {
                     ThemesCombo.Items.Add(ddir);
                     // Selecting the stored theme raises ThemeChanged, which returns early because
                     // the name equals the stored one, so nothing is written.
                     if (ddir.ThemeName == Melratra.Properties.Settings.Default.ThemeName)
                     {
                        ThemesCombo.SelectedItem = ddir;
                     }
                  }
               }
            }
         }
         catch
         {
         }

      }


      /// <summary>
      /// Returns null when the file is missing or cannot be decoded, and the theme then has no
      /// thumbnail.
      /// </summary>
      private BitmapSource GetThemeThumbnailFromPath(string mypath)
      {

         string mystring = mypath;

         if (!cHelperFiles.FileExists(mystring))
         {
            return null;
         }

         try
         {
            BitmapImage bi = new BitmapImage();

            bi.BeginInit();
            bi.UriSource = new Uri(mypath);
            bi.EndInit();
            // Freeze makes the image read-only, so it can be shared by the combo items without
            // further change tracking.
            bi.Freeze();

            return bi;
         }
         catch
         {
            return null;
         }
      }

      private void ThemeChanged(object sender, SelectionChangedEventArgs e)
      {
         // The index is -1 while ThemesComboPopulate has the list cleared.
         if (ThemesCombo.SelectedIndex == -1)
         {
            return;
         }

         ThemeData dataServiceItem = (ThemeData)ThemesCombo.SelectedValue;

         if (dataServiceItem.ThemeName == Melratra.Properties.Settings.Default.ThemeName)
         {
            return;
         }

         // The theme named "Nortorn" switches the font to Consolas, but only when IsPro is set.
         if ((dataServiceItem.ThemeName == "Nortorn") && Melratra.Properties.Settings.Default.IsPro)
         {
            Melratra.Properties.Settings.Default.Font = "Consolas";
         }


         // Here "acrylic" is matched case-insensitively, and UseAcrylic follows the chosen theme
         // either way.
         if (dataServiceItem.ThemeName.ToLowerInvariant().Contains("acrylic"))
         { Melratra.Properties.Settings.Default.UseAcrylic = true; }
         else { Melratra.Properties.Settings.Default.UseAcrylic = false; }

         string currentTheme = dataServiceItem.ThemeName;
         Melratra.Properties.Settings.Default.ThemeName = currentTheme;

         // The theme is not applied here; only its name is stored and a notice is shown.
         ThemeChangeMessage.Visibility = System.Windows.Visibility.Visible;
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         // The theme list is filled after load, so folder reads and thumbnail decoding don't delay
         // the constructor.
         ThemesComboPopulate();

      }


      private void HistoryPathsClear_Click(object sender, RoutedEventArgs e)
      {
         Melratra.Properties.Settings.Default.Save();
      }

      private void RegistryFix3dsMaxBtn_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            string filepath = System.Reflection.Assembly.GetEntryAssembly().Location;
            // The parent of the executable path is its folder, so maxthumb.reg is expected beside
            // the executable and is handed to Process.Start by path.
            string regpath = Alphaleonis.Win32.Filesystem.Path.Combine(((Alphaleonis.Win32.Filesystem.Directory.GetParent(filepath)).ToString()), "maxthumb.reg");
            System.Diagnostics.Process.Start(regpath);
            // The notice appears only when the start did not throw; failures are ignored without a
            // message.
            RegistryFixMessage.Visibility = Visibility.Visible;
         }
         catch
         {
         }
      }


      private void RegistryFixPdfBtn_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            string filepath = System.Reflection.Assembly.GetEntryAssembly().Location;
            // Same steps as the other registry button, with pdfthumb.reg from the executable's
            // folder.
            string regpath = Alphaleonis.Win32.Filesystem.Path.Combine(((Alphaleonis.Win32.Filesystem.Directory.GetParent(filepath)).ToString()), "pdfthumb.reg");
            System.Diagnostics.Process.Start(regpath);
            RegistryFixMessage.Visibility = Visibility.Visible;
         }
         catch
         {
         }
      }



      private void UnlockClicked(object sender, MouseButtonEventArgs e)
      {

         OpenStoreOrLicensingWindow();
      }

      private void BtnGetPro_Click(object sender, RoutedEventArgs e)
      {
         OpenStoreOrLicensingWindow();
      }



      private void OpenStoreOrLicensingWindow()
      {

         // Store releases get the store window as a modal dialog owned by this one. Every other
         // release gets the licence window, shown modeless and without an owner.
         if ((MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree) ||
           (MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro))
         {
            WindowStore mystoreWindow = new WindowStore();
            mystoreWindow.Owner = this;
            mystoreWindow.ShowDialog();
            return;
         }

         WindowLicense mylicWindow = new WindowLicense();
         mylicWindow.Show();
      }

      private void TaskmasterModesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         ComboBox cb = (ComboBox)sender;
         ComboBoxItem cbi = (ComboBoxItem)cb.SelectedItem;
         // Items without a Tag are ignored, and tags outside the switch fall to the default, so
         // only the five listed modes are ever stored.
         if (cbi.Tag == null)
         {
            return;
         }

         string s = cbi.Tag.ToString();

         switch (s)
         {
            case "update": Melratra.Properties.Settings.Default.TaskmasterMode = "update"; break;
            case "overwrite": Melratra.Properties.Settings.Default.TaskmasterMode = "overwrite"; break;
            case "skip": Melratra.Properties.Settings.Default.TaskmasterMode = "skip"; break;
            case "rename": Melratra.Properties.Settings.Default.TaskmasterMode = "rename"; break;
            case "ask": Melratra.Properties.Settings.Default.TaskmasterMode = "ask"; break;
            default: break;
         }
      }

      /// <summary>
      /// The shortcut editor applies and saves the shortcuts itself when it closes.
      /// </summary>
      private void ShortcutEditorBtn_Click(object sender, RoutedEventArgs e)
      {
         var editor = new Melratra.Windows.WindowShortcutsEditor();
         editor.Owner = this;
         editor.ShowDialog();
      }

      private void RestoreOldSettingsBtn_Click(object sender, RoutedEventArgs e)
      {
         UpgradeSettingsWindow up = new UpgradeSettingsWindow();
         var result = up.ShowDialog();
         // Only a true dialog result shuts the application down; false or null leaves the window
         // open.
         if (result == true)
         {
            MessageBox.Show("Settings reloaded. Program will close. Run again to see all changes.");
            Application.Current.Shutdown();
         }
      }

      private void FontChooserBtn_Click(object sender, RoutedEventArgs e)
      {

         // The Windows Forms font dialog is used here; it returns the font's family name and point
         // size.
         System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
         try
         {
            var dlgResult = fd.ShowDialog();
            // Any result other than Cancel counts as accepted.
            if (dlgResult != System.Windows.Forms.DialogResult.Cancel)
            {
               Melratra.Properties.Settings.Default.Font = fd.Font.Name;
               FontChangeMessage.Visibility = System.Windows.Visibility.Visible;

               // A size of exactly 8 leaves ItemFontSize unchanged. Any other size is rounded half
               // to even, e.g. 10.5 gives 10 and 11.5 gives 12.
               if (fd.Font.Size != 8f)
               {
                  Melratra.Properties.Settings.Default.ItemFontSize = (int)Math.Round((double)fd.Font.Size);
               }

            }
         }
         catch
         {
            // Any exception raised while the dialog runs is reported with this one message.
            MessageBox.Show("Invalid Font - Only TrueType are supported");
         }
      }

      private void FontChooserDefaultBtn_Click(object sender, RoutedEventArgs e)
      {
         // Choosing the default or monospace font only stores the name and shows the change
         // notice, as the dialog does.
         Melratra.Properties.Settings.Default.Font = "Segoe UI";
         FontChangeMessage.Visibility = Visibility.Visible;
      }

      private void FontChooserMonospaceBtn_Click(object sender, RoutedEventArgs e)
      {
         Melratra.Properties.Settings.Default.Font = "Consolas";
         FontChangeMessage.Visibility = Visibility.Visible;
      }

      private void TThumbnailToggle_Click(object sender, RoutedEventArgs e)
      {

      }

      /// <summary>
      /// Lays the grid's children out in rows of COLUMS. Rows are Items.Count / 5 + 1, so 12
      /// colours give 3 rows and 10 colours also give 3, one of them empty. Columns are at most 5,
      /// fewer when there are fewer items. Definitions are added only when the grid has none, so a
      /// second Loaded adds no more.
      /// </summary>
      private void table_Loaded(object sender, RoutedEventArgs e)
      {
         if (sender is Grid gd)
         {
            if (gd.RowDefinitions.Count == 0)
            {
               for (int i = 0; i <= comboColors.Items.Count / COLUMS; i++)
               {
                  gd.RowDefinitions.Add(new RowDefinition());
               }
            }
            if (gd.ColumnDefinitions.Count == 0)
            {
               for (int i = 0; i < Math.Min(comboColors.Items.Count, COLUMS); i++)
               {
                  gd.ColumnDefinitions.Add(new ColumnDefinition());
               }
            }
            for (int i = 0; i < gd.Children.Count; i++)
            {
               // Child i goes to column i % 5 and row i / 5; e.g. child 7 lands in row 1, column
               // 2.
               Grid.SetColumn(gd.Children[i], i % COLUMS);
               Grid.SetRow(gd.Children[i], i / COLUMS);
            }
         }
      }

      private void comboColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         try
         {
            // Each item's text is "System.Windows.Media.Color Name". Substring(27) drops the
            // 26-character type name and the space, leaving the colour name, e.g. "Red".
            string selValue = comboColors.SelectedValue.ToString();
            var x = System.Windows.Media.ColorConverter.ConvertFromString(selValue.Substring(27));
            System.Windows.Media.Color selColor = (System.Windows.Media.Color)x;
            // The named colour becomes hex text in the box, then goes through the same path as
            // typed input; any failure is ignored.
            KeyColorHex.Text = "#" + cHelper.ColorToHexString(selColor);
            TryUpdateKeyColor(KeyColorHex.Text);
         }
         catch
         {
         }

      }

      /// <summary>
      /// Runs on every key press, so text that is not (yet) a colour is ignored. An empty text
      /// gives the default accent colour. The colour is applied and kept in AccentColor, which
      /// start-up applies again.
      /// </summary>
      private void TryUpdateKeyColor(string c)
      {
         if (String.IsNullOrWhiteSpace(c))
         {
            // An empty input uses the default value text declared for the AccentColor setting.
            c = (string)Melratra.Properties.Settings.Default.Properties["AccentColor"].DefaultValue;
         }
         else if (!c.StartsWith("#"))
         {
            // A missing # is added, e.g. "0078D7" becomes "#0078D7".
            c = "#" + c;
         }

         try
         {
            var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(c);
            ApplyAccentColor(color);
            Melratra.Properties.Settings.Default.AccentColor = color;
         }
         catch
         {
         }
      }

      private void KeyColorHex_KeyUp(object sender, KeyEventArgs e)
      {
         TryUpdateKeyColor(KeyColorHex.Text);
      }

      private void HelpOnFileAge_Click(object sender, RoutedEventArgs e)
      {
         WindowHelpFileAge mywin = new WindowHelpFileAge();
         mywin.Owner = this;
         mywin.ShowDialog();
      }

      private void ResetSettingsBtn_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // Without the settings file every setting reads its default, which closing then
            // saves. Reload throws when the user settings file cannot be parsed. The inner
            // exception names that file.
            Alphaleonis.Win32.Filesystem.File.Delete(SettingsManager.PortableSettingsFullPath);
            Melratra.Properties.Settings.Default.Reload();
         }
         catch (ConfigurationException cex)
         {
            string filename = ((ConfigurationErrorsException)cex.InnerException).Filename;

            if (MessageBox.Show("<ProgramName> has detected that your user settings file has become corrupted. This may be due to a crash or improper exiting of the program. <ProgramName> must reset your user settings in order to continue.\n\nClick Yes to reset your user settings and continue.\n\nClick No if you wish to attempt manual repair or to rescue information before proceeding.",
                                 "Corrupt user settings", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
            {
               // Yes deletes the corrupt file and reloads the defaults. No ends the process at
               // once, which skips Window_Closing, so nothing is saved.
               Alphaleonis.Win32.Filesystem.File.Delete(filename);
               Melratra.Properties.Settings.Default.Reload();
            }
            else
            {
               System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
         }
      }

      private void CheckBox_Checked(object sender, RoutedEventArgs e)
      {
         // Rebuilds the theme list so it matches the current settings.
         ThemesComboPopulate();
      }

      private void KeyFromSystem_Click(object sender, RoutedEventArgs e)
      {
         System.Windows.Media.Brush glasscolor = SystemParameters.WindowGlassBrush;
         // A solid brush's ToString gives "#AARRGGBB" text, which TryUpdateKeyColor parses with
         // the alpha channel kept.
         KeyColorHex.Text = glasscolor.ToString();
         TryUpdateKeyColor(KeyColorHex.Text);
      }

      private void SetAsDefaultFileManager_Click(object sender, RoutedEventArgs e)
      {
         if (MessageBox.Show("Modify registry values?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Stop) == MessageBoxResult.Yes)
         {
            try
            {
               // The shell puts the folder path in place of %1, so the program receives it after
               // the dash.
               string sname = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\WindowsApps\\melratra.exe -%1";

               Process proc = new Process();
               ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();
               // The runas verb with shell execute asks for elevation. A refused prompt makes
               // Start throw, and the failure message is shown.
               procStartInfo.Verb = "runas";
               procStartInfo.FileName = "cmd.exe";
               procStartInfo.RedirectStandardInput = false;
               procStartInfo.UseShellExecute = true;
               // The verb gets its label and its command, then becomes the folders' default verb.
               procStartInfo.Arguments = "/c Reg Add \"HKEY_CURRENT_USER\\Software\\Classes\\Directory\\shell\\melratra\" /ve /t REG_SZ /d \"Open in Melratra\" /f"
                  + " && Reg Add \"HKEY_CURRENT_USER\\Software\\Classes\\Directory\\shell\\melratra\\command\" /ve /t REG_SZ /d \"" + sname + "\" /f"
                  + " && Reg Add \"HKEY_CURRENT_USER\\Software\\Classes\\Directory\\shell\" /ve /t REG_SZ /d melratra /f";
               proc.StartInfo = procStartInfo;
               // Start doesn't wait, and the command's exit code is not checked.
               proc.Start();
            }
            catch (Exception)
            {

               MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_CMDFail"));
            }
         }
      }

      private void KeyResetColor_Click(object sender, RoutedEventArgs e)
      {
         // Empty text makes TryUpdateKeyColor fall back to the default accent colour.
         KeyColorHex.Text = "";
         TryUpdateKeyColor("");
      }

      private void BtnSoftwareRendering_Click(object sender, RoutedEventArgs e)
      {
         // Only a notice is shown; the choice itself is kept by whatever the button is bound to.
         SoftwareModeChangedMessage.Visibility = Visibility.Visible;
      }


      private void MetadataTextBox_KeyUp(object sender, KeyEventArgs e)
      {
         // Editing the metadata text only shows a notice.
         MetadataChangedMessage.Visibility = Visibility.Visible;
      }

      private void ThumbnailTextBox_KeyUp(object sender, KeyEventArgs e)
      {
         ThumbnailsBlacklistChangedMessage.Visibility = Visibility.Visible;
         // A thumbnail blacklist change also shows the restart label.
         ProgramRestartRequiredLabel.Visibility = Visibility.Visible;
      }

      private void FavoritesApply_Click(object sender, RoutedEventArgs e)
      {
      }

      private void FavoritesBackup_Click(object sender, RoutedEventArgs e)
      {
      }
      private void FavoritesRestore_Click(object sender, RoutedEventArgs e)
      {
         Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
         dlg.Filter = "Text file (*.txt)|*.txt";
         dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
         dlg.AddExtension = true;

         bool? result = dlg.ShowDialog();
      }

      private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // The width is held at 585 device-independent units, so any resize snaps back and only
         // the height changes. Setting Width raises this event again, which then finds 585 and
         // stops.
         if (ActualWidth != 585)
         {
            this.Width = 585;
         }

      }

      private void SetAsDefaultFileManager_Link_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // The help page is opened through Process.Start, and any failure is ignored.
            System.Diagnostics.Process.Start("https://support.example/default-file-manager");
         }
         catch
         {
         }
      }

    private void CheckBoxRestartRequired_Click(object sender, RoutedEventArgs e)
    {
      // Marks that a restart is needed and shows the label; this is never undone while the window
      // is open.
      RefreshRequired = true;
      ProgramRestartRequiredLabel.Visibility = Visibility.Visible;
    }
  }
}
