// Stand-in for the Unity engine: Texture2D, an image kept in memory as RGBA bytes (rows bottom-up).
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        byte[] m_data;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            m_data = new byte[width * height * 4];
        }

        /// <summary>Fills the pixels from raw RGBA32 bytes; extra bytes are ignored.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            if (data.Length < m_data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(data, m_data, m_data.Length);
        }

        /// <summary>Would upload the pixels to the graphics card; there is none here.</summary>
        public void Apply() { }
    }
}
