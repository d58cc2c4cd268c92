// Stand-in for the Unity engine: Application, the data folder (PERSISTENT_DATA_PATH, else a temp folder) and URL opening.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-persistent-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>There is no browser or file handler here: the URL is reported on standard error.</summary>
        public static void OpenURL(string url) { Console.Error.WriteLine("OpenURL: " + url); }
    }
}
