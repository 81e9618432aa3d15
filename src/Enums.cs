/*
 * Defines the conflict answers and a set of mode enums. ConflictDialogResponses wraps a single
 * ConflictResolutions value, so each dialog button maps to one ready-made instance. A default
 * instance holds None, the same as cancel.
 */
namespace Melratra {
	public struct ConflictDialogResponses {
		public ConflictResolutions conflictResolution;

		/// <summary>
		/// The answers of the conflict dialog's buttons. Cancel resolves nothing, so it is None.
		/// </summary>
		public static readonly ConflictDialogResponses overwrite = new ConflictDialogResponses { conflictResolution = ConflictResolutions.Overwrite };
		public static readonly ConflictDialogResponses overwriteAll = new ConflictDialogResponses { conflictResolution = ConflictResolutions.OverwriteAll };
		/// <summary>
		/// "Overwrite all older" maps to UpdateAll, not to an Overwrite value.
		/// </summary>
		public static readonly ConflictDialogResponses overwriteAllOlder = new ConflictDialogResponses { conflictResolution = ConflictResolutions.UpdateAll };
		public static readonly ConflictDialogResponses skip = new ConflictDialogResponses { conflictResolution = ConflictResolutions.Skip };
		public static readonly ConflictDialogResponses skipAll = new ConflictDialogResponses { conflictResolution = ConflictResolutions.SkipAll };
		public static readonly ConflictDialogResponses cancel = new ConflictDialogResponses { conflictResolution = ConflictResolutions.None };
		public static readonly ConflictDialogResponses rename = new ConflictDialogResponses { conflictResolution = ConflictResolutions.Rename };
		public static readonly ConflictDialogResponses renameAll = new ConflictDialogResponses { conflictResolution = ConflictResolutions.RenameAll };
	}

	/// <summary>
	/// The per-item answers are 2 to 5 and their "all" forms are 6 to 9. None is 0, so an unset
	/// value means no resolution.
	/// </summary>
	public enum ConflictResolutions {
		None = 0,
		Ask = 1,
		Update = 2,
		Skip = 3,
		Overwrite = 4,
		Rename = 5,
		UpdateAll = 6,
		SkipAll = 7,
		OverwriteAll = 8,
		RenameAll = 9,
	}

	public enum FFTypes {
		NONE = 0,
		BROWSER = 1,
		SEARCHER = 2,
		WATCHER = 3,
		DROPLIST = 4,
	}

	public enum LayoutModes {
		OC = 0,
		SINGLE = 1,
		DUAL = 2,
	}

	public enum ResizeModeEnum {
		FitWithin = 0,
		FixedWidth = 1,
		FixedHeight = 2,
		MinimumSize = 3,
		Exact = 4,
	}

	/// <summary>
	/// The values are rotation angles in degrees: RLeft is 90, RRight is 270 and R180 is 180.
	/// </summary>
	public enum RotateModeEnum {
		R0 = 0,
		RLeft = 90,
		RRight = 270,
		R180 = 180,
	}

	public enum RuleTypeEnum {
		Simple = 0,
		RegEx = 1,
		MP3 = 2,
		Image = 3,
		Video = 4,
		Document = 5,
	}
}
