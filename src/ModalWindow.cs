/*
 * A modal target that stores the cursor while focused and judges focus by that stored reference.
 * Focus saves the current cursor and LoseFocus clears it. While focused, movement and submit input
 * go to the cursor itself, so it acts on the window's children, while cancel still closes the
 * window.
 */
using UnityEngine.EventSystems;
using UnityEngine;

    public class ModalWindow : ModalTarget
    {
        KOCursor m_internalCursor;
        [HideInInspector] public KOCursorTarget m_firstChild;

        public override bool focused
        {
            get { return m_internalCursor != null && m_internalCursor.parent == this; }
        }

        public virtual KOCursorTarget firstChild
        {
            get { return m_firstChild; }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            // On deselect while focused, the stored cursor is written back to cursor in place of
            // the base deselect handling.
            if (focused)
                cursor = m_internalCursor;
            else
                base.OnDeselect(eventData);
        }

        public override void Focus()
        {
            // The cursor is stored before base.Focus runs, so focused already reads true when
            // onFocused fires.
            m_internalCursor = cursor;

            base.Focus();
        }

        public override void LoseFocus()
        {
            m_internalCursor = null;
            
            base.LoseFocus();
        }

        public override void ProcessMovementInput()
        {
            cursor.ProcessMovementInput();
        }

        public override void ProcessInput()
        {
            if (cursor.input.CheckSubmit())
            {
                cursor.Submit();
                return;
            }
            else if (overrideBackButton && cursor.input.CheckCancel())
            {
                Cancel();
                return;
            }
        }
}
