using System;

/// <summary>
/// One controller's menu input.
/// </summary>
public class MenuInput
{
    public bool CheckPressed(InputActions action) { throw new NotImplementedException("#6"); }
    public bool CheckSubmit() { throw new NotImplementedException("#6"); }
    public bool CheckCancel() { throw new NotImplementedException("#6"); }
    public bool CheckDebugSequence() { throw new NotImplementedException("#6"); }
}
