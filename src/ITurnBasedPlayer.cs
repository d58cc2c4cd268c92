/// <summary>
/// Something that hands out its current input of type T.
/// </summary>
public interface ITurnBasedPlayer<T>
{
    T CurrentInput { get; }
}
