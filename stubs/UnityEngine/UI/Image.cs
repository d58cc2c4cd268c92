// Stand-in for the Unity engine: Image, a UI element showing a sprite.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}
