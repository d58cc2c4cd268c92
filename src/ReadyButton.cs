/*
 * Ready toggle that locks itself when pressed and can show a countdown in place of its label.
 * StartCountDown sets a deadline on Platform.systemTime and swaps the labels. Update redraws the
 * seconds left each frame and calls the callback once when time runs out. Unlocking or
 * StopCountDown ends the countdown without calling it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ReadyButton : ExtendedButton
{
    public Text countDownLabel;
    public ColorBlock countDownColors = ColorBlock.defaultColorBlock;

    Action m_callback;
    float m_countDownTo = -1f;

    public bool ready { get { return locked; } }
    public bool counting { get { return m_countDownTo > 0f; } }

    protected override void Awake()
    {
        base.Awake();
        autoLock = true;
        // Locked colors still at the default take the countdown colors.
        if (lockedColors == ColorBlock.defaultColorBlock)
            lockedColors = countDownColors;
        if (label != null)
            label.gameObject.SetActive(true);
        if (countDownLabel != null)
            countDownLabel.gameObject.SetActive(false);
    }

    public void Update()
    {
        if (counting)
        {
            float secsTillFinish = m_countDownTo - Platform.systemTime;
            // The time is rounded up after subtracting a millisecond: 2.5 s shows 3, 2.0004 s
            // shows 2, and anything under 0.001 s shows 0.
            countDownLabel.text = Mathf.CeilToInt(Mathf.Max(secsTillFinish - 0.001f, 0f)).ToString();
            if(secsTillFinish < 0f)
            {
                m_countDownTo = -1;
                if (m_callback != null)
                    m_callback();
            }
        }
    }

    public override void OnUnlock()
    {
        base.OnUnlock();
        StopCountDown();
    }

    public void ResetReadyState()
    {
        locked = false;
    }

    public void StartCountDown(float durationSecs, Action callback)
    {
        m_callback = callback;
        m_countDownTo = Platform.systemTime + durationSecs;
        label.gameObject.SetActive(false);
        countDownLabel.text = Mathf.CeilToInt(durationSecs - 0.001f).ToString();
        countDownLabel.gameObject.SetActive(true);
    }

    public void StopCountDown()
    {
        m_countDownTo = -1f;
        label.gameObject.SetActive(true);
        countDownLabel.gameObject.SetActive(false);
    }
}
