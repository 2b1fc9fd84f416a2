/*
 * Animates a short-lived ring: each frame Update ages it, moves it forward at a fixed speed, grows
 * its scale linearly from the scale read in Awake, and lowers the tint's alpha with the share of
 * lifetime used, destroying the object when the lifetime ends. SetColor sets the base tint and
 * applies it at once with the current fade.
 */
using UnityEngine;

/// <summary>
/// The ring that leaves a beam weapon when it starts firing: it travels along its forward axis,
/// grows and fades out, then removes itself.
/// </summary>
public class FO_LaserWave : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private float _lifeTime = 0.5f;
    [SerializeField] private float _speed = 40f;
    [SerializeField] private float _growthPerSecond = 4f;
    [SerializeField] private string _colorProperty = "_TintColor";
    #endregion

    private Color _color = Color.white;
    private float _age;
    private Vector3 _startScale = Vector3.one;
    private Renderer[] _renderers;
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        _renderers = GetComponentsInChildren<Renderer>(true);
        _startScale = transform.localScale;
    }

    private void Update()
    {
        _age += Time.deltaTime;
        if (_age >= _lifeTime)
        {
            Destroy(gameObject);
            return;
        }

        float alpha = Faded();
        transform.position += transform.forward * (_speed * Time.deltaTime);
        // Growth is linear from the Awake scale: at 4 per second and age 0.25 the scale is twice
        // the start.
        transform.localScale = _startScale * (1f + _growthPerSecond * _age);
        ApplyColor(1f - alpha);
    }
    #endregion

    #region Methods
    public void SetColor(Color color)
    {
        _color = color;
        ApplyColor(1f - Faded());
    }

    private float Faded()
    {
        // Share of lifetime used, from 0 to 1; a lifetime of 0 or less counts as fully faded.
        return _lifeTime > 0f ? Mathf.Clamp01(_age / _lifeTime) : 1f;
    }

    private void ApplyColor(float fade)
    {
        Color color = _color;
        color.a *= fade;
        foreach (Renderer rend in _renderers)
        {
            if (rend != null)
            {
                rend.material.SetColor(_colorProperty, color);
            }
        }
    }
    #endregion
}
