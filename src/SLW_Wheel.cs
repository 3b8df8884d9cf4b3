/*
 * Spins a wheel by the distance its body moved each frame, turning forward or back by the body's
 * right axis.
 */
using UnityEngine;

public class SLW_Wheel : MonoBehaviour
{
	public Transform body;
	Vector3 prev = Vector3.zero;

	public Vector3 rotateAround = Vector3.up;
	
	void Start()
	{
		prev = body.position;
	}

	void Update()
	{
		Vector3 dr = body.position - prev;

		Vector3 velocity = dr / Time.deltaTime;

		//depends on material and body mass and bla bla bla bla ...
		float c = 0.61f; // 0.48 - 0.8

		// Radians are distance over radius c/2: a 0.061 move gives 0.2 rad, about 11.5°.
		float omega = Mathf.Rad2Deg * (dr.magnitude*2f*Mathf.PI/(c*Mathf.PI)) * Mathf.Sign(Vector3.Dot(body.right, velocity));

		transform.localRotation *= Quaternion.AngleAxis(omega, rotateAround);
		
		prev = body.position;
	}
}
