namespace Melratra {
	public struct ConflictDialogResponses {
		public ConflictResolutions conflictResolution;
	}

	public enum ConflictResolutions {
		None = 0,
		/// <summary>
		/// The *All values repeat a choice for every later conflict, while the single values apply
		/// once.
		/// </summary>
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
	}

	public enum RotateModeEnum {
		R0 = 0,
		/// <summary>
		/// Values are degrees, so they can be used directly as rotation angles.
		/// </summary>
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
