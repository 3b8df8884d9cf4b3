// Stand-in for the engine (Unity): Camera with its projection and screen maths; it renders nothing.
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Color = 2, Depth = 3, Nothing = 4 }

	public partial class Camera : Behaviour
	{
		Matrix4x4? _projection, _worldToCamera;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }
		/// <summary>
		/// The setter ignores its value, so aspect always follows the pixel rect, and ResetAspect
		/// does nothing; in Unity, setting aspect overrides it until ResetAspect is called.
		/// </summary>
		public float aspect { get { return pixelHeight == 0 ? 1f : pixelWidth / pixelHeight; } set { } }

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
			set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
		}
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_projection.HasValue)
					return _projection.Value;
				if (!orthographic)
					return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
			set { _projection = value; }
		}
		public void ResetProjectionMatrix() { _projection = null; }
		public void ResetAspect() { }

		// Camera space looks down -z (OpenGL), so z is negated from the transform's local space.
		public Matrix4x4 worldToCameraMatrix
		{
			get { return _worldToCamera ?? Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
			set { _worldToCamera = value; }
		}
		public void ResetWorldToCameraMatrix() { _worldToCamera = null; }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var cam = worldToCameraMatrix.MultiplyPoint3x4(position);
			var p = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			float w = p.w == 0f ? 1e-6f : p.w;
			return new Vector3((p.x / w + 1f) * 0.5f, (p.y / w + 1f) * 0.5f, -cam.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			var r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var inv = (projectionMatrix * worldToCameraMatrix).inverse;
			var near = inv.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, -1f));
			var far = inv.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 1f));
			var camPos = transform.position;
			var dir = (far - near).normalized;
			// The point on the ray through the viewport point at distance z along the view direction.
			float along = Vector3.Dot(dir, transform.forward);
			var start = orthographic ? near - dir * Vector3.Dot(near - camPos, transform.forward) : camPos;
			return start + dir * (position.z / (along == 0f ? 1f : along));
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			var a = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			var b = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		/// <summary>
		/// Render, RenderWithShader and RenderToCubemap draw nothing here, and RenderToCubemap
		/// still returns true; Unity renders the camera's view.
		/// </summary>
		public void Render() { }
		public void RenderWithShader(Shader shader, string replacementTag) { }
		public bool RenderToCubemap(RenderTexture rt, int faceMask = 63) { return true; }
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			rect = other.rect;
			depth = other.depth;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}
	}
}
