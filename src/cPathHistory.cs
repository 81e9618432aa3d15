/*
 * Navigation history with the newest path at index 0 and a cursor; previous moves toward older
 * entries and next toward newer ones. Callers need at least one stored path.
 */
using System.Collections.Generic;
using System.Linq;
using Melratra.Properties;

namespace Melratra;

public class cPathHistory
{
	public List<string> PathList = new List<string>();
	private int currentposition = 0;
	public cPathHistory()
	{ }

	public void PathStore(string path)
	{
		if (PathList.Count > 0)
		{
			if (path == PathList[currentposition])
				return;
		}
		// Storing while back in history drops newer entries: [C,B,A] at cursor 1 plus D gives
		// [C,D,B,A], then [D,B,A] with the cursor at 0.
		PathList.Insert(currentposition, path);
		if (currentposition != 0)
		{
			PathList.RemoveRange(0, currentposition);
		}
		if (Settings.Default.RemoveDuplicatesFromTabsHistory)
			PathList = PathList.Distinct().ToList();
		currentposition = 0;
	}

	public string PathGetPrevious()
	{
		if (currentposition + 1 <= PathList.Count() - 1)
			currentposition += 1;
		return PathList[currentposition];
	}

	public string PathGetNext()
	{
		if (currentposition - 1 >= 0)
			currentposition -= 1;
		return PathList[currentposition];
	}
}
