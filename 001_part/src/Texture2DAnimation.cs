using System;
using UnityEngine;

/// <summary>
/// Plays a sprite sheet: sprites holds the frames and frame the one to show.
/// </summary>
public class Texture2DAnimation : MonoBehaviour
{
    protected Sprite[] sprites;
    protected int frame;
    protected bool m_playing;

    protected virtual void Start() { throw new NotImplementedException("#10"); }

    protected virtual void Update() { throw new NotImplementedException("#10"); }

    public virtual void SetAnimationSheet(Texture2D sheet, int texCols = -1, int texRows = -1, float speed = -1f, int frames = 0) { throw new NotImplementedException("#10"); }

    public virtual void SetAnimationSpriteSheet(string spriteSheetName, int frames, float speed = -1f) { throw new NotImplementedException("#10"); }

    public void Play() { throw new NotImplementedException("#10"); }

    public void Stop() { throw new NotImplementedException("#10"); }
}
