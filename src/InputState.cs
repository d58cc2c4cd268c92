/// <summary>
/// One frame of a controller: a bit per InputActions value and the stick.
/// </summary>
public struct InputState
{
    public int Buttons;
    public float AxisX;
    public float AxisY;
}
