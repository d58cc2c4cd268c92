/// <summary>
/// DYNAMIC means the text sizes itself; it has no fixed size.
/// </summary>
public enum FontSizeCategory
{
    SMALL, MEDIUM, LARGE, DYNAMIC,
}
