/*
 * Displays a file or folder name in a single TextBlock, abbreviated to the available width with
 * digit runs in bold, or, for .2do and .2dx files, the wrapped text of the file itself. Setting
 * LongFileName or LongFolderName derives FileName and requests a new measure. MeasureOverride then
 * shortens FileName through TrimToFit and GetTrimmedPath, which also set or clear a tooltip with
 * the full name, and rebuilds the inlines with Boldify. Once OpenAsToDo has loaded a file, isToDo
 * makes MeasureOverride report the TextBlock's own size instead.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melratra
{
    public class FileNameControl : UserControl
    {
        private readonly TextBlock textBlock;
		private bool isRestarted;
		private bool completed = true;
		/// <summary>
		/// True only after OpenAsToDo has loaded a to-do file; OnPathChanged clears it for other
		/// extensions.
		/// </summary>
		public  bool isToDo = false;

		public FileNameControl()
        {
            textBlock = new TextBlock();
			textBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
			TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);
			textBlock.FontFamily = new FontFamily("Segoe UI");
			AddChild(textBlock);
		}

        protected override Size MeasureOverride(Size constraint)
        {
			// Measuring the base content first keeps textBlock.DesiredSize current for the to-do
			// branch below.
			base.MeasureOverride(constraint);

			var trimmed = TrimToFit(FileName, constraint);
			// An empty name collapses the control to zero size, and it also keeps Boldify, which
			// reads the first character, from running on an empty string.
			if (trimmed.Item1.Length == 0) return new System.Windows.Size(0,0); 
			if(isToDo) 
			{
				if (textBlock.DesiredSize.Height<1) return new System.Windows.Size(0,0);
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
            // Widths are compared strictly here, but CanStringFit accepts an exact match. A name
            // exactly as wide as the constraint therefore goes to GetTrimmedPath, which returns it
            // unchanged and clears the tooltip.
            if (size.Width < constraint.Width) return new Tuple<string, Size>(path, size);

            path = GetTrimmedPath(constraint.Width, path);
            size = MeasureString(path);
			return new Tuple<string, Size>(path, size);
        }


        /// <summary>
        /// Uses the same typeface, ItemFontSize setting and display formatting as CanStringFit, so
        /// measured sizes and fit checks agree; the brush has no effect on size.
        /// </summary>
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
                typeof(string), typeof(FileNameControl), new UIPropertyMetadata("", OnFolderPathChanged));

        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var fileNameControl = (FileNameControl)o;
            // When the name part is blank, as for a path ending in a separator, the whole path is
            // shown. InvalidateMeasure is needed because FileName is a plain property that
            // triggers no layout.
            fileNameControl.FileName = Path.GetFileName(((FileNameControl)o).LongFolderName);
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
                typeof(string), typeof(FileNameControl), new UIPropertyMetadata("", OnPathChanged));

        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var fileNameControl = (FileNameControl)o;

            string extension =  Path.GetExtension(fileNameControl.LongFileName);
			string filename = Path.GetFileNameWithoutExtension(((FileNameControl)o).LongFileName);

			// The name without extension is preferred, then the extension alone, then the raw
			// value. For ".gitignore" the first is empty, so FileName becomes ".gitignore" and
			// Boldify later shows it in italics.
			if (!string.IsNullOrWhiteSpace(filename)) fileNameControl.FileName = filename;
			else if (!string.IsNullOrWhiteSpace(extension))
				fileNameControl.FileName = extension;
			else fileNameControl.FileName = fileNameControl.LongFileName;

			bool UseToDoList=false;

			// The match is case-sensitive, so only the lower-case extensions .2do and .2dx select
			// to-do mode.
			if(extension != null)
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

			// To-do files hand over to OpenAsToDo, whose loading finishes asynchronously. Any
			// other file resets to-do mode and single-line text before asking for a new measure.
			if(UseToDoList)  {
				fileNameControl.OpenAsToDo((extension == ".2dx") ? true : false);
				return;
			}else {
				fileNameControl.isToDo = false;
				fileNameControl.textBlock.TextWrapping = TextWrapping.NoWrap;
				fileNameControl.InvalidateMeasure();
			}

		}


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

		private void ShortenIt2(double width, string mytext)
		{
			Task.Factory.StartNew(() =>
			{
				string myString = null;
				while (myString == null)
				{
					myString = GetTrimmedPath(width, mytext);
				}
				this.Dispatcher.BeginInvoke((Action)(() =>
				{
					this.textBlock.Text = myString;
					Boldify(myString);
				}), System.Windows.Threading.DispatcherPriority.Background);

			}).ContinueWith(task =>
			{
				this.completed = true;
			});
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
		/// Returns mytext if it fits. Otherwise it splits the name into word-like parts and tries
		/// ever shorter abbreviations over three passes plus a final cut, returning the first
		/// result that fits.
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

			// Add a ? between upper and lower case letters.
			string text1 = Regex.Replace(mytext, @"([a-z])([A-Z])", "$1?$2");
			text1 = Regex.Replace(text1, @"([a-zA-Z])([0-9])", "$1?$2");
			text1 = Regex.Replace(text1, @"([0-9])([a-zA-Z])", "$1?$2");

			// Split the string at special characters.
			string[] parts = Regex.Split(text1, @"\?|( )|(?=\-)|(?=\.)|(_)|(,)|(\+)");
			// Spaces, underscores, commas and plus signs are captured as parts of their own, while
			// hyphens and dots open the following part. For "MyFile2020_v1" the parts are "My",
			// "File", "2020", "_", "v" and "1".
			string[] newParts = new string[parts.Length];
			string[] newParts2 = new string[parts.Length];

			for (int i = 0; i < parts.Length; i++)
			{
				
				// Digit runs are never shortened. Empty parts also land here, because isInteger
				// returns true for an empty string.
				if (isInteger(parts[i]))
				{
					newParts[i] = parts[i];
					newParts2[i] = parts[i];
					continue;
				}

				// "Documentation" becomes "Doc.." here and "D." below, and "-backup" becomes
				// "-bac.." and "-b.". A single non-space character is kept, and two-character
				// parts and spaces pass through unchanged.
				if (parts[i].Length > 5)
				{
					if (parts[i].Substring(0, 1) == "-") newParts[i] = parts[i].Substring(0, 4);
					else newParts[i] = parts[i].Substring(0, 3);
					newParts[i] += "..";
				}
				else newParts[i] = parts[i];

				if (parts[i].Length > 2)
				{
					if (parts[i].Substring(0, 1) == "-") newParts2[i] = parts[i].Substring(0, 2);
					else newParts2[i] = parts[i].Substring(0, 1);
					newParts2[i] += ".";
				}
				else if(parts[i].Length==1 && parts[i]!=" ") newParts2[i] = parts[i].Substring(0, 1);
				else newParts2[i] = parts[i];

			}

			int partslen = parts.Length;

			// Parts before index i stay in full and parts from i onward take the medium form, so
			// abbreviation starts at the end and spreads left until the result fits. The second
			// pass repeats this sweep with medium forms in front and short forms behind.
			for (int i = partslen; i >= 1; i--)
			{
				mynewText = "";
				for (int j = 1; j <= partslen; j++)
				{
					if (j < i) mynewText += parts[j - 1];
					else       mynewText += newParts[j - 1];
				}
				// Find out if the new string can fit.
				if (CanStringFit(mynewText, width) == true) return mynewText;
			}

			for (int i = partslen; i >= 1; i--)
			{
				mynewText = "";
				for (int j = 1; j <= partslen; j++)
				{
					if (j < i) mynewText += newParts[j - 1];
					else       mynewText += newParts2[j - 1];
				}
				// Find out if the new string can fit.
				if (CanStringFit(mynewText, width) == true) return mynewText;
			}

			for (int i = partslen; i >= 1; i--)
			{

				mynewText = "";
				for (int j = 1; j <= partslen; j++)
				{

					// Third pass: short forms throughout, and from i onward space parts are
					// dropped too, so at i equal to 1 the name is fully abbreviated with no
					// spaces.
					if (j < i) mynewText += newParts2[j - 1];
					else
					if (newParts[j-1]!=" ") mynewText += newParts2[j - 1];
				}
				// Find out if the new string can fit.
				if (CanStringFit(mynewText, width) == true) return mynewText;
			}


			// If all other options fail: cut off the first part of the filename, add ".." and 
			// decrease length by one until string fits.
			for (int i = mynewText.Length - 1; i >= 1; i--)
			{
				// The fully abbreviated string from the third pass loses characters from its end,
				// with ".." appended, until it fits. If even one character plus ".." is too wide,
				// that string is returned unshortened.
				if (CanStringFit(mynewText.Substring(0, i) + "..", width) == true)
				{ return mynewText.Substring(0, i) + ".."; }
			}
			return mynewText;
		}

		// This method will find out if string <str> can fit within width <w> in the textbox.
		public bool CanStringFit(string str, double w)
		{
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

		/// <summary>
		/// Rebuilds textBlock's inlines from the trimmed name. Digit runs are shown in bold at one
		/// unit below ItemFontSize, underscores as small spaces or underscores depending on
		/// CleanFilenames, and everything else as plain runs. fName must be non-empty, which
		/// MeasureOverride ensures.
		/// </summary>
		private void Boldify(string fName)
		{
			// Getting DefaultItemSize
			double currentSize = Melratra.Properties.Settings.Default.ItemFontSize;

			// A name starting with an underscore or dot is shown whole in italics, using the
			// untrimmed FileName rather than fName.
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

				string newFileName = "";
				// With CleanFilenames on, an underscore marks each lower-to-upper boundary.
				// "photoAlbum2021_final" is then shown as "photo Album", bold "2021", then "
				// final".
				if(Melratra.Properties.Settings.Default.CleanFilenames) newFileName = Regex.Replace(fName, @"([a-z])([A-Z])", "$1_$2"); else newFileName = fName;
				
				string szPattern = @"([A-Za-z]+)|([0-9]+)|([\-.,_ ])|(.)";
				MatchCollection dd = Regex.Matches(newFileName, szPattern);

				foreach (Match m in dd)
				{
					if (m.Length > 0)
					{
						if (m.Value[0] < '0' || m.Value[0] > '9')
						{
							if (m.Value == "_")
							{
								var mydisplay = ((Melratra.Properties.Settings.Default.CleanFilenames)
									? new Run(" ") 
									: new Run("_"));
								mydisplay.FontSize = 10;
								textBlock.Inlines.Add(mydisplay);
							}
							else if (m.Value == " ")
							{
								textBlock.Inlines.Add(new Run(m.Value));
							}
							else
							{
								textBlock.Inlines.Add(new Run(m.Value));
							}
						}

						else
						{
							Bold myBold = new Bold();
							myBold.FontSize = currentSize - 1;
							myBold.Inlines.Add(m.Value);
							textBlock.Inlines.Add(myBold);

						}
					}
				}

			}

		}

    }
}
