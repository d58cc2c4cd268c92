/// <summary>
/// Lists five writing systems as enum values, Latin being zero.
/// </summary>
public enum FontAlphabet
{
    Latin, Cyrillic, Japanese, Korean, Chinese,
}
