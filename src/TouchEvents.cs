/*
 * Turns raw touch, mouse and wheel input into gesture messages sent up the hierarchy:
 * OnGestureMove for one-finger or mouse drags, OnGestureSlide for a fast straight swipe when the
 * finger lifts, and OnGestureMove2, OnGestureZoom or OnGestureSwirl for two-finger motion.
 * LateUpdate handles touches first and returns from each touch case it handles, and the mouse path
 * runs only off Android and iOS. Swipe fields carry state across frames, and OnMove2 keeps the
 * last gesture type and its time so a two-finger gesture doesn't flip between types.
 */
using UnityEngine;

public class TouchEvents : MonoBehaviour
{
	public float mouseWheelSensetivity = 10;
	
	public TouchEvents()
	{
	}
	
	private Vector2 swipeStart = Vector2.zero;
	private Vector2 swipeDirection = Vector2.zero;
	private bool isSwipping;
	double swipeStartTime;
	/// <summary>
	/// Last two-finger gesture type sent by OnMove2; with moveTime it holds that type for 0.2 s.
	/// </summary>
	enum MoveType
	{
		Zoom,
		Swirl,
		Move2
	};
	private MoveType moveType;

	private Vector2 lastMousePosition;
	private float lastMousePositionTime;
	private bool mouseOnMove;
	private float moveTime;
	
	void OnBegin(Vector2 pos)
	{
	}
	
	void OnClick(Vector2 pos)
	{
	}
	
	void OnEnd()
	{
	}
	
	//touch only
	static void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
	{
	}
	
	static void OnSlide2(Vector2[] pos, Vector2[] speed)
	{
	}
	/// <summary>
	/// Payload of the move and slide messages; the single-value constructor wraps each value in a
	/// one-element array.
	/// </summary>
	public struct MoveInfo
	{
		public Vector2[] positions;
		public Vector2[] deltaPositions;
		public float[] deltaTime;
		
