using UnityEngine;

/// <summary>
/// A Helper class to store input key data
/// </summary>
public class FO_KeyData {

    public bool IsDown;
    public bool IsDownThisFrame;
    public bool IsUpThisFrame;
    public Vector3 MouseDownScreenLocation = Vector3.zero;
    /// <summary>
    /// LastPressed holds the time of the previous press, which is what a double tap is measured
    /// against.
    /// </summary>
    public bool IsDoubleTapped;
    public float LastPressed;

}
