// Stand-in for the Unity engine: Input, a scripted gamepad.
// Its state is set with SetButton/SetAxis or replayed by LoadScript from a text file with lines
//   <frame> <name>=<value> [<name>=<value> ...]
// applied at the start of that EngineLoop frame (Time.frameCount, the first Frame() is 1).
// A value is a number (a button is down when it is not 0) or true/false; '#' starts a comment.
// Example: "10 C0B0=1 C0Horizontal=-0.5" then "12 C0B0=0".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<string, float> state = new Dictionary<string, float>();
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly HashSet<string> pressed = new HashSet<string>();
        static readonly SortedDictionary<int, List<KeyValuePair<string, float>>> script = new SortedDictionary<int, List<KeyValuePair<string, float>>>();

        public static bool GetButton(string buttonName) { return Value(buttonName) != 0f; }
        /// <summary>True only in the frame in which the button went down.</summary>
        public static bool GetButtonDown(string buttonName) { return pressed.Contains(buttonName); }
        public static float GetAxis(string axisName) { return Value(axisName); }

        public static void SetButton(string name, bool down) { state[name] = down ? 1f : 0f; }
        public static void SetAxis(string name, float value) { state[name] = value; }

        public static void LoadScript(string path)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int frame = int.Parse(parts[0], CultureInfo.InvariantCulture);
                if (!script.TryGetValue(frame, out var list)) script[frame] = list = new List<KeyValuePair<string, float>>();
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] kv = parts[i].Split('=');
                    if (kv.Length != 2) throw new FormatException(path + ": bad entry '" + parts[i] + "'");
                    float v = bool.TryParse(kv[1], out bool b) ? (b ? 1f : 0f) : float.Parse(kv[1], CultureInfo.InvariantCulture);
                    list.Add(new KeyValuePair<string, float>(kv[0], v));
                }
            }
        }

        static float Value(string name) { return state.TryGetValue(name, out float v) ? v : 0f; }

        internal static void BeginFrame(int frame)
        {
            var due = new List<int>();
            foreach (int f in script.Keys)
                if (f <= frame) due.Add(f);
            foreach (int f in due)
            {
                foreach (var kv in script[f]) state[kv.Key] = kv.Value;
                script.Remove(f);
            }
            pressed.Clear();
            foreach (var kv in state)
            {
                if (kv.Value != 0f && held.Add(kv.Key)) pressed.Add(kv.Key);
                else if (kv.Value == 0f) held.Remove(kv.Key);
            }
        }

        internal static void Clear()
        {
            state.Clear();
            held.Clear();
            pressed.Clear();
            script.Clear();
        }
    }
}
