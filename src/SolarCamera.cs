/*
 * Wraps one scene camera and, on demand, a pair of side-by-side stereo copies of it. Setting
 * IsStereo to a new value creates or destroys the copies and switches the plain camera off or on.
 * Cameras yields whichever set is active. Left and Right stay null until stereo is first turned
 * on.
 */
using UnityEngine;
using System.Collections.Generic;

public class SolarCamera
{
    bool _isStereo;

    private Camera[] MainCameras { get; set; }
    private Camera[] StereoCameras { get; set; }
    
    public IEnumerable<Camera> Cameras { get { return IsStereo ? StereoCameras : MainCameras; } }
    private bool UseFixViewPortForStereo { get; set; }

    public bool IsStereo
    {
        get { return _isStereo; }
        set
        {
            if (_isStereo != value)
            {
                _isStereo = value;
                if (_isStereo)
                {
                    TurnStereoOn();
                }
                else
                {
                    TurnStereoOff();
                }
            }
        }
    }

    public Camera Main { get { return MainCameras[0];  } }

    public Camera Left
    {
        get { return StereoCameras[0]; } 
        private set { StereoCameras[0] = value; }
    }	
    
    public Camera Right
    {
        get { return StereoCameras[1]; } 
        private set { StereoCameras[1] = value; }
    }

    public SolarCamera(Camera plainCamera, bool useFixViewPortForStereo)
    {
        MainCameras = new[] { plainCamera };
        StereoCameras = new Camera[2];
        UseFixViewPortForStereo = useFixViewPortForStereo;
    }

    void TurnStereoOn()
    {
        Left = CreateCamera(Main, "Left");
        Right = CreateCamera(Main, "Right");

        if (UseFixViewPortForStereo)
        {
            // CameraViewPortFix gets pixel rectangles built from the copies' size before the
            // split; a 1920 × 1080 view gives 0,0,960,1080 and 960,0,960,1080. The other branch
            // splits the normalized rect into halves.
            Left.gameObject.AddComponent<CameraViewPortFix>().rect = new Rect(0.0f, 0.0f, 0.5f * Left.pixelWidth, Left.pixelHeight);
            Right.gameObject.AddComponent<CameraViewPortFix>().rect = new Rect(0.5f * Right.pixelWidth, 0.0f, 0.5f * Right.pixelWidth, Right.pixelHeight);
        }
        else
        {
            Left.rect = new Rect(0f, 0f, 0.5f, 1f);
            Right.rect = new Rect(0.5f, 0f, 0.5f, 1f);
        }

        // The plain camera is disabled so that only the two eyes render.
        Main.enabled = false;
    }

    void TurnStereoOff()
    {
        Object.Destroy(Left.gameObject);
        Left = null;
        Object.Destroy(Right.gameObject);
        Right = null;
        Main.enabled = true;
    }

    Camera CreateCamera(Camera original, string nameSuffix)
    {
        // The copy gets the original's parent, settings and layer, so it moves with the same rig
        // and draws the same objects.
        Camera copy = new GameObject(original.name + nameSuffix).AddComponent<Camera>();
        copy.gameObject.transform.parent = original.gameObject.transform.parent;
        copy.CopyFrom(original);
        copy.gameObject.layer = original.gameObject.layer;
        return copy;
    }
}
