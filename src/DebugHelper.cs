/*
 * Measures milliseconds since the previous call and resets the reference time; calls made off the
 * UI thread return at once.
 */
using System;
using System.Windows;

namespace Melratra;

internal static class DebugHelper
{
	private static DateTime date = DateTime.Now;
	private static double lastMs = 0;


	public static void LogTimes(string add)
	{
		if (!Application.Current.Dispatcher.CheckAccess())
		{
			return;
		}
		double times = (DateTime.Now - date).TotalMilliseconds;
		date = DateTime.Now;
	}
}
