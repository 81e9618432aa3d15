/*
 * Describes an external program tied to file extensions and header tags, both kept as strings. The
 * JsonIgnore'd list properties turn those strings into lists with cHelper.CsvToList on first read
 * and cache them, and JsonIgnore keeps the lists out of the JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Melratra
{
	public class ScriptExecutor
    {
		[JsonIgnore]
		List<string> _extensionsList;
		[JsonIgnore]
		List<string> _headerTagsList;

		public string Executable
        {
			get;
			set;
        }

		public string HeaderTags
		{
			get;
			set;
		}

		public string Extensions
        {
			get;
			set;
        }

		public string Arguments
        {
			get;
			set;
        }

		[JsonIgnore]
		public List<string> ExtensionsList
        {
            get
            {
				// The list is built only once, so later changes to Extensions are not seen. While
				// Extensions is null the getter returns null.
				if (_extensionsList == null && this.Extensions != null)
                {
					_extensionsList = cHelper.CsvToList(this.Extensions);
				}
				return _extensionsList;
			}
        }

		[JsonIgnore]
		public List<string> HeaderTagsList
		{
			get
			{
				// This one is built even when HeaderTags is null and is likewise never rebuilt.
				if (_headerTagsList == null)
				{
					_headerTagsList = cHelper.CsvToList(HeaderTags);
				}
				return _headerTagsList;
			}
		}

	}
}
