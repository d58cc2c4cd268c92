// Stand-in for the Unity engine: Font, a typeface asset.
namespace UnityEngine
{
    public class Font : Object
    {
        /// <summary>Whether glyphs are rendered from the font file on demand (set by whoever builds the font here).</summary>
        public bool dynamic { get; set; }
    }
}
