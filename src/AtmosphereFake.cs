/*
 * On each frame while it is visible, this places, sizes and turns the object so it sits just in
 * front of the target sphere's horizon circle as seen from MainCamera.
 */
using UnityEngine;

public class AtmosphereFake : MonoBehaviour {
	public Transform TargetObject;
  public Camera MainCamera;
	
	public bool _isVisible = false;

	void OnBecameVisible() { _isVisible = true; }
	void OnBecameInvisible() { _isVisible = false; }

	void Update(){
		if (!_isVisible) return;

		Vector3 delta = TargetObject.position - MainCamera.transform.position;
		float radius = TargetObject.localScale.x;
		float radiusForAth = radius * 0.2f;
		float d = delta.magnitude;
		float r2 = radius * radius;
		// d1 is the distance from the sphere centre to the plane of the horizon circle, and r1 is
		// that circle's radius. The disc is moved radiusForAth toward the camera and shrunk along
		// the view cone. Example: radius 1 at distance 2 gives d1 0.5, r1 0.866, d2 1.5 and r
		// 0.75. The camera must be outside the sphere, or r2 - d1*d1 goes negative.
		float d1 = r2 / d;
		float r1 = Mathf.Sqrt(r2 - d1*d1);
		float d2 = d - d1;
		float r = r1*(d2-radiusForAth)/d2;
		Vector3 position = -delta.normalized*(d1+radiusForAth);

		transform.localScale = new Vector3 (r, r, r);
		transform.position = TargetObject.position + position;
		// The extra 90° turn about X points the object's local Y axis along the camera-to-target
		// direction.
		transform.rotation = Quaternion.LookRotation (delta)*Quaternion.AngleAxis(90, Vector3.right);
	}
}
