/*
 * Sets the GL viewport to rect just before the attached camera renders.
 */
using UnityEngine;

public class CameraViewPortFix : MonoBehaviour
{
    public Rect rect; 
    void OnPreRender()
    {      
      GL.Viewport(rect);
    }
}
