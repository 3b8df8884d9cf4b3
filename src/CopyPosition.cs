/*
 * Every frame, copies one Transform's world position and another's rotation onto this object.
 */
using UnityEngine;

public class CopyPosition : MonoBehaviour
{
    public Transform copyPosition;
    public Transform copyRotation;

    void Update()
    {
        transform.position = copyPosition.position;
        transform.rotation = copyRotation.rotation;
    }
}
