/// <summary>
/// A titled stat with a value from 0 to 1.
/// </summary>
[System.Serializable]
public struct PlayerStatVal
{
    public string title;
    public float value;

    public PlayerStatVal(string title, float value)
    {
        this.title = title;
        this.value = value;
    }
}
