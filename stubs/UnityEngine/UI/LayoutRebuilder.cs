// Stand-in for the Unity engine: LayoutRebuilder, the UI layout pass.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>Asks for the layout to be recomputed before drawing; nothing is laid out or drawn here.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
