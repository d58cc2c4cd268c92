/// <summary>
/// Each name is the Steam achievement's API name.
/// </summary>
public enum KORTrophy
{
    CentreScore, ChainOf20, CrossAndHeader, CrossAndSlide, PowerLob, PrecisionLob, TenTaps, PracticeMakesPerfect,
}
