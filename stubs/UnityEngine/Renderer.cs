// Stand-in for the Unity engine: Renderer, a drawable component with its shared material.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }
}
