/*
 * Spins this object about its local axis at speed degrees per second; Awake applies one step
 * before the first Update.
 */
using UnityEngine;

public class SLW_RotateObject : MonoBehaviour
{
    public float speed = 1.0f;
    public Vector3 axis = Vector3.forward;

    void Awake()
    {
        transform.rotation *= Quaternion.AngleAxis(speed * Time.deltaTime, axis);
    }

    void Update()
    {
        transform.rotation *= Quaternion.AngleAxis(speed * Time.deltaTime, axis);
    }
}
