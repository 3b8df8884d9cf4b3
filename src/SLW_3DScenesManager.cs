using System.Collections;
using UnityEngine;

/// <summary>
/// Shows a fading splash and progress indicator, loads the stored scene package, and removes the
/// fade and indicator and releases the package when this object is destroyed.
/// </summary>
public class SLW_3DScenesManager : MonoBehaviour
{
    AssetBundle _bundle;

    string PathForSceneFile(string name)
    {
        return Application.persistentDataPath + "/Storage/" + name + ".unity3d";
    }

    void Start()
    {
        Platform.CircleProgressIndicator.Show(true );
        GameObject cameraFade = iTween.CameraFadeAdd((Texture2D)Resources.Load("InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation));
        if (cameraFade)
        {
            cameraFade.layer = LayerMask.NameToLayer("Interface");
            cameraFade.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        else
            Debug.LogError("CameraFade is null");
        BeginLoad();
    }

    IEnumerator LoadScene()
    {
        // The package is read from local storage through a file URL, so the name must match a file
        // saved under the Storage folder.
        string url = "file://" + PathForSceneFile(SolarSystem.currentSceneName);
        Debug.Log("Load " + url);

        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            // Without its package the scene can't load: back to the main level instead.
            Application.LoadLevel("Solar Walk");
            yield break;
        }
        else
        {
            Debug.Log("Load complete");
        }

        // Loading the level by name below depends on this bundle being in memory; it is released
        // when this manager goes with the old level.
        _bundle = www.assetBundle;
        www.Dispose();

        Application.LoadLevel(SolarSystem.currentSceneName);

        // Clearing nothing keeps the last drawn frame on screen while the new level starts.
        camera.clearFlags = CameraClearFlags.Nothing;

        // Ten forced collections, one per frame, before the fade starts to lift.
        for (int i = 0; i < 10; i++)
        {
            System.GC.Collect(0, System.GCCollectionMode.Forced);
            yield return new WaitForEndOfFrame();
        }

        // Fading the amount to zero uncovers the newly loaded scene over 0.8 seconds.
        iTween.CameraFadeTo(iTween.Hash("name", "FadeScreen", "amount", 0.0f, "time", 0.8f, "easetype", "easeInOutCubic", "oncomplete", null, "oncompletetarget", null));
        Debug.Log("Load scene end");
    }

    void BeginLoad()
    {
        StartCoroutine(LoadScene());
    }

    void LoadComplete()
    {
        Debug.Log("ScenesManager - LoadComplete");
        iTween.CameraFadeDestroy();
        Platform.CircleProgressIndicator.Show(false );
    }

    /// <summary>
    /// Cleanup runs on destroy, so the fade and progress indicator go away when this manager is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        LoadComplete();
        if (_bundle != null)
            _bundle.Unload(false);
    }
}
