// Stand-in for the Unity engine: Text, a UI label.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }
}
