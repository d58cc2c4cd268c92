/// <summary>
/// Two static flag holders shared globally: one marks input ignored, one locks menu input.
/// </summary>
public static class ProjectGlobals {
	public class InputFlags {
		public bool inputIgnored { get; set; }
	}
	public class MenuFlags {
		public bool inputLocked { get; set; }
	}

	public static readonly InputFlags Input = new InputFlags();
	public static readonly MenuFlags MenuMaster = new MenuFlags();
}
