/*
 * Shows a file or folder name in a TextBlock, cut to the available width with digit runs in bold,
 * or the wrapped text of a .2do or .2dx file. Setting LongFileName or LongFolderName derives
 * FileName and requests a new measure. MeasureOverride shortens it through TrimToFit and
 * GetTrimmedPath, which also set or clear a tooltip with the full name, then rebuilds the text
 * with Boldify. Once OpenAsToDo has loaded a to-do file, isToDo makes MeasureOverride report the
 * TextBlock's own size.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melratra
{
	public class FileNameControl2 : UserControl
	{
		private readonly TextBlock textBlock;
		private bool isRestarted;
		private bool completed = true;
		public bool isToDo = false;

		public FileNameControl2()
		{
			textBlock = new TextBlock();
			textBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
			TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);
			textBlock.FontFamily = new FontFamily("Segoe UI");
			AddChild(textBlock);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			base.MeasureOverride(constraint);

			var trimmed = TrimToFit(FileName, constraint);
			// An empty name collapses the control and keeps Boldify, which reads the first
			// character, from running on an empty string.
			if (trimmed.Item1.Length == 0) return new System.Windows.Size(0, 0);
			if (isToDo)
			{
				if (textBlock.DesiredSize.Height < 1) return new System.Windows.Size(0, 0);
				System.Windows.Size newsize = new System.Windows.Size(textBlock.DesiredSize.Width, textBlock.DesiredSize.Height);
				return newsize;
			}
			Boldify(trimmed.Item1);
			return trimmed.Item2;
		}

		private Tuple<string, Size> TrimToFit(string path, Size constraint)
		{
			if (path == null) path = "";
			Size size = MeasureString(path);
			// A name exactly as wide as the constraint still goes to GetTrimmedPath, whose fit
			// check accepts an equal width and returns it unchanged.
			if (size.Width < constraint.Width) return new Tuple<string, Size>(path, size);

			path = GetTrimmedPath(constraint.Width, path);
			size = MeasureString(path);
			return new Tuple<string, Size>(path, size);
		}


		private Size MeasureString(string str)
		{
			// Getting DefaultItemSize
			double currentSize = Melratra.Properties.Settings.Default.ItemFontSize;
			var formattedText = new FormattedText(
				str,
				System.Globalization.CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				new Typeface("Segoe UI"),
				currentSize,
				Brushes.Red,
				null,
				TextFormattingMode.Display);

			return new Size(formattedText.Width, formattedText.Height);
		}

		public string LongFolderName
		{
			get => (string)GetValue(LongFolderNameProperty);
			set => SetValue(LongFolderNameProperty, value);
		}

		public static readonly DependencyProperty LongFolderNameProperty =
			DependencyProperty.Register("LongFolderName",
				typeof(string), typeof(FileNameControl2), new UIPropertyMetadata("", OnFolderPathChanged));

		private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			var fileNameControl = (FileNameControl2)o;
			// A blank name part, as for a path ending in a separator, falls back to the whole
			// path. InvalidateMeasure is needed because FileName triggers no layout itself.
			fileNameControl.FileName = Path.GetFileName(((FileNameControl2)o).LongFolderName);
			if (string.IsNullOrWhiteSpace(fileNameControl.FileName))
				fileNameControl.FileName = fileNameControl.LongFolderName;
			fileNameControl.InvalidateMeasure();
		}

		public string LongFileName
		{
			get => (string)GetValue(LongFileNameProperty);
			set => SetValue(LongFileNameProperty, value);
		}

		public string FileName { get; set; }
		public string ToDoContent { get; set; }

		public static readonly DependencyProperty LongFileNameProperty =
			DependencyProperty.Register("LongFileName",
				typeof(string), typeof(FileNameControl2), new UIPropertyMetadata("", OnPathChanged));

		private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			var fileNameControl = (FileNameControl2)o;

			string extension = Path.GetExtension(fileNameControl.LongFileName);
			string filename = Path.GetFileNameWithoutExtension(((FileNameControl2)o).LongFileName);

			// The name without extension is preferred, then the extension alone, then the raw
			// value.
			if (!string.IsNullOrWhiteSpace(filename)) fileNameControl.FileName = filename;
			else if (!string.IsNullOrWhiteSpace(extension))
				fileNameControl.FileName = extension;
			else fileNameControl.FileName = fileNameControl.LongFileName;

			bool UseToDoList = false;

			if (extension != null)
				switch (extension)
				{
					case ".2do":
					case ".2dx":
						UseToDoList = true;
						break;

					default:
						UseToDoList = false;
						break;

				}

			if (UseToDoList)
			{
				// True, for .2dx, selects the first of the two border brushes in OpenAsToDo.
				fileNameControl.OpenAsToDo((extension == ".2dx") ? true : false);
				return;
			}
			else {
				fileNameControl.isToDo = false;
				fileNameControl.textBlock.TextWrapping = TextWrapping.NoWrap;
				fileNameControl.InvalidateMeasure();
			}

		}


		/// <summary>
		/// Reads the whole file without blocking, shows it wrapped, and tints the found
		/// ListBoxItem's border. isToDo is set last, so any swallowed exception leaves it
		/// unchanged.
		/// </summary>
		public async void OpenAsToDo(bool ToDoX)
		{

			try
			{
				this.textBlock.TextWrapping = TextWrapping.Wrap;
				using (var sr = new System.IO.StreamReader(this.LongFileName))
				{
					string Content = await sr.ReadToEndAsync();
					ToDoContent = Content;
					textBlock.Text = ToDoContent;
				}
				var container = cHelper.FindAncestor<ListBoxItem>(this);
				if (ToDoX) container.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#ccd8d85b"));
				else container.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#ccfefe43"));

				isToDo = true;
			}
			catch { return; }
		}

		private void ToolTipEnable()
		{
			ToolTipService.SetToolTip(this, FileName);
		}

		private void ToolTipDisable()
		{
			ToolTipService.SetToolTip(this, null);
		}

		/// <summary>
		/// Drops one character at a time from the end until the text fits, then replaces the last
		/// two remaining characters with "..". If the width holds "Quarterly Re" of "Quarterly
		/// Report", the result is "Quarterly ..". With fewer than two characters left, only ".."
		/// remains.
		/// </summary>
		private string GetTrimmedPath(double width, string mytext)
		{
			if (mytext == "") return "";
			string mynewText = "";

			if (CanStringFit(mytext, width))
			{
				ToolTipDisable();
				return mytext;
			}
			else ToolTipEnable();

			while (CanStringFit(mytext, width) == false)
			{
				mytext = mytext.Substring(0, mytext.Length - 1);
			}
			mytext = mytext.Substring(0, Math.Max(0, mytext.Length - 2)) + "..";
			return mytext;
		}

		// This method will find out if string <str> can fit within width <w> in the textbox.
		public bool CanStringFit(string str, double w)
		{
			// A null string counts as fitting, and a width equal to w fits.
			if (str == null) return true;

			// Getting DefaultItemSize
			double currentSize = Melratra.Properties.Settings.Default.ItemFontSize;
			var formattedText = new FormattedText(
					str,
					System.Globalization.CultureInfo.CurrentCulture,
					FlowDirection.LeftToRight,
					new Typeface("Segoe UI"),
					currentSize,
					Brushes.Black,
					null,
					TextFormattingMode.Display);

			if (formattedText.Width > w)
			{
				return false;
			}
			return true;
		}

		private bool isInteger(string str)
		{
			foreach (char c in str)
			{
				if (c < '0' || c > '9') return false;
			}
			return true;
		}

		private void Boldify(string fName)
		{
			// Getting DefaultItemSize
			double currentSize = Melratra.Properties.Settings.Default.ItemFontSize;

			// A name starting with an underscore or dot is shown whole in italics, using the
			// untrimmed FileName.
			if (fName.Substring(0, 1) == "_" || fName.Substring(0, 1) == ".")
			{
				textBlock.Text = "";
				var x = new Italic(); // This will add an italic effect.
				x.Inlines.Add(FileName);
				textBlock.Inlines.Add(x);
				return;
			}

			textBlock.Text = "";
			if (fName != null)
			{
				TextBlock myTextBlock = new TextBlock();
				// The captured digit group keeps digit runs as parts. "Report2021v2" gives
				// "Report", "2021", "v", "2" and a trailing empty string, which is skipped below.
				string[] parts = Regex.Split(fName, @"([0-9]+)");
				foreach (string part in parts) {
					if (!string.IsNullOrEmpty(part)) {
						// Parts that parse as a long are bold at one unit below ItemFontSize; a
						// digit run too long for a long stays plain.
						long number = 0; bool res = long.TryParse(part, out number);
                        if (res==true)
						{
							Bold myBold = new Bold();
							myBold.FontSize = currentSize - 1;
							myBold.Inlines.Add(part);
							myTextBlock.Inlines.Add(myBold);
						}
						else {
							myTextBlock.Inlines.Add(new Run(part));
						}
					}
				}
				// All runs sit in a nested TextBlock added to textBlock as a single inline.
				textBlock.Inlines.Add(myTextBlock);
			}
		}

	}
}
