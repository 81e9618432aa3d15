/*
 * Applies a named theme. ThemeChange resolves the name, sets ModernWpf's light or dark base and
 * loads the theme folder's XAML files through LoadKeysFromXaml. On success it recomputes
 * accent-derived brushes, saves the name, reloads folder icons and raises ThemeChanged.
 * LoadKeysFromXaml clears a few application-level override keys and swaps the theme dictionary at
 * a fixed position in the merged dictionaries; it may also switch the base or accent based on
 * markers and keys inside the files. UpdateKeyColor and UpdateImportantBrush derive brushes from
 * the current accent, so they run after the theme is loaded. LoadThemeFromPath copies a single
 * file's keys straight into application resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using ModernWpf;

namespace Melratra
{
	public static class Themer
	{
		public static event EventHandler<EventArgs> ThemeChanged;
		/// <summary>
		/// A blank argument falls back to the saved setting, and the acrylic names map to their
		/// plain variants; for example, "DarkAcrylic" becomes "Dark".
		/// </summary>
		public static void ThemeChange(string themename = "")
		{
			if (string.IsNullOrWhiteSpace(themename))
				themename = Properties.Settings.Default.ThemeName;

			if (themename == "LightAcrylic")
				themename = "Light";
			if (themename == "DarkAcrylic")
				themename = "Dark";

			// The name is blank here only when the setting is blank too; "Light" is then written
			// back to the setting as well.
			if (string.IsNullOrWhiteSpace(themename))
				themename = Properties.Settings.Default.ThemeName = "Light";


			// The base is chosen by case-insensitive substring match. "Nortorn" contains "norto",
			// so it gets the dark base. A theme file may still switch the base later, inside
			// LoadKeysFromXaml.
			if (themename.ToLowerInvariant().Contains("dark") ||
				themename.ToLowerInvariant().Contains("norto") ||
				themename.ToLowerInvariant().Contains("nord"))
			{
				ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
			}
			else
			{
				ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
			}

			// When these theme folders are absent from the themes directory, the name is swapped
			// for another theme name before loading.
			if ((themename == "LightRoundedFlat" && !Directory.Exists(Path.Combine(ResourcesHelper.GetThemesDir(), "LightRoundedFlat")))
				|| (themename == "LightRounded" && !Directory.Exists(Path.Combine(ResourcesHelper.GetThemesDir(), "LightRounded"))))
				themename = "MinimalWhite";

			if ((themename == "Nortorn" && !Directory.Exists(Path.Combine(ResourcesHelper.GetThemesDir(), "Nortorn"))))
				themename = "Dark";

			bool lt = LoadKeysFromXaml(themename);
			// If the requested theme fails, the plain Dark or Light theme matching the current
			// base is tried. If that also fails, nothing below runs and no event is raised.
			if (!lt)
			{
				if (ThemeManager.Current.ApplicationTheme == ApplicationTheme.Dark)
				{
					lt = LoadKeysFromXaml("Dark");
				}
				else
				{
					lt = LoadKeysFromXaml("Light");
				}
			}
			if (lt)
			{
				UpdateKeyColor();

				// Saves the resolved name; for example, "Dark" is saved for a requested
				// "DarkAcrylic".
				Properties.Settings.Default.ThemeName = themename;

				// while we reload the theme we have to update those colors
				MainSettings.Instance.UpdateColors();

				// Icon failures are logged and reported to telemetry, but they do not stop the
				// theme change or the ThemeChanged event.
				try
				{
					IconsManager.ResetAndPopulateAllIconsFromTheme(Properties.Settings.Default.FolderIconsTheme);
				}
				catch (Exception ex)
				{
					MyEventAggregator.LogError2("Error loading icons. " + Extensions.TrimException(ex), "");
					Serilog.Log.Error("Error loading icons. " + Extensions.TrimException(ex));
					Telemetry.TrackException(ex);
				}

				// remove drop shadow. not sure why this line is even needed
				Application.Current.Resources[SystemParameters.DropShadowKey] = false;


				// Raised with a null sender and null args, so handlers cannot read either.
				ThemeChanged?.Invoke(null, null);
			}
		}

		/// <summary>
		/// Returns false when a listed file no longer exists, or when listing, parsing or merging
		/// throws. A missing theme folder makes Directory.GetFiles throw, which shows the message
		/// box and returns false. The name "Scrollbar" skips both the key clearing and the accent
		/// handling.
		/// </summary>
		public static bool LoadKeysFromXaml(string themename)
		{
			string themesDir = ResourcesHelper.GetThemesDir();
			// for some reason we need to remove these resources before applying a new theme
			if (themename != "Scrollbar")
			{
				// WPF resolves keys in the application's own dictionary before its merged
				// dictionaries, so leftover top-level values would hide those from the new theme
				// dictionary.
				if (Application.Current.Resources.Contains("AccentBrushForced"))
				{
					Application.Current.Resources.Remove("AccentBrushForced");
				}

				if (Application.Current.Resources.Contains("SystemControlHighlightListLowBrush"))
					Application.Current.Resources.Remove("SystemControlHighlightListLowBrush");

				if (Application.Current.Resources.Contains("SystemControlHighlightListAccentMediumBrush"))
					Application.Current.Resources.Remove("SystemControlHighlightListAccentMediumBrush");

				if (Application.Current.Resources.Contains("SystemControlHighlightListAccentLowBrush"))
					Application.Current.Resources.Remove("SystemControlHighlightListAccentLowBrush");

				if (Application.Current.Resources.Contains("IconButtonBackgroundBrush"))
					Application.Current.Resources.Remove("IconButtonBackgroundBrush");
			}

			bool createIconButtonBackgroundBrush = false;
			try
			{
				string themeFolderPath = Path.Combine(themesDir, themename);
				string[] files = Directory.GetFiles(themeFolderPath, "*.xaml");
				foreach (var file in files)
				{
					if (!cHelperFiles.FileExists(file))
					{
						MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileNotFound, file);
						return false;
					}

					var stopwatch = new System.Diagnostics.Stopwatch();
					stopwatch.Start();

					try
					{
						// The file is first read as plain text, opened with FileShare.ReadWrite,
						// only to check for markers. Failures here go to telemetry, and loading
						// continues with the parse below.
						using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							using (var sr = new StreamReader(fs))
							{
								string allText = sr.ReadToEnd();
								// A "Dark base" or "Light base" marker in the text overrides the
								// base picked from the theme name.
								if (allText.Contains("Dark base"))
								{
									if (ThemeManager.Current.ApplicationTheme != ApplicationTheme.Dark)
									{
										ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
									}
								}
								else if (allText.Contains("Light base"))
								{
									if (ThemeManager.Current.ApplicationTheme != ApplicationTheme.Light)
									{
										ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
									}
								}

								// Once any file lacks this key, the flag stays set for all
								// remaining files.
								if (!allText.Contains("IconButtonBackgroundBrush"))
								{
									createIconButtonBackgroundBrush = true;
								}
							}
						}
					}
					catch (Exception ex)
					{
						Telemetry.TrackException(ex);
					}

					{
						var xmlReader = XmlReader.Create(file);
						ResourceDictionary rd = (ResourceDictionary)XamlReader.Load(xmlReader);

						// The first 12 merged dictionaries are kept, or 13 when ScrollbarType is
						// nonzero, and everything after them is removed before the new dictionary
						// is appended. Because this trim runs per file, each pass also drops the
						// dictionaries added by earlier passes in the same call.
						int firstIndex = 12;
						if (Properties.Settings.Default.ScrollbarType != 0)
							firstIndex++;

						while (Application.Current.Resources.MergedDictionaries.Count > firstIndex)
							Application.Current.Resources.MergedDictionaries.RemoveAt(firstIndex);

						Application.Current.Resources.MergedDictionaries.Add(rd);
					}

					if (createIconButtonBackgroundBrush)
					{
						// Copies the current ButtonBackgroundBrush value into a top-level key, so
						// lookups of IconButtonBackgroundBrush still resolve.
						AddOrUpdateResource(Application.Current.Resources, "IconButtonBackgroundBrush", Application.Current.Resources["ButtonBackgroundBrush"]);
					}
				}

				if (themename != "Scrollbar")
				{
					if (Application.Current.Resources.Contains("AccentBrushForced"))
					{
						// The forced accent is taken through its string form, parsed as a color
						// and assigned as ModernWpf's accent color.
						object obj = Application.Current.Resources["AccentBrushForced"];
						var col = (System.Windows.Media.Color)ColorConverter.ConvertFromString(obj.ToString());
						ThemeManager.Current.AccentColor = col;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Loading of the custom theme has failed, a default theme has been loaded. " + Environment.NewLine +
				"Check for updated theme keys and syntax errors in your theme. The actual error message may help you with the faulty line: " + Environment.NewLine +
				ex.Message + Environment.NewLine + Extensions.TrimException(ex.InnerException) + Environment.NewLine +
				"Press Ctrl+Shift+F5 once fixed to reload the custom theme.");

				MyEventAggregator.LogError2(Properties.Resources.MSG_E_ThemeLoadingFailed, Extensions.TrimException(ex));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Always refreshes TextImportantBrush. Only for the light base does it also rebuild the
		/// list highlight brush, blending white and the accent channels with factor 0.4 at alpha
		/// 204, which is 80% opacity. Errors, including a null accent, go to telemetry before the
		/// removal runs, so the old brush stays.
		/// </summary>
		public static void UpdateKeyColor()
		{
			UpdateImportantBrush();

			if (ThemeManager.Current.ApplicationTheme == ApplicationTheme.Light)
			{
				try
				{
					Color accentColor = (Color)ThemeManager.Current.AccentColor;
					Color backgroundThemeColor = Colors.White;
					double accentColorBlend = 0.4;

					var opt = Color.FromArgb(
						204,
						cHelper.ColorBlend(backgroundThemeColor.R, accentColor.R, accentColorBlend),
						cHelper.ColorBlend(backgroundThemeColor.G, accentColor.G, accentColorBlend),
						cHelper.ColorBlend(backgroundThemeColor.B, accentColor.B, accentColorBlend));

					if (Application.Current.Resources.Contains("SystemControlHighlightListAccentLowBrush"))
						Application.Current.Resources.Remove("SystemControlHighlightListAccentLowBrush");
					Application.Current.Resources.Add("SystemControlHighlightListAccentLowBrush", new SolidColorBrush(opt));
				}
				catch (Exception ex)
				{
					Telemetry.TrackException(ex);
				}
			}
		}

		private static void UpdateImportantBrush()
		{
			try
			{
				// Value throws when no accent is set; the catch then leaves the existing brush in
				// place.
				var accentColor = ThemeManager.Current.AccentColor.Value;
				// The light base blends the accent with black at 0.4, and the dark base blends it
				// with white at 0.2, fully opaque. The same color is stored in both application
				// resources and MainSettings.
				var backgroundThemeColor = ThemeManager.Current.ApplicationTheme == ApplicationTheme.Light ? Colors.Black : Colors.White;
				double accentColorBlend = ThemeManager.Current.ApplicationTheme == ApplicationTheme.Light ? 0.4 : 0.2;

				var opt = Color.FromArgb(
						255,
						cHelper.ColorBlend(backgroundThemeColor.R, accentColor.R, accentColorBlend),
						cHelper.ColorBlend(backgroundThemeColor.G, accentColor.G, accentColorBlend),
						cHelper.ColorBlend(backgroundThemeColor.B, accentColor.B, accentColorBlend));

				if (Application.Current.Resources.Contains("TextImportantBrush"))
					Application.Current.Resources.Remove("TextImportantBrush");
				Application.Current.Resources.Add("TextImportantBrush", new SolidColorBrush(opt));
				MainSettings.Instance.TextImportantBrush = new SolidColorBrush(opt);
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
		}

		private static void AddOrUpdateResource(ResourceDictionary dict, string key, object value)
		{
			if (dict.Contains(key))
				dict[key] = value;
			else
				dict.Add(key, value);
		}
			
		public static void UpdateWindowColors()
		{
			// The tab brush is replaced only when desktop glass composition is on and UsesColor is
			// true; otherwise it keeps its theme value.
			bool glassEnabled = SystemParameters.IsGlassEnabled && UsesColor;

			if (glassEnabled)
			{
				Application.Current.Resources["TabInactiveBackgroundBrush"] = SystemParameters.WindowGlassBrush;
			}
		}
		
		/// <summary>
		/// True only when the DWM ColorPrevalence value reads "1". A missing value yields the "0"
		/// default. A missing key makes GetValue return null, whose ToString throws and is caught,
		/// so both cases give false.
		/// </summary>
		public static bool UsesColor
		{
			get
			{
				try
				{
					string result = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\DWM", "ColorPrevalence", "0").ToString();
					return result.Equals("1");
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Copies each top-level entry of the parsed dictionary into application resources,
		/// overwriting any matching keys; entries in its merged dictionaries are not enumerated. A
		/// blank path, a missing file or any parse error returns false, and parse errors are not
		/// logged.
		/// </summary>
		public static bool LoadThemeFromPath(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return false;
			}

			try
			{
				if (!cHelperFiles.FileExists(path))
				{
					MyEventAggregator.LogError2(Properties.Resources.MSG_E_ThemeFileNotFound, path);
					return false;
				}

				var reader = new StreamReader(path);
				var dictionary = (ResourceDictionary)XamlReader.Load(reader.BaseStream);
				foreach (DictionaryEntry rd in dictionary)
				{
					Application.Current.Resources[rd.Key] = rd.Value;
				}
				return true;
			}
			catch (Exception)
			{
			}

			return false;
		}
	}
}
