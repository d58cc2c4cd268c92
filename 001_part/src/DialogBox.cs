using System;
using UnityEngine;

/// <summary>
/// The shared message box.
/// </summary>
public class DialogBox : MonoBehaviour
{
    public enum MsgType { Info, Warning, Error }
    public enum BoxType { Simple, Confirm }

    public static DialogBox _;

    public LocalizedText content;

    public void SetCallbacks(Action onConfirm, Action onCancel) { throw new NotImplementedException("#10"); }

    public void Show(MsgType msgType, BoxType boxType) { throw new NotImplementedException("#10"); }
}
