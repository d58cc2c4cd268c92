// Stand-in for the Unity engine: Selectable, the base of UI controls, with its colours for each state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
    }
}
