// Stand-in for the Unity engine: TextureFormat, the pixel layouts.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }
}
