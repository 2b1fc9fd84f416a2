/*
 * Animates a thruster effect from a throttle value. Every second frame it smooths the throttle
 * over the last five samples and uses the result to drive slider scroll and length, a flickering
 * flash, light intensity, XY scale and particle lifetime. Awake records each material's base
 * alpha, so flicker scales from that recorded value rather than compounding. FO_EngineCore sets
 * Throttle, and this component reads it in Update.
 */
using UnityEngine;

public class FO_ThrusterController : MonoBehaviour
{
    // Structure

    #region Nested Classes ----------------------------------------------------
    [System.Serializable]
    class SliderRenderer
    {
        public Renderer Renderer;
        [HideInInspector] public float BaseAlpha;
        public Vector2 Range = Vector2.up;
        public Vector2 SpeedRange = Vector2.up;
    }

    [System.Serializable]
    class FlashRenderer
    {
        public Renderer Renderer;
        [HideInInspector] public float BaseAlpha;
        public Vector2 Range = Vector2.up;
    }
    #endregion

    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary>
    /// The Range attribute limits only the inspector; the Throttle setter stores any value.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    float _throttle = 0.0f;
    [SerializeField] ParticleSystem _particles;
    [SerializeField] SliderRenderer[] _sliders;
    [SerializeField] FlashRenderer _flashRenderer;
    [SerializeField] Light _light;
    int _frameIndex;
    int _alphaIndex;
    [SerializeField] Vector2 _particleLifetime = Vector2.up;
    [SerializeField, Range(0, 1)] float _flickerValue = 0.2f;
    /// <summary>
    /// Vector3.up converts to the Vector2 (0,1).
    /// </summary>
    [SerializeField] Vector2 _intensityRange = Vector3.up;
    [SerializeField] Vector2 _scaleRangeXY = Vector2.up;
    #endregion
    #region Private Fields
    /// <summary>
    /// With 2, _frameIndex cycles 1,0,1,0, so the work in Update runs on every second frame.
    /// </summary>
    int _useOneFrameIn = 2;
    /// <summary>
    /// Ring buffer of recent throttle samples. Its length sets how many updates the smoothing
    /// spans.
    /// </summary>
    float[] _storedAlphaValues = new float[5];
    Vector3 _beamFlashBaseScale = Vector3.one;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Getters & Setters
    public float Throttle
    {
        get { return _throttle; }
        set { _throttle = value; }
    }
    #endregion
    #region Unity Callback Implementation
    void Awake()
    {
        foreach (var item in _sliders)
        {
            // Captured once, so flicker multiplies the authored alpha instead of the previous
            // frame's value.
            item.BaseAlpha = item.Renderer.material.GetColor("_Color").a;
        }

        _flashRenderer.BaseAlpha = _flashRenderer.Renderer.material.GetColor("_TintColor").a;
    }

    // Update is called once per frame
    void Update()
    {
        _frameIndex = (_frameIndex + 1) % _useOneFrameIn;
        if (_frameIndex != 0)
        {
            return;
        }
        // We stagger some changes so that changes happen over a few frames rather than frames that just happen only once over a few.
        float stagAlphaVal = 0.0f;
        // Store throttle
        _storedAlphaValues[_alphaIndex] = _throttle > 0 ? Mathf.Max(0.1f, _throttle) : 0;
        // Any positive throttle is stored as at least 0.1, so a faint throttle still shows. The
        // write slot then advances and wraps after the fifth entry, so the oldest sample is
        // overwritten next.
        _alphaIndex = (_alphaIndex + 1) % _storedAlphaValues.Length;
        // Stagger update
        for (int i = 0; i < _storedAlphaValues.Length; i++)
        {
            stagAlphaVal += _storedAlphaValues[i];
        }
        // Example: a jump from throttle 0 to 1 raises this average to 0.2, 0.4, 0.6, 0.8 and 1.0
        // over five updates, which is ten frames.
        stagAlphaVal /= _storedAlphaValues.Length;
        // Colour Values
        var flicker = Random.Range(1.0f - _flickerValue, 1.0f);
        // Sliders
        Color oldColour;
        foreach (var item in _sliders)
        {
            oldColour = item.Renderer.material.GetColor("_Color");
            oldColour.a = item.BaseAlpha * flicker;
            // The scroll offset advances by a speed taken from SpeedRange at the smoothed throttle
            // and wraps into the 0 to 1 range.
            item.Renderer.material.SetFloat("_TextureScroll", 
                (item.Renderer.material.GetFloat("_TextureScroll") + CX_Utility.EvaluateAlpha(item.SpeedRange, stagAlphaVal) * Time.deltaTime) % 1.0f);
            item.Renderer.material.SetColor("_Color", oldColour);
            Vector3 scale = item.Renderer.transform.localScale;
            // Slider length along z follows Range at the smoothed throttle.
            scale.z = CX_Utility.EvaluateAlpha(item.Range, stagAlphaVal);
            item.Renderer.transform.localScale = scale;
        }

        // Middle
        oldColour = _flashRenderer.Renderer.material.GetColor("_TintColor");
        oldColour.a = _flashRenderer.BaseAlpha * flicker;
        // Flash size follows Range at the smoothed throttle and also flickers, along with its
        // alpha.
        _flashRenderer.Renderer.transform.localScale = Vector3.one * CX_Utility.EvaluateAlpha(_flashRenderer.Range, stagAlphaVal) * flicker;
        _flashRenderer.Renderer.material.SetColor("_TintColor", oldColour);

        _light.intensity = CX_Utility.EvaluateAlpha(_intensityRange, stagAlphaVal);

        var genScaleVal = CX_Utility.EvaluateAlpha(_scaleRangeXY, stagAlphaVal);
        // Only x and y scale; z stays 1.
        transform.localScale = new Vector3(genScaleVal, genScaleVal, 1);

        var main = _particles.main;
        // Particle lifetime tracks the smoothed throttle through _particleLifetime.
        main.startLifetime = CX_Utility.EvaluateAlpha(_particleLifetime, stagAlphaVal);
    }
    #endregion
    #endregion
}
