/*
 * Before starting the base effect, moves the particle effect _moveDistance units toward the main
 * camera.
 */
using UnityEngine;

public class FO_Effect_Particles_MoveTowardCamera : CX_Effect_Particles_OneShot 
{
	[SerializeField] private float _moveDistance = 50f;
	
	public override void StartEffect () 
	{
		transform.position = transform.position + (Camera.main.transform.position - transform.position).normalized * _moveDistance;
		base.StartEffect();
	}
}
