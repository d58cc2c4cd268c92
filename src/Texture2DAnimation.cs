using UnityEngine;

/// <summary>
/// Plays a sprite sheet: sprites holds the frames, cut from the sheet left to right and top to
/// bottom, and frame the one to show; speed is in frames a second, counted in engine time. A sheet
/// set in the inspector is cut and played on Start.
/// </summary>
public class Texture2DAnimation : MonoBehaviour
{
    public Texture2D sheet;
    public int cols = 1;
    public int rows = 1;
    public float speed = 12f;

    protected Sprite[] sprites;
    protected int frame;
    protected bool m_playing;
    float m_time;

    protected virtual void Start()
    {
        if (sheet != null && sprites == null)
        {
            SetAnimationSheet(sheet);
            Play();
        }
    }

    protected virtual void Update()
    {
        if (!m_playing)
            return;
        m_time += Time.deltaTime;
        frame = (int)(m_time * speed) % sprites.Length;
    }

    /// <summary>
    /// A negative cols, rows or speed keeps the current setting; frames 0 takes every cell.
    /// </summary>
    public virtual void SetAnimationSheet(Texture2D sheet, int texCols = -1, int texRows = -1, float speed = -1f, int frames = 0)
    {
        this.sheet = sheet;
        if (texCols > 0)
            cols = texCols;
        if (texRows > 0)
            rows = texRows;
        if (speed > 0f)
            this.speed = speed;
        int count = frames > 0 ? Mathf.Min(frames, cols * rows) : cols * rows;
        float w = sheet.width / (float)cols, h = sheet.height / (float)rows;
        sprites = new Sprite[count];
        for (int i = 0; i < count; ++i)
            sprites[i] = Sprite.Create(sheet, new Rect(i % cols * w, sheet.height - (i / cols + 1) * h, w, h), new Vector2(0.5f, 0.5f));
        frame = 0;
        m_time = 0f;
    }

    /// <summary> The sprites sliced from the named sheet among the resources, the first frames of them. </summary>
    public virtual void SetAnimationSpriteSheet(string spriteSheetName, int frames, float speed = -1f)
    {
        sprites = Resources.LoadAll<Sprite>(spriteSheetName);
        if (frames > 0 && frames < sprites.Length)
            System.Array.Resize(ref sprites, frames);
        if (speed > 0f)
            this.speed = speed;
        frame = 0;
        m_time = 0f;
    }

    /// <summary> Starts from the first frame; there is nothing to play before a sheet is set. </summary>
    public void Play()
    {
        m_playing = sprites != null && sprites.Length > 0;
        frame = 0;
        m_time = 0f;
    }

    public void Stop()
    {
        m_playing = false;
    }
}
