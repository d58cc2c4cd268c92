/*
 * Plays a sprite-sheet animation, advanced by the base Texture2DAnimation, on a UI Image or a
 * SpriteRenderer. Each component caches its target in Start before calling the base Start. Update
 * returns early when not playing, lets the base advance, and then assigns sprites[frame]. The
 * sheet setters call the base first and then show the first sprite at once if sprites exist and
 * the target is cached.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Animates a UI Image from a sprite sheet.
/// </summary>
[RequireComponent(typeof(Image))]
public class AnimatedImage : Texture2DAnimation {
    protected Image img;

    // Use this for initialization
    protected override void Start () {
        // Cached before base.Start runs. While img is null, Update and the sheet setters leave the
        // sprite unchanged.
        img = GetComponent<Image>();
        base.Start ();
    }
    
    protected override void Update () {
        if (!m_playing)
            return;

        base.Update ();

        // frame is read after base.Update, so it is the advanced index. The comparison skips
        // reassigning the same sprite every frame.
        if (img != null && img.sprite != sprites[frame]) {
            img.sprite = sprites[frame];
        }
    }

    public override void SetAnimationSheet (Texture2D sheet, 
                                            int texCols = -1, 
                                            int texRows = -1, 
                                            float speed = -1f, 
                                            int frames = 0) {
        base.SetAnimationSheet (sheet, texCols, texRows, speed, frames);

        // Shows frame zero right away. Update does nothing while the animation is not playing, so
        // it would not set it.
        if (sprites != null && sprites.Length > 0 && img != null) {
            img.sprite = sprites [0];
        }
    }

    public override void SetAnimationSpriteSheet(string spriteSheetName, int frames, float speed = -1f)
    {
        base.SetAnimationSpriteSheet (spriteSheetName, frames, speed);

        if (sprites != null && sprites.Length > 0 && img != null)
        {
            img.sprite = sprites [0];
        }
    }
}

/*
 * SpriteSheetAnimation
 */
public class AnimatedSprite : Texture2DAnimation {

    /// <summary>
    /// Unlike AnimatedImage, this class does not require its component, so spr can be null and the
    /// null checks then skip every sprite assignment.
    /// </summary>
    protected SpriteRenderer spr;
    
    // Use this for initialization
    protected override void Start () {
        spr = GetComponent<SpriteRenderer>();
        base.Start ();
    }
    
    protected override void Update () {
        if (!m_playing)
            return;

        base.Update ();

        if (spr != null && spr.sprite != sprites[frame]) {
            spr.sprite = sprites[frame];
        }
    }

    public override void SetAnimationSheet (Texture2D sheet, 
                                            int texCols = -1, 
                                            int texRows = -1, 
                                            float speed = -1f, 
                                            int frames = 0) {
        base.SetAnimationSheet (sheet, texCols, texRows, speed, frames);

        if (sprites != null && sprites.Length > 0 && spr != null) {
            spr.sprite = sprites [0];
        }
    }
}
