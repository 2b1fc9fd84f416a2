using UnityEngine;

/// <summary>
/// A helper class to store mouse input data
/// </summary>
public class FO_MouseData
{

	public bool IsDown;
	public bool IsDragging;
	/// <summary>
	/// Marks only the frame in which the button went down.
	/// </summary>
	public bool IsDownThisFrame;
	/// <summary>
	/// Marks only the frame in which the button was released.
	/// </summary>
	public bool IsUpThisFrame;
	public Vector3 MouseDownScreenLocation = Vector3.zero;
}
