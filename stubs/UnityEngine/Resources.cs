// Stand-in for the Unity engine: Resources, the assets a build packs under a path.
// A player build holds them from its Resources folders; here the scene builder (a test or the example)
// adds them with the stand-in-only Add.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        public static void Add(string path, Object asset) { assets.Add(new KeyValuePair<string, Object>(path, asset)); }

        /// <summary>Every asset of type T at this path, in the order they were added.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (var kv in assets)
                if (kv.Key == path && kv.Value is T t) found.Add(t);
            return found.ToArray();
        }
    }
}
