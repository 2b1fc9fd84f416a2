/*
 * Puts a generated mesh on this object's MeshFilter at start, built by handing a four-point
 * profile and a standard-size octagon to CX_SurfaceOfRevolution.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CX_ShapeTester : MonoBehaviour {

	// Use this for initialization
	void Start () {
        MeshFilter M = gameObject.GetComponent<MeshFilter>();

        M.mesh = GenerateAttachmentSlot();
    }

    public static Mesh GenerateAttachmentSlot()
    {
        float Size = CX_Octagon.GetStandardOctSize();
        List<Vector3> InPoints = new List<Vector3>();
        // Profile points lie in the XZ plane, with x running from 0.3398 down to 0 and z falling
        // from 0.1 to 0.01.
        InPoints.Add(new Vector3(Size * 0.5f, 0.0f, 0.1f));
        InPoints.Add(new Vector3(Size * (0.5f - 0.05f), 0.0f, 0.4f * 0.2f));
        InPoints.Add(new Vector3(Size * (0.5f - 0.1f), 0.0f, 0.1f*0.1f));
        InPoints.Add(new Vector3(0.0f, 0.0f, 0.1f * 0.1f));

        // This octagon lies in the XY plane around the origin.
        List<Vector3> Bottom = CX_Octagon.CreateOctagon(Size, Vector3.zero, Vector3.up, Vector3.left);

        CX_MeshInfo M = CX_SurfaceOfRevolution.GenerateSurfaceOfRevolution(InPoints, Bottom, true);
        return CX_MeshInfo.GenerateMesh(M);
    }
}
