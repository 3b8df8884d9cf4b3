/*
 * Polls this component's camera pixel size every frame and raises onSizeChanged with the new
 * integer width and height whenever either one differs from the last size seen.
 */
using UnityEngine;

public class CameraSizeChanged : MonoBehaviour
{
    public delegate void CameraSizeChangedDelegate(int width, int height);
    public event CameraSizeChangedDelegate onSizeChanged;

    int prevWidth;
    int prevHeight;

    public void Check()
    {
        // Both fields start at 0, so the first Check on a camera with a nonzero size fires the
        // event.
        if (prevWidth != (int)camera.pixelWidth || prevHeight != (int)camera.pixelHeight)
        {
            prevWidth = (int)camera.pixelWidth;
            prevHeight = (int)camera.pixelHeight;

            if (onSizeChanged != null)
            {
                onSizeChanged(prevWidth, prevHeight);
            }
        }
    }

    void Update()
    {
        Check();
    }
}
