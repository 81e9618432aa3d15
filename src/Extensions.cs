using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melratra
{
	static class Extensions
	{
		// https://stackoverflow.com/a/13269597/4599188
		public static ListBoxItem GetItemAt(this ListBox listBox, Point clientRelativePosition)
		{
			// position is in listBox coordinates. The loop walks up from the hit visual to the
			// nearest ListBoxItem and returns null when the hit is outside any item.
			var position = VisualTreeHelper.HitTest(listBox, clientRelativePosition);
			if (position == null) return null;
			var container = position.VisualHit;
			while (container != null)
			{
				if (container is ListBoxItem) break;
				container = VisualTreeHelper.GetParent(container);
			}
			if (container == null) return null;
			return (ListBoxItem)container;
		}

		/// <summary>
		/// True only when every bit of flag is set: (ReadOnly|Hidden).IsSet(Hidden) is true, but
		/// IsSet(Hidden|System) is false. A zero flag is always true.
		/// </summary>
		public static bool IsSet(this FileAttributes self, FileAttributes flag) => (self & flag) == flag;
		public static bool IsSet(this FileAttributesEx self, FileAttributesEx flag) => (self & flag) == flag;

		#region Arrays, lists and dictionaries


		// https://stackoverflow.com/a/13262576/4599188
		private static Random rng = new Random();

		/// <summary>
		/// Fisher–Yates in place: position n swaps with a random index in 0..n. Lists of 0 or 1
		/// items are left unchanged.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			int n = list.Count;
			while (n > 1)
			{
				n--;
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		public static DateTime ToDateTime(this System.Runtime.InteropServices.ComTypes.FILETIME time)
		{
			try
			{
				ulong high = (ulong)time.dwHighDateTime;
				// low goes through uint so a negative low word is not sign-extended into the high
				// half.
				uint low = (uint)time.dwLowDateTime;
				long fileTime = (long)((high << 32) + low);
				return DateTime.FromFileTimeUtc(fileTime);
			}
			catch
			{
				// Values that FromFileTimeUtc rejects, such as a negative combined value, give
				// this fixed fallback instead of an exception.
				return DateTime.FromFileTimeUtc(4294967295L);
			}
		}

		/// <summary>
		/// Renames the key from.
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dic">The dic.</param>
		/// <param name="fromKey">From key.</param>
		/// <param name="toKey">To key.</param>
		public static void RenameKey<TKey, TValue>(
			this IDictionary<TKey, TValue> dic,
			TKey fromKey,
			TKey toKey)
		{
			// A missing fromKey is a no-op, and an existing toKey is overwritten.
			if (!dic.ContainsKey(fromKey))
				return;

			TValue value = dic[fromKey];
			dic.Remove(fromKey);
			dic[toKey] = value;
		}

		/// <summary>
		/// Dumps to string.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="toSerialize">To serialize.</param>
		/// <returns></returns>
		public static string SerializeObject<T>(this T toSerialize)
		{
			// Uses the runtime type, so a derived instance serializes with its own members. A null
			// argument throws on GetType.
			System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(toSerialize.GetType());
			using (System.IO.StringWriter textWriter = new System.IO.StringWriter())
			{
				xmlSerializer.Serialize(textWriter, toSerialize);
				return textWriter.ToString();
			}
		}

		#endregion

		#region Exception

		/// <summary>
		/// Trims the exception, which can get really verbose in stacktraces
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <returns></returns>
		public static string TrimException(this Exception ex)
		{
			if (ex != null)
			{
				// Removes trailing line breaks, then cuts at the first '{': "Bad value {x}"
				// becomes "Bad value ". A null exception gives an empty string.
				string strF = ex.Message.ToString().TrimEnd('\r', '\n');

				if (strF.Contains("{"))
					return strF.Substring(0, strF.IndexOf('{'));

				return strF;
			}

			return string.Empty;
		}
		#endregion

		#region String and Text

		/// <summary>
		/// Converts the first char of a string to upper case on demand.
		/// </summary>
		/// <param name="s">String in transition.</param>
		/// <returns>String with first letter in uppercase.</returns>
		public static string ToUpperFirst(this string s)
		{
			if (string.IsNullOrEmpty(s))
				throw new ArgumentException("There is no first letter");

			char[] a = s.ToCharArray();
			// Only the first char changes, using the current culture.
			a[0] = char.ToUpper(a[0]);
			return new string(a);
		}


		/// <summary>
		///     Converts series of - and - into single character
		/// </summary>
		/// <param name="src">Filename to process</param>
		/// <returns>Processed filename</returns>
		public static string RemoveDuplicateChars(this string src)
		{
			if (string.IsNullOrEmpty(src)) return src;

			string newString = src;

			// \s+ also turns tabs and line breaks into a single space.
			newString = Regex.Replace(newString, @"\-+", @"-");
			newString = Regex.Replace(newString, @"_+", @"_");
			newString = Regex.Replace(newString, @"\.+", @".");
			newString = Regex.Replace(newString, @"\s+", @" ");

			// Each trim runs once, in this order, so a space exposed by a later trim stays: "name
			// -." ends as "name ".
			return newString
						.TrimEnd(' ')
						.TrimEnd('.')
						.TrimEnd('-')
						.TrimEnd('_');
		}

		/// <summary>
		/// Skips the last items in given collection
		/// </summary>
		/// <typeparam name="TSource">Type of the source.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		public static IEnumerable<TSource> SkipLast<TSource>(
			this IEnumerable<TSource> source, int count = 1)
		{
			if (source == null) throw new ArgumentNullException("source");

			// The checks run here, eagerly, while the iterator runs only when enumerated. A
			// non-positive count returns source itself.
			if (count <= 0)
				return source;

			return SkipLastIterator(source, count);
		}

		static IEnumerable<TSource> SkipLastIterator<TSource>(
			IEnumerable<TSource> source, int count)
		{
			// Holds count items back, and each further item releases the oldest. [1,2,3,4] with
			// count 2 yields 1, 2; count or fewer items yield nothing.
			var queue = new Queue<TSource>();
			using (var e = source.GetEnumerator())
				while (e.MoveNext())
				{
					if (queue.Count == count)
					{
						do
						{
							yield return queue.Dequeue();
							queue.Enqueue(e.Current);
						}
						while (e.MoveNext());

						yield break;
					}
					queue.Enqueue(e.Current);
				}
		}
		#endregion

		#region Dictionary

		/// <summary>
		/// Attempts to add the specified key and value to the dictionary.
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dictionary">The dictionary.</param>
		/// <param name="key">The key of the element to add.</param>
		/// <param name="value">The value of the element to add. The value can be <see langword="null"/> for reference types.</param>
		/// <returns><see langword="true"/> if the key/value pair was added to the dictionary successfully; <see langword="false"/> if the key already exists.</returns>
		public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary == null)
				throw new ArgumentNullException("dictionary");
			try
			{
				// For Dictionary, a null key makes ContainsKey throw ArgumentNullException, which
				// is an ArgumentException, so the method returns false as for a duplicate.
				if (dictionary.ContainsKey(key))
					return false;
				dictionary.Add(key, value);
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Adds or updates data respectively
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dictionary">The dictionary.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary.ContainsKey(key))
				dictionary[key] = value;
			else
				dictionary.Add(key, value);
		}

		#endregion

		#region IEnumerable
		/// <summary>
		/// Takes the <paramref name="N">last N</paramref> elements of an IEnumerable
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source">The source.</param>
		/// <param name="N">The n.</param>
		/// <returns></returns>
		public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
		{
			// Enumerates source twice, once to count and once to skip; 5 items with N of 2 skips
			// 3. An N above the count returns everything.
			return source.Skip(Math.Max(0, source.Count() - N));
		}


		// https://github.com/morelinq/MoreLINQ/blob/master/MoreLinq/TakeLast.cs
		public static IEnumerable<T> TakeLastV2<T>(this IEnumerable<T> collection, int n)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");
			if (n < 0)
				throw new ArgumentOutOfRangeException("n", "n must be 0 or greater");

			// Runs eagerly on call and buffers only the last n items. An n of 0 gives an empty
			// list.
			var buffer = new LinkedList<T>();
			foreach (T item in collection)
			{
				buffer.AddLast(item);
				if (buffer.Count > n) buffer.RemoveFirst();
			}
			return buffer;
		}
		#endregion


		#region UI manipulations

		/// <summary>
		/// Required for properly displaying ContextMenu
		/// </summary>
		/// <param name="menu"></param>
		public static void FixMenuAlignment(this ContextMenu menu)
		{
			// Sets offsets in DIPs only for Bottom and Right, and leaves other placements as they
			// are. Call this after Placement is set.
			switch (menu.Placement)
			{
				case System.Windows.Controls.Primitives.PlacementMode.Bottom:
					menu.VerticalOffset = -12;
					menu.HorizontalOffset = -15;
					break;
				case System.Windows.Controls.Primitives.PlacementMode.Right:
					menu.VerticalOffset = -15;
					menu.HorizontalOffset = -15;
					break;
				default:
					break;
			}
		}

		#endregion
	}
}
