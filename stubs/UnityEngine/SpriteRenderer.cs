// Stand-in for the Unity engine: SpriteRenderer, the renderer of a sprite.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
