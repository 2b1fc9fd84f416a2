/*
 * Event carrying the world offset that each float-origin listener adds to its position.
 */
using UnityEngine;

public class FO_Event_FloatOrigin : CX_Event
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    public Vector3 Offset = Vector3.zero;
    #endregion
    #endregion
}
