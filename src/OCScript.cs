/*
 * Holds the launch settings for one program: executable, arguments, working directory, icon,
 * description, shell-execute choice and window visibility, which defaults to shown.
 */
namespace Melratra
{
    public class OCScript
    {
		public bool ShowWindow { get; set; } = true;
		public string Executable
		{
			get;
			set;
		}

		public string Arguments
		{
			get;
			set;
		}

		public string WorkingDirectory
		{
			get;
			set;
		}

		public string Icon
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}
		public bool UseShellExecute
		{
			get;
			set;
		}
	}
}
