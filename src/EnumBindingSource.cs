using System;
using System.Windows;
using System.Windows.Markup;

namespace Melratra
{
	/// <summary>
	/// XAML markup extension that returns every value of an enum, for example as an ItemsSource. A
	/// Nullable&lt;enum&gt; type is also accepted.
	/// </summary>
	public class EnumBindingSourceExtension : MarkupExtension
	{
		private System.Type _enumType;

		public Type EnumType
		{
			get
				=> _enumType;

			// Setting the same type again does nothing. Null is allowed here but makes
			// ProvideValue throw.
			set
			{
				if (value != this._enumType)
				{
					if (null != value)
					{
						var enumType = Nullable.GetUnderlyingType(value) ?? value;

						if (!enumType.IsEnum)
							throw new ArgumentException("Type must be for an Enum.");
					}

					this._enumType = value;
				}
			}
		}

		public EnumBindingSourceExtension()
		{ }

		public EnumBindingSourceExtension(System.Type enumType)
			=> this.EnumType = enumType;

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (null == _enumType)
				throw new InvalidOperationException("The EnumType must be specified.");

			var actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
			var enumValues = Enum.GetValues(actualEnumType);

			// A nullable enum gets an extra first slot. The array is typed as the enum and cannot
			// hold null, so slot 0 keeps the value 0. For enum E { A = 1, B = 2 } the result is
			// [0, A, B].
			if (actualEnumType != _enumType)
			{
				var tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
				enumValues.CopyTo(tempArray, 1);
				return tempArray;
			}