		public MoveInfo(Vector2[] p, Vector2[] d, float[] deltaTime)
		{
			positions = p;
			this.deltaPositions = d;
			this.deltaTime = deltaTime;
		}
		public MoveInfo(Vector2 p, Vector2 d, float deltaTime)
		{
			positions = new Vector2[]{p};
			this.deltaPositions = new Vector2[]{d};
			this.deltaTime = new float[]{deltaTime};
		}
	}

	
	void LateUpdate()
	{
		if (Input.touchCount != 0)
		{
			//check if we all touches begun
			int beganCount = 0;
			int endedCount = 0;
			foreach (Touch t in Input.touches)
			{
				if (t.phase == TouchPhase.Began)
				{
					beganCount++;
				}
				if (t.phase == TouchPhase.Ended)
				{
					endedCount++;
				}
			}
			// A frame where every touch just began carries no motion yet, so it is skipped.
			if (beganCount == Input.touchCount)
			{
				return;
			}
			// All touches lifting ends the gesture; one finger still tracking a swipe with a set
			// direction sends a slide if it covered more than Screen.width/40 pixels, 25 on a
			// 1024-wide screen.
			if (endedCount == Input.touchCount)
			{
				if (Input.touchCount == 1)
				{
					Vector2 pos = Input.GetTouch(0).position;
					if (isSwipping && swipeDirection != Vector2.zero)
					{
						Vector2 dir = pos - swipeStart;
						float time = (float)(Time.time - swipeStartTime);
						if (dir.magnitude > Screen.width/40)
						{
							gameObject.SendMessageUpwards("OnGestureSlide", new MoveInfo(pos, dir, time), SendMessageOptions.DontRequireReceiver);
						}
					}
					
					isSwipping = false;
					OnEnd();
				}
				if (Input.touchCount == 2)
				{
					OnEnd();
				}
				return;
			}
			
			if (Input.touchCount == 1)
			{
				Touch t = Input.GetTouch(0);
				if (t.phase == TouchPhase.Moved)
				{
					gameObject.SendMessageUpwards("OnGestureMove", new MoveInfo(t.position, t.deltaPosition, t.deltaTime), SendMessageOptions.DontRequireReceiver);
				}
				// The first tracked frame starts a swipe at the position before this frame's
				// motion, with no direction yet.
				if (!isSwipping)
				{
					isSwipping = true;
					swipeStart = t.position - t.deltaPosition;
					swipeStartTime = Time.time;
					swipeDirection = Vector2.zero;
				}
				else
				{
					// Moves shorter than Screen.width/40 neither confirm nor cancel the swipe yet.
					float d = Vector2.Distance(swipeStart, t.position);
					if (d < Screen.width / 40)
					{
						return;
					}
					double time_d = ((Time.time - swipeStartTime));
					float speed = (float)(d / time_d);
					// Average speed since the start must reach Screen.width/10 pixels per second,
					// 102 on a 1024-wide screen, and so must this frame's speed; a slower finger
					// drops the swipe.
					if (speed < Screen.width / 10)
					{
						isSwipping = false;
						return;
					}
					Vector2 curSpeed = t.deltaPosition;
					float speed2 = curSpeed.magnitude/ t.deltaTime;
					if (speed2 < Screen.width / 10)
					{
						isSwipping = false;
						return;
					}
					Vector2 dir = (t.position - swipeStart).normalized;
					// Direction must stay within about 37° (dot 0.8) of the previous frame's; a
					// turn or zero motion drops the swipe.
					if (dir == Vector2.zero || (swipeDirection != Vector2.zero && Vector2.Dot(swipeDirection, dir) < 0.8f))
					{
						isSwipping = false;
						return;
					}
					swipeDirection = dir;
				}

				return;
			}
			
			if (Input.touchCount == 2)
			{
				Touch t0 = Input.GetTouch(0);
				Touch t1 = Input.GetTouch(1);
				
				if (t0.phase == TouchPhase.Moved || t1.phase == TouchPhase.Moved)
				{
					OnMove2(new Vector2[]{t0.position, t1.position}, new Vector2[]{t0.deltaPosition, t1.deltaPosition}, new float[]{t0.deltaTime, t1.deltaTime});
				}
				return;
			}
		}

		// Reached with no touches, or with three or more touches that neither all began nor all
		// ended.
		if (!(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer))
		{
			if (Input.GetAxis("Mouse ScrollWheel") != 0)
			{
				gameObject.SendMessageUpwards("OnGestureZoom", mouseWheelSensetivity * Input.GetAxis("Mouse ScrollWheel"), SendMessageOptions.DontRequireReceiver);
			}
			if (mouseOnMove)
			{
				Vector2 curMousePos = Input.mousePosition;
				Vector2 delta = curMousePos - lastMousePosition;
				float dt = Time.time - lastMousePositionTime;
				
				// Left Alt emulates two fingers one pixel apart moving together, which OnMove2
				// treats as Move2; Left Control emulates one finger moving against a still finger
				// at screen centre, giving zoom or swirl.
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					OnMove2(new Vector2[]{curMousePos, curMousePos + Vector2.right}, new Vector2[]{delta, delta}, new float[]{dt, dt});
				}
				else if (Input.GetKey(KeyCode.LeftControl))
				{
					OnMove2(new Vector2[]{curMousePos, new Vector2(Screen.width/2, Screen.height/2)}, new Vector2[]{delta, Vector2.zero}, new float[]{dt, dt});
				}
				else
				{
					gameObject.SendMessageUpwards("OnGestureMove", new MoveInfo(curMousePos, delta, dt), SendMessageOptions.DontRequireReceiver);
				}

				lastMousePosition = Input.mousePosition;
				lastMousePositionTime = Time.time;
			}
			
			if (!mouseOnMove && Input.GetMouseButton(0))
			{
				// The first pressed frame only records the position and time, so the first delta
				// and its time aren't measured from a stale point.
				lastMousePosition = Input.mousePosition;
				lastMousePositionTime = Time.time;
				mouseOnMove = true;
			}
			
			if (mouseOnMove && !Input.GetMouseButton(0))
			{
				mouseOnMove = false;
			}
			
		}
	}
	
	private void OnMove2(Vector2[] pos, Vector2[] delta, float[] deltaTime)
	{
		// d0 is the current separation and d1 the previous one, since subtracting each delta
		// rewinds a finger one frame; fingers now at (0,0) and (120,0) after moving (-10,0) and
		// (10,0) give lengths 120 and 100.
		Vector2 d0 = (pos[0] - pos[1]);
		Vector2 d1 = d0 - delta[0] + delta[1];
		
		float d0m = d0.magnitude;
		float d1m = d1.magnitude;

		d0 /= d0m;
		d1 /= d1m;
		
		// The cross product of the unit separations is the sine of the turn between frames; angle
		// is twice its arcsine with the sign flipped, and swirl scales it by the current
		// separation into pixels of arc.
		float angle = 2.0f * Mathf.Asin( -(d0.x * d1.y - d0.y * d1.x) );

		float zoom = Mathf.Abs(d0m - d1m);
		float swirl = Mathf.Abs(angle*d0m);

		Vector2[] directions = new Vector2[]{delta[0].normalized, delta[1].normalized};
		//check direction 0 and 1
		float dotProduct = Vector2.Dot(directions[0], directions[1]);
		
		float[] lengths = new float[]{delta[0].magnitude, delta[1].magnitude};
		float deltaRatio = Mathf.Abs(lengths[0] - lengths[1])/(lengths[0] + 0.00001f);
		// Fingers moving within 60° of each other with close lengths count as a two-finger drag:
		// lengths 10 and 4 give ratio 0.6 and pass, while 2 and 10 give 4 and fall through.
		if (dotProduct > 0.5f && deltaRatio < 1f)
		{
			// Switching to another type is ignored for 0.2 s after the last sent gesture.
			if (Time.time - moveTime < 0.2 && moveType != MoveType.Move2)
			{
				return;
			}
			moveTime = Time.time;
			
			moveType = MoveType.Move2;
			
			MoveInfo info = new MoveInfo(pos, delta,deltaTime);
			
			gameObject.SendMessageUpwards("OnGestureMove2", info, SendMessageOptions.DontRequireReceiver); 
		}
		else if (zoom > 0.5 * swirl)
		{
			if (Time.time - moveTime < 0.2 && moveType != MoveType.Zoom)
			{ 
				return;
			}
			moveTime = Time.time;
			moveType = MoveType.Zoom;
			gameObject.SendMessageUpwards("OnGestureZoom", d0m - d1m, SendMessageOptions.DontRequireReceiver);
		}
		else if (swirl > 0.5 * zoom)
		{
			if (Time.time - moveTime < 0.2 && moveType != MoveType.Swirl)
			{
				return;
			}
			moveTime = Time.time;
			moveType = MoveType.Swirl;
			gameObject.SendMessageUpwards("OnGestureSwirl", angle, SendMessageOptions.DontRequireReceiver);
		}
	}
}
