// Stand-in for the Unity engine: SceneManager. There are no scene files: the host program registers
// (stand-in only) a builder that makes each scene's objects, by the scene's name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>Stand-in only: build makes the objects of the scene called name.</summary>
        public static void RegisterScene(string name, Action build) { builders[name] = build; }

        /// <summary>Destroys every root object that DontDestroyOnLoad does not keep, then builds the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            Action build;
            if (!builders.TryGetValue(sceneName, out build))
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            foreach (GameObject go in EngineLoop.objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad) Object.DestroyImmediate(go);
            build();
        }
    }
}
