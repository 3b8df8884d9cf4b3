using UnityEngine;

/// <summary>
/// Maps world positions seen by a camera to the HUD camera's space: pixels from the centre of the
/// screen, with z the distance in front of the camera (negative behind it). Calculate caches the
/// camera's matrices once a frame, after the camera moved.
/// </summary>
public class ConvertWorldToScreen
{
	Camera _worldCamera;
	Camera _hudCamera;
	Matrix4x4 _worldToClip;
	Matrix4x4 _worldToCamera;
	Rect _pixelRect;
	Vector2 _hudCentre;

	public ConvertWorldToScreen(Camera worldCamera, Camera hudCamera)
	{
		_worldCamera = worldCamera;
		_hudCamera = hudCamera;
		Calculate();
	}

	public void Calculate()
	{
		_worldToCamera = _worldCamera.worldToCameraMatrix;
		_worldToClip = _worldCamera.projectionMatrix * _worldToCamera;
		_pixelRect = _worldCamera.pixelRect;
		_hudCentre = CameraExtensions.ScreenToScreenCenteredPoint(_hudCamera, Vector2.zero);
	}

	public Vector3 TransformPosition(Vector3 world)
	{
		Vector4 clip = _worldToClip * new Vector4(world.x, world.y, world.z, 1f);
		float w = Mathf.Abs(clip.w) < 1e-12f ? 1e-12f : Mathf.Abs(clip.w);
		float x = _pixelRect.x + (clip.x / w + 1f) * 0.5f * _pixelRect.width;
		float y = _pixelRect.y + (clip.y / w + 1f) * 0.5f * _pixelRect.height;
		return new Vector3(x + _hudCentre.x, y + _hudCentre.y, -_worldToCamera.MultiplyPoint3x4(world).z);
	}
}

public static class CameraExtensions
{
	/// <summary>
	/// Screen pixels to pixels from the centre of the camera's view.
	/// </summary>
	public static Vector2 ScreenToScreenCenteredPoint(Camera camera, Vector2 screen)
	{
		Rect r = camera.pixelRect;
		return new Vector2(screen.x - (r.x + r.width * 0.5f), screen.y - (r.y + r.height * 0.5f));
	}
}
