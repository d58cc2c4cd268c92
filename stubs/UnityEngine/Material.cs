// Stand-in for the Unity engine: Material, the main texture with its tiling (scale) and offset.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
        public Vector2 mainTextureOffset { get; set; }
    }
}