			return enumValues;
		}
	}

	#region Microsoft Natural Sort Comparer

	/// <summary>
	/// Compares strings the way Windows Explorer sorts names, using StrCmpLogicalW.
	/// </summary>
	internal sealed class NaturalStringComparer : System.Collections.Generic.IComparer<string>
	{
		/// <summary>
		/// StrCmpLogicalW compares runs of digits by numeric value and ignores case, so "file2"
		/// sorts before "file10".
		/// </summary>
		public int Compare(string a, string b)
		{
			int result = SafeNativeMethods.StrCmpLogicalW(a, b);
			return result;
		}
	}

	/// <summary>
	/// String Comparer optimized for downward file sorting
	/// </summary>
	internal class NaturalStringComparerFilesByName : System.Collections.IComparer
	{
		private readonly int modifier = 1;

		public NaturalStringComparerFilesByName
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// An argument that is not FileFolderData, null included, sorts after one that is.
		/// </summary>
		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			int result = SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt);

			return result * modifier;
		}
	}

	/// <summary>
	/// Compares files by File Name
	/// </summary>
	public class NaturalStringComparerFilesByNameGrouped : System.Collections.IComparer
	{
		public NaturalStringComparerFilesByNameGrouped() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesByNameGrouped
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// Folders always come before files in either direction. descending reverses the order only
		/// within each group.
		/// </summary>
		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			bool folders1 = f1.IsFolder;
			bool folders2 = f2.IsFolder;

			if (folders1 && folders2)
				return SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt) * modifier;

			if (folders1 || folders2)
			{
				if (folders1)
					// Folder 1 is greater than file so it appears at the beginning
					return -1;
				else
					// File 1 is smaller than folder 2 so it appears before
					return 1;
			}

			int result = SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt);
			return result * modifier;
		}
	}

	/// <summary>
	/// Compares files by File Size
	/// </summary>
	public class NaturalStringComparerFilesBySizeGrouped : System.Collections.IComparer
	{
		public NaturalStringComparerFilesBySizeGrouped() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesBySizeGrouped
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// Folders are ordered by name and always ascending. Only files follow the descending flag,
		/// ordered by size in bytes.
		/// </summary>
		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			if (f1.IsFolder && f2.IsFolder)
				return SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt);
			else if (f1.IsFolder || f2.IsFolder)
			{
				if (f1.IsFolder)
					// Folder 1 is greater than file so it appears at the beginning
					return -1;
				else
					// File 1 is smaller than folder 2 so it appears before
					return 1;
			}
			return (f1.FileSizeLong).CompareTo(f2.FileSizeLong) * modifier;
		}
	}

	/// <summary>
	/// Compares files by File Type
	/// </summary>
	public class NaturalStringComparerFilesType : System.Collections.IComparer
	{
		public NaturalStringComparerFilesType() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesType
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// Groups by FileType. Within one type, names are compared ascending whatever the
		/// direction.
		/// </summary>
		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			if (f1.FileType != f2.FileType)
			{
				return SafeNativeMethods.StrCmpLogicalW(f1.FileType, f2.FileType) * modifier;
			}
			else
			{
				return SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt ?? "", f2.FileNameWithExt ?? "");
			}
		}
	}

	/// <summary>
	/// Compares files by File Date
	/// </summary>
	public class NaturalStringComparerFilesByDateGrouped : System.Collections.IComparer
	{
		public NaturalStringComparerFilesByDateGrouped() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesByDateGrouped
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// Folders sort first by ascending name. Files sort by FileDate, reversed when descending.
		/// </summary>
		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			if (f1.IsFolder && f2.IsFolder)
			{
				var value = SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt);
				return value;
			}
			else if (f1.IsFolder || f2.IsFolder)
			{
				if (f1.IsFolder)
					// Folder 1 is greater than file so it appears at the beginning
					return -1;
				else
					// File 1 is smaller than folder 2 so it appears before
					return 1;
			}
			return DateTime.Compare(f1.FileDate, f2.FileDate) * modifier;
		}
	}

	/// <summary>
	/// Compares files by File Date, and folders by name in asc order
	/// </summary>
	public class NaturalStringComparerFilesByDateGroupedFolderByName : System.Collections.IComparer
	{
		public NaturalStringComparerFilesByDateGroupedFolderByName() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesByDateGroupedFolderByName
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;
			if (f1.IsFolder && f2.IsFolder)
				return SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt);
			if (f1.IsFolder && !f2.IsFolder)
				return -1;
			if (!f1.IsFolder && f2.IsFolder)
				return 1;
			return DateTime.Compare(f1.FileDate, f2.FileDate) * modifier;
		}
	}

	/// <summary>
	/// Compares files by creation date, and folders by name in asc order
	/// </summary>
	public class NaturalStringComparerFilesByDateCREATEDGroupedFolderByName : System.Collections.IComparer
	{
		public NaturalStringComparerFilesByDateCREATEDGroupedFolderByName() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesByDateCREATEDGroupedFolderByName
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;
			if (f1.IsFolder && f2.IsFolder)
			{
				var value = SafeNativeMethods.StrCmpLogicalW(f1.FileNameWithExt, f2.FileNameWithExt);
				return value;
			}
			else if (f1.IsFolder && !f2.IsFolder)
				// Folder 1 is greater than file so it appears at the beginning
				return -1;
			else if (!f1.IsFolder && f2.IsFolder)
				// File 1 is smaller than folder 2 so it appears before
				return 1;

			return DateTime.Compare(f1.FileDateCreated, f2.FileDateCreated) * modifier;
		}
	}

	/// <summary>
	/// Compares folders and files by File Date, folders first
	/// </summary>
	public class NaturalStringComparerFilesByDateGrouped2 : System.Collections.IComparer
	{
		public NaturalStringComparerFilesByDateGrouped2() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesByDateGrouped2
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// Unlike the FolderByName comparers, this one orders folders by date too, in the chosen
		/// direction.
		/// </summary>
		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			if (f1.IsFolder && f2.IsFolder)
				return DateTime.Compare(f1.FileDate, f2.FileDate) * modifier;
			if (f1.IsFolder && !f2.IsFolder)
				return -1;
			if (!f1.IsFolder && f2.IsFolder)
				return 1;

			return DateTime.Compare(f1.FileDate, f2.FileDate) * modifier;
		}
	}

	/// <summary>
	/// Compares folders and files by creation date, folders first
	/// </summary>
	public class NaturalStringComparerFilesByDateCREATEDGrouped2 : System.Collections.IComparer
	{
		public NaturalStringComparerFilesByDateCREATEDGrouped2() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFilesByDateCREATEDGrouped2
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not FileFolderData f1) return 1;
			if (b is not FileFolderData f2) return -1;

			if (f1.IsFolder && f2.IsFolder)
				return DateTime.Compare(f1.FileDateCreated, f2.FileDateCreated) * modifier;
			if (f1.IsFolder && !f2.IsFolder)
				return -1;
			if (!f1.IsFolder && f2.IsFolder)
				return 1;

			return DateTime.Compare(f1.FileDateCreated, f2.FileDateCreated) * modifier;
		}
	}


	/// <summary>
	/// Compares Dates of Folders
	/// </summary>
	public class NaturalStringComparerFoldersByDate : System.Collections.IComparer
	{
		public NaturalStringComparerFoldersByDate() : this(false) { }

		private readonly int modifier = 1;

		public NaturalStringComparerFoldersByDate
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		/// <summary>
		/// Both arguments must be FolderData. Unlike the FileFolderData comparers, this one has no
		/// type check.
		/// </summary>
		public int Compare(object a, object b)
		{
			DateTime date1 = (a as FolderData).FileDate;
			DateTime date2 = (b as FolderData).FileDate;

			return DateTime.Compare(date1, date2) * modifier;
		}
	}

	/// <summary>
	/// Natural string comparer that always returns 0;
	/// </summary>
	public class NaturalStringComparerEmpty : System.Collections.IComparer
	{
		public NaturalStringComparerEmpty() : this(false) { }

		/// <summary>
		/// descending has no effect, because every pair compares equal.
		/// </summary>
		public NaturalStringComparerEmpty
		(
			bool descending
		)
		{
			return;
		}
		public int Compare(object a, object b)
		{
			return 0;
		}
	}

	/// <summary>
	/// Natural string comparer for drives
	/// </summary>
	public class StringComparerDrivesGrouped : System.Collections.IComparer
	{
		public StringComparerDrivesGrouped() : this(false) { }

		private readonly int modifier = 1;

		public StringComparerDrivesGrouped
		(
			bool descending
		)
		{
			if (descending)
				modifier = -1;
		}

		public int Compare(object a, object b)
		{
			// return if object is null
			if (a is not DriveData d1) return 1;
			if (b is not DriveData d2) return -1;

			// DriveLetter is compared naturally, so drives follow their letter order.
			return SafeNativeMethods.StrCmpLogicalW(d1.DriveLetter, d2.DriveLetter) * modifier;
		}
	}
	#endregion
}
