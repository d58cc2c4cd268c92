/// <summary>
/// Three team tactics; Balanced is zero and so the default value.
/// </summary>
public enum TacticID
{
	Balanced,
	Attacking,
	Defensive,
}
