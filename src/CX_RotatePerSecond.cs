using UnityEngine;

/// <summary>
/// Turns its transform at a steady rate while enabled, about its own axes (used to spin the
/// inventory's preview models).
/// </summary>
public class CX_RotatePerSecond : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary> Euler degrees turned per second. </summary>
    [SerializeField] private Vector3 _degreesPerSecond = Vector3.zero;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void Update()
    {
        transform.localRotation = transform.localRotation * Quaternion.Euler(_degreesPerSecond * Time.deltaTime);
    }
    #endregion
    #region Public Methods
    public void SetRotation(Vector3 degreesPerSecond)
    {
        _degreesPerSecond = degreesPerSecond;
    }
    #endregion
    #endregion
}
