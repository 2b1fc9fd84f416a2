/*
 * Shows an acceleration effect at the player ship, driven by player-ship update events while the
 * component is enabled. Each event moves the effect to the ship and turns it against the
 * acceleration. It then fades both layers' tint with the acceleration percentage and spins the
 * polish layer.
 */
using UnityEngine;

public class FO_VisualEffect_GForce : MonoBehaviour
{

    [SerializeField]
    private MeshRenderer _effectBase;

    [SerializeField]
    private MeshRenderer _effectPolish;

    private Color _baseColor = Color.clear;
    private Color _polishColor = Color.clear;

    [SerializeField]
    private float _polishRotationSpeed = 120;

    private float _zRotation;

    private void Awake()
    {
        // These are kept as the full-strength colours that each update scales down from.
        _baseColor = _effectBase.material.GetColor("_TintColor");
        _polishColor = _effectPolish.material.GetColor("_TintColor");
    }

    private void OnEnable()
    {
        CX_EventSystem.Register<FO_PlayerShipUpdate>(OnPlayerShipUpdated);
    }

    private void OnDisable()
    {
        CX_EventSystem.Remove<FO_PlayerShipUpdate>(OnPlayerShipUpdated);
    }

    private void OnPlayerShipUpdated(FO_PlayerShipUpdate updateData)
    {
        transform.position = updateData.PlayerShip.transform.position;
        transform.LookAt(transform.position - updateData.Acceleration);

        SetTintColor(updateData.AccelerationPercentage, _baseColor, _effectBase.material);
        SetTintColor(updateData.AccelerationPercentage, _polishColor, _effectPolish.material);

        _zRotation += _polishRotationSpeed * Time.deltaTime;
        _zRotation = _zRotation % 360;
        _effectPolish.transform.localRotation = Quaternion.Euler(0, 0, _zRotation);
    }

    private void SetTintColor(float alpha, Color baseColor, Material mat)
    {
        // Color is a struct, so the stored original is untouched; a stored alpha of 0.8 at 50%
        // acceleration gives 0.4, and Lerp clamps the percentage to 0..1.
        baseColor.a = Mathf.Lerp(0, baseColor.a, alpha);
        mat.SetColor("_TintColor", baseColor);
    }
}
