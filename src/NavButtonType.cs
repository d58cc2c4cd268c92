/// <summary>
/// Kinds of navigation button, one value for each role a button plays.
/// </summary>
public enum NavButtonType
{
    Back, Select, Primary, Secondary,
}
