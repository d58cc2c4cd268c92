using System.IO;

/// <summary>
/// Fixed 12 bytes per state, so states can follow each other in a stream with no length prefix.
/// </summary>
public static class InputStateExtensions
{
    public static void Write(this BinaryWriter writer, InputState state)
    {
        writer.Write(state.Buttons);
        writer.Write(state.AxisX);
        writer.Write(state.AxisY);
    }

    public static InputState ReadInputState(this BinaryReader reader)
    {
        InputState state;
        state.Buttons = reader.ReadInt32();
        state.AxisX = reader.ReadSingle();
        state.AxisY = reader.ReadSingle();
        return state;
    }
}
