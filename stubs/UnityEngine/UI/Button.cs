// Stand-in for the Unity engine: Button, a Selectable with an onClick event, pressed by a submit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A press: onClick runs when the button is active and enabled.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (isActiveAndEnabled) onClick.Invoke();
        }
    }
}
