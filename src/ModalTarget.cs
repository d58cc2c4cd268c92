/*
 * A cursor target that can take hold of the cursor by becoming its parent. While it holds the
 * cursor, StepUpdate reads input each step, where submit validates and cancel backs out. Submit
 * toggles: the first call focuses, and the next one releases focus and raises onValidated. Focus
 * and LoseFocus rebind the nav bar's back button when overrideBackButton is false, and each raises
 * its callback after the cursor's parent changes.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using System;

public class ModalTarget : KOCursorTarget, ISubmitHandler
{

    [HideInInspector] public bool submitOnSelect;
    [HideInInspector] public bool overrideBackButton = true;
    [HideInInspector] public bool overridePrimaryButton;
    [HideInInspector] public bool overrideSecondaryButton;

    public Action<ModalTarget> onFocused;
    public Action<ModalTarget> onFocusLost;
    public Action<ModalTarget> onValidated;
    public Action<ModalTarget> onCanceled;

    /// <summary>
    /// True only while a cursor exists and this object is its parent.
    /// </summary>
    public virtual bool focused
    {
        get { return cursor != null && cursor.parent == this; }
    }

    protected override void Start()
    {
        base.Start();

        // Every other cursor target beneath this object, inactive ones included, gets this object
        // as its parent.
        var t = GetComponentsInChildren<KOCursorTarget>(true);

        for(int i = 0; i < t.Length; ++i)
        {
            if (t[i] != this)
                t[i].parent = this;
        }
    }
    
    public void OnSubmit(BaseEventData data)
    {
        Submit();
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        
        if (submitOnSelect)
            Submit();
    }

    /// <summary>
    /// From unfocused, a submit only focuses. A second submit while focused clears the parent and
    /// then raises onValidated.
    /// </summary>
    public virtual void Submit()
    {
        if (!focused)
            Focus();
        else
        {
            LoseFocus();

            if (onValidated != null)
                onValidated(this);
        }
    }

    public virtual void Cancel()
    {
        if (!focused)
            return;

        LoseFocus();

        if (onCanceled != null)
            onCanceled(this);
    }

    public virtual void Focus()
    {
        cursor.parent = this;

        // The back button is rebound so that pressing it first drops the cursor's parent and then
        // runs the usual go-back action. LoseFocus restores the plain action.
        if (!overrideBackButton)
            NavBar._.backButton.SetAction(control => { cursor.parent = null; NavBar._.goBackDelegate(control); });
        
        if (onFocused != null)
            onFocused(this);
    }

    public virtual void LoseFocus()
    {
        cursor.parent = null;

        if (!overrideBackButton)
            NavBar._.backButton.SetAction(NavBar._.goBackDelegate);
        
        if (onFocusLost != null)
            onFocusLost(this);
    }

    public virtual void StepUpdate()
    {
        if (!focused)
            return;

        // No input is read while the cursor is still moving or has no input source.
        if (cursor.moving || cursor.input == null)
            return;

        ProcessMovementInput();
        ProcessInput();
    }

    public virtual void ProcessMovementInput()
    {
    }

    public virtual void ProcessInput()
    {
        {
            // Cancel input is handled here only when overrideBackButton is set. Otherwise the nav
            // bar's back button binding from Focus handles going back.
            if (cursor.input.CheckSubmit())
            {
                Submit();
                return;
            }
            else if (overrideBackButton && cursor.input.CheckCancel())
            {
                Cancel();
                return;
            }
        }
    }


}
