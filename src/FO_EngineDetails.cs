/*
 * Setting a details object's scale keeps the x component in a serialized field and applies the
 * full scale to the transform.
 */
using UnityEngine;
[System.Serializable]
public class FO_EngineDetails : FO_PG_DetailsObject
{
    [SerializeField]
    float _storedScale = 1;

    public FO_EngineDetails()
    {

    }
    public override void SetScale(Vector3 localScale)
    {
        _storedScale = localScale.x;
        transform.localScale = localScale;
    }
}
