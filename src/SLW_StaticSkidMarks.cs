/*
 * Leaves skid marks under a wheel on one terrain collider: whenever the wheel moved over 0.01
 * units since the last physics step, a 10-unit ray down the wheel's axis adds a mark at the hit.
 */
using UnityEngine;

public class SLW_StaticSkidmarks : MonoBehaviour
{
	public int maxMarks = 512;
	public TerrainCollider targetCollider;

	Skidmarks skidmarks;
	
	public Transform wheelTransform;
	Vector3 prevPosition = Vector3.zero;
	int lastIndex;

	void Start()
	{
		skidmarks = gameObject.AddComponent<Skidmarks>();
		skidmarks.maxMarks = maxMarks;
	}

	void FixedUpdate()
	{
		Vector3 position = wheelTransform.position;

		if ((prevPosition - position).magnitude > 0.01f)
		{
			Ray r = new Ray(position, -wheelTransform.up);
			RaycastHit hit;
			
			if (targetCollider.Raycast(r, out hit, 10f))
			{
				// The index returned by each call is passed to the next one.
				lastIndex = skidmarks.AddSkidMark(hit.point, hit.normal, 1, lastIndex);
			}
		}
		
		prevPosition = position;
	}
}
