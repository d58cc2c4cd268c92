using System;
using UnityEngine;

/// <summary>
/// The shared message box. It starts hidden; Show opens it with the content set beforehand, and
/// Close hides it and calls the confirm or the cancel callback. A Simple box has no cancel button.
/// </summary>
public class DialogBox : MonoBehaviour
{
    public enum MsgType { Info, Warning, Error }
    public enum BoxType { Simple, Confirm }

    public static DialogBox _;

    public LocalizedText content;
    public GameObject cancelButton;

    Action m_onConfirm;
    Action m_onCancel;

    public MsgType msgType { get; private set; }
    public BoxType boxType { get; private set; }

    void Awake()
    {
        _ = this;
        gameObject.SetActive(false);
    }

    public void SetCallbacks(Action onConfirm, Action onCancel)
    {
        m_onConfirm = onConfirm;
        m_onCancel = onCancel;
    }

    public void Show(MsgType msgType, BoxType boxType)
    {
        this.msgType = msgType;
        this.boxType = boxType;
        if (cancelButton != null)
            cancelButton.SetActive(boxType == BoxType.Confirm);
        gameObject.SetActive(true);
    }

    public void Close(bool confirmed)
    {
        gameObject.SetActive(false);
        Action callback = confirmed ? m_onConfirm : m_onCancel;
        if (callback != null)
            callback();
    }
}
