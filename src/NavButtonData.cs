/*
 * Serializable settings for one nav bar button: per-platform colors and icons plus a shortcut.
 * icon and color return the XBOX values.
 */
using UnityEngine;

    [System.Serializable]
    public class NavButtonData
    {
        public NavButton button;

        public Color32 colorPS = Color.white;
        public Color32 colorXBOX = Color.white;
        public Sprite iconPS;
        public Sprite iconXBOX;

        public Sprite icon { get { return iconXBOX;} }
        public Color32 color { get { return colorXBOX; } }

        public InputActions shortcut;
    }
