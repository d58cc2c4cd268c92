using UnityEngine;
using System.Collections;

/// <summary>
/// Animated atlas texture.
/// Changes texture settings at regular intervals to animate from a grid-based texture sheet
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class AnimatedAtlasTexture : ProcBehaviour {
    #region Public variables/Editor
    /// <summary> The texture atlas for the animation sheet </summary>
    public Texture atlas;

    /// <summary> Amount of rows in the animation sheet </summary>
    public int animCount = 2;

    /// <summary> Frames per row </summary>
    public int animFrames = 4;

    /// <summary> Whether to start playing when object is enabled or not </summary>
    [Space(5)]
    public bool playOnEnable = false;

    /// <summary> Which animation-row to play on enable </summary>
    public int animIndex = 0;

    /// <summary> Frames-per-second dictates speed of animation </summary>
    public float framesPerSecond = 12;

    /// <summary> Should stop playing after the first cycle </summary>
    public bool playOnce = false;

    /// <summary> Should completely disable the MeshRenderer after a play through, only useful without LOOP on </summary>
    public bool disableUponCompletion = false;

    /// <summary> Manually scale the frame, i.e. to enlarge an explosion animation </summary>
    [Space(5)]
    public Vector2 scale = new Vector2 (1, 1);

    /// <summary> Manually offset the texture sheet slice on x and y, i.e. if it's not fully in the center </summary>
    public Vector2 offset = Vector2.zero;

    public bool useNewMaterialInstance = false;
    #endregion

    #region Private helper variables
    private MeshRenderer renderer;
    protected int m_frameIndex = 0;
    protected int m_rowIndex = 0;
    private Material m_materialInstance;
    private bool m_hasMaterialInstance;
    private bool m_isPlaying;
    /// <summary>
    /// Static scratch vector shared by every instance; Set overwrites both components before each
    /// use, so no value carries over.
    /// </summary>
    private static Vector2 texOffset = Vector2.zero;
    private Vector2 m_textureSize = Vector2.zero;
    #endregion

    #region Getters and Setters
    /// <summary> Returns the instance of the material if used, else the sharedMaterial </summary>
    public Material material {
        get {
            return m_hasMaterialInstance ? m_materialInstance : renderer.sharedMaterial;
        }
    }
    #endregion

    #region Public methods

    /// <summary> Tell the animation sheet to play a specific animation index </summary>
    public void Play(int animRow) {
        if (renderer == null)
            return;

        // Clears the flag that both the running tiling loop and its frame wait check, so the
        // earlier playback stops at its next check.
        if (m_isPlaying)
            Stop();

        renderer.enabled = true;

        m_frameIndex = 0;
        m_rowIndex = Mathf.Clamp(animRow, 0, animCount);

        AddProc(_UpdateTiling_());
    }

    /// <summary> Will stop playing the animation </summary>
    public void Stop() {
        m_isPlaying = false;
    }

    /// <summary> Changes the material and uses its main texture </summary>
    public void ChangeMaterial(Material newMaterial, bool newInstance = false) {
        if (renderer == null)
            return;

        if (newInstance) {
            // Materials created with new Material are not freed with the object, so the one
            // currently on the renderer is destroyed before it is replaced.
            if (m_hasMaterialInstance)
                Destroy(renderer.sharedMaterial);

            // The copy lets offset and scale changes affect only this renderer instead of every
            // object using the same material.
            m_materialInstance = new Material(newMaterial);
            renderer.sharedMaterial = m_materialInstance;
            m_hasMaterialInstance = true;
        } else {
            if (m_hasMaterialInstance)
                Destroy(m_materialInstance);
            m_hasMaterialInstance = false;
            renderer.sharedMaterial = newMaterial;
        }

        // Recomputed before it is written to the material so the new material gets the current
        // scale and grid.
        CalcTextureSize();
        renderer.sharedMaterial.mainTexture = atlas;
        renderer.sharedMaterial.mainTextureScale = m_textureSize;
    }
    #endregion

    #region Methods
    protected virtual void Awake() {
        renderer = GetComponent<MeshRenderer>();
        if (renderer == null) {
            return;
        }
        AddProc(_Base_());

        ChangeMaterial(renderer.sharedMaterial, useNewMaterialInstance);
    }

    protected virtual void OnDestroy() {
        if (renderer != null && m_hasMaterialInstance) {
            // Frees the material made by this component when the object goes away.
            Destroy(renderer.sharedMaterial);
            m_hasMaterialInstance = false;
        }
    }

    protected virtual void OnEnable() {
        // Recomputed on every enable so changes to scale, animFrames or animCount are picked up.
        CalcTextureSize();
        if (playOnEnable) {
            Play(animIndex);
        }
    }

    /// <summary> To be used on objects that have ProcRunner = Game </summary>
    public void StepUpdate() {
        ProcExec();
    }

    private System.Collections.IEnumerable _Base_() {
        yield return initialised;
        yield return _DoNothing_();
    }

    private System.Collections.IEnumerable _UpdateTiling_() {
        m_isPlaying = true;

        yield return initialised;

        while (Loop() && m_isPlaying) {
            ApplyOffset ();

            // Advances and wraps the column: with 4 frames, 0, 1, 2, 3, 0.
            m_frameIndex = (++m_frameIndex) % animFrames;

            // At 12 fps each frame lasts about 0.083 s; a framesPerSecond of 0 gives an infinite
            // wait that ends only when playback stops.
            yield return _WaitForSec_(1 / framesPerSecond);

            if (m_frameIndex % animFrames == 0 && playOnce) {
                // disable uses renderer.enabled = false
                if (disableUponCompletion && renderer != null)
                    renderer.enabled = false;

                m_isPlaying = false;
                break;
            }
        }

        yield break;
    }

    /// <summary> Waits for the specified amount of time, or until playing stops. </summary>
    public IEnumerable _WaitForSec_(float time) {
        yield return initialised;

        var start = Platform.systemTime;
        // Also exits when m_isPlaying is cleared, so Stop takes effect without waiting out the
        // frame.
        while (Loop() && Platform.systemTime-start < time && m_isPlaying) {
            yield return null;
        }

        yield break;
    }

    private void ApplyOffset() {
        if (renderer == null)
            return;

        // With 4 frames and 2 rows, frame 1 of row 1 gives (0.25, 0.5); row 0 gives y 1, which is
        // folded to 0 below.
        texOffset.Set ((float)m_frameIndex / (float)animFrames, 1 - ((float)m_rowIndex / (float)animCount));

        // flip clamp the texture offsets vertically
        if (texOffset.y == 1)
            texOffset.y = 0;

        // offset movement with custom scale and offset parameters
        texOffset.x += (1f / animFrames - m_textureSize.x) / 2f;
        // Centres the scaled slice in its cell: with 4 frames and scale.x 2 the slice is 0.125
        // wide in a 0.25 cell, so x shifts by 0.0625.
        texOffset.y += (1f / animCount - m_textureSize.y) / 2f;
        texOffset.x += offset.x;
        texOffset.y += offset.y;
        // Writes to sharedMaterial, so without a material instance every renderer sharing that
        // material moves with this one.
        renderer.sharedMaterial.mainTextureOffset = texOffset;
    }

    private void CalcTextureSize() {
        // With 4 frames per row and 2 rows the cell is (0.25, 0.5); scale (2, 2) shrinks it to
        // (0.125, 0.25).
        m_textureSize = new Vector2 (1f / animFrames, 1f / animCount);
        m_textureSize.x /= scale.x;
        m_textureSize.y /= scale.y;
    }
    #endregion
}
