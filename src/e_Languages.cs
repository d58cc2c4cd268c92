/// <summary>
/// Twelve language values, eL_English first at zero, with two Portuguese entries.
/// </summary>
public enum e_Languages
{
    eL_English, eL_French, eL_Italian, eL_German, eL_Spanish, eL_Portuguese, eL_Portuguese_br, eL_Dutch,
    eL_Russian, eL_Japanese, eL_Korean, eL_Chinese,
}
