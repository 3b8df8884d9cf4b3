/*
 * Places and fades name labels for the stars from PlanetLoader, creating one StarLabel per
 * StarInfo in Awake. UpdateFix sets a shared label alpha from camera speed and zoom. It projects
 * each star through the main camera into the labels camera, at a depth chosen by the star's
 * direction from the focus. When the camera's distance from the origin changes by over 1 percent,
 * it re-sorts the stars by distance and animates each label's Hide value to suppress crowded
 * labels. HitTest picks the visible label nearest a click.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;

public class StarLabels : MonoBehaviour {
	/// <summary>
	/// Thresholds on the natural log of camera distance, used by RemapToUnit4: labels fade in
	/// between the first two values, stay fully shown up to the third and fade out by the fourth.
	/// </summary>
	private float [] _labelDistances = { 16.54f, 16.55f, 22.5f, 40f };
	
	public float InterfaceAlpha;

	private Vector3[] _screenPositions;
	
	public List<StarLabel> _starLabels;
	public List<StarInfo> _starInfos;
	private int _notSelectedStarIndex = 1;

	private float _lastZoomTime;

	public float timeForAnimation;
	public float animationSpeed;
	public float visibilityRadius;

	public float cameraSpeedLimit;
	public float alphaSpeedDown;
	public float alphaSpeedUp;
	public float alphaHideLimit;

	private float _lastCaptionUpdateTime;
	private float _newCaptionUpdateTime;
	private float _lastCaptionUpdateDistance;
	
	void Awake()
	{
		StarLabel prefab = Resources.Load<GameObject>("_Labels/StarLabel").GetComponent<StarLabel>();

		_starInfos = PlanetLoader.StarInfos;
		_starLabels = new List<StarLabel>();

		foreach (StarInfo planet in _starInfos)
		{
			StarLabel label = (StarLabel)Object.Instantiate(prefab);
			label.name = planet.Name;
			label.transform.parent = gameObject.transform;
			label.Text = Localization.Localize(planet.Name);
			_starLabels.Add(label);
		}
		
		_sortedStars = new List<Pair>();
		_starLabels[0].color = new Color(1f, 1f, 0, 1);
		_screenPositions = new Vector3[NumLabels];
	}

	public int NumLabels
	{
		get { return _starLabels.Count; }
	}

	private bool _isAnyStarLabelVisible = true;
	private Vector3 _oldCamPosition;

	public void UpdateFix(float starCameraDistance, Camera mainCamera, Camera labelsCamera)
	{
		// The first call only locates the SolarSystem and returns; labels update from the next
		// call on.
		if (_solarSystem == null)
		{
			_solarSystem = (SolarSystem)FindObjectOfType(typeof(SolarSystem));
			return;
		}

		float distance = Mathf.Log(starCameraDistance);

		// Once no label was visible, nothing is recomputed until the log distance reaches the
		// first threshold.
		if (!_isAnyStarLabelVisible && distance < _labelDistances[0])
			return;

		Color selectLabelColor = _starLabels[0].color;

		if (NumLabels > 1)
		{
			_newCaptionUpdateTime = Time.time;
			float timeDelta = _newCaptionUpdateTime - _lastCaptionUpdateTime;
			float distanceDelta = distance - _lastCaptionUpdateDistance;
			_lastCaptionUpdateTime = _newCaptionUpdateTime;
			_lastCaptionUpdateDistance = distance;

			Color baseLabelColor = _starLabels[_notSelectedStarIndex].shColor;

			// Alpha follows InterfaceAlpha when that is not 1. Otherwise it falls at
			// alphaSpeedDown per second while the log distance changes faster than
			// cameraSpeedLimit per second, and rises at alphaSpeedUp only while it is unchanged.
			if (InterfaceAlpha != 1)
				baseLabelColor.a = InterfaceAlpha;
			else if (Mathf.Abs(distanceDelta / timeDelta) > cameraSpeedLimit)
				baseLabelColor.a = Mathf.Max(baseLabelColor.a - timeDelta * alphaSpeedDown, 0f);
			else if (distanceDelta == 0)
				baseLabelColor.a = Mathf.Min(baseLabelColor.a + timeDelta * alphaSpeedUp, 1f);

			_starLabels[_notSelectedStarIndex].shColor = baseLabelColor;
		}

		selectLabelColor.a = 0f;
		_starLabels[0].color = selectLabelColor;
		
		float val = RemapToUnit4(distance, _labelDistances);

		Vector3 camPos = mainCamera.transform.position;

		Planet selected = _solarSystem.SelectedPlanet;
		Vector3 focusPosition = selected.LastPosition;
		int focusIndex = selected.IsStar ? selected.StarIndex : 0;

		Vector3 delta = focusPosition - camPos;
		float deltaMag = delta.magnitude;
		Vector3 od = new Vector3(delta.y, -delta.x, 0);
		od /= od.magnitude;

		float far = labelsCamera.farClipPlane;
		float near = labelsCamera.nearClipPlane;
		float size = 1.0f / 3.0f;

		// Labels sit one third of the way from near to far. For example, near 1 and far 301 give
		// 101, with behind 99 and front 199 as the room left on each side minus one unit.
		float closeness = near + (far - near) * size;

		float behind = closeness - near - 1;
		float front = far - closeness - 1;
		
		_isAnyStarLabelVisible = false;

		for (int i = 0; i < NumLabels; i++)
		{
			Vector3 starPos = _starInfos[i].Position + _solarSystem.sun.LastPosition;
			Vector3 deltaStar = _starInfos[i].Position - _starInfos[focusIndex].Position;
			// deltaDot divided by the offset length is the cosine between the camera-to-focus
			// direction and the focus-to-star offset; positive values push the label toward far,
			// negative toward near.
			float deltaDot = Vector3.Dot(delta, deltaStar) / deltaMag;

			float alpha = i != focusIndex ? val : 0;
			float closestA = i != focusIndex ? deltaDot / deltaStar.magnitude : 0;

			bool active = alpha != 0;

			Vector3 pos = new Vector3();

			if (active)
			{
				pos = mainCamera.WorldToScreenPoint(starPos);
				_screenPositions[i] = pos;
				_screenPositions[i].z = 0;
			}

			// WorldToScreenPoint gives a negative z for points behind the camera, so those stars
			// stay hidden.
			active = active && pos.z >= 0;
			if (_starLabels[i].gameObject.activeSelf != active)	
				_starLabels[i].gameObject.SetActive(active);
			
			_isAnyStarLabelVisible = _isAnyStarLabelVisible || active;

			pos.z = closeness + closestA * (closestA > 0 ? front : behind);

			// A label whose Hide is exactly 0 is pushed past the far plane; if it is already
			// there, its transform is left alone.
			if (_starLabels[i].Hide == 0)
				pos.z = far + 100;

			if (pos.z > far && _starLabels[i].transform.position.z > far)
				continue;

			_starLabels[i].transform.position = labelsCamera.ScreenToWorldPoint(pos);
		}
		
		bool doAnimation = false;
		bool recalc = false;

		Vector3 cameraPosition = mainCamera.transform.position;
		// A re-sort is triggered when the camera's distance from the origin changes by over 1
		// percent. For example, 100 to 102 triggers one, while 100 to 100.5 does not.
		if (Mathf.Abs(cameraPosition.magnitude/_oldCamPosition.magnitude - 1) >  0.01f)
		{
			recalc = true;
			_oldCamPosition = cameraPosition;
		}

		camPos = _oldCamPosition;
		delta = focusPosition - camPos;
		deltaMag = delta.magnitude;


		// A re-sort resets _lastZoomTime to 0, so the next unchanged call starts the timer, and
		// the animation runs for timeForAnimation seconds from then.
		if (recalc)
		{
			SortStars(camPos);
			_lastZoomTime = 0;
		}
		else if (_lastZoomTime == 0)
		{
			_lastZoomTime = Time.time;
			doAnimation = true;
		}
		else
			doAnimation = _lastZoomTime > 0 && (Time.time - _lastZoomTime < timeForAnimation);

		Color baseColor = _starLabels[Mathf.Min(_notSelectedStarIndex, NumLabels - 1)].shColor;
		for (int i = 0; doAnimation && i < _sortedStars.Count; i++)
		{
			int index = _sortedStars[i].Index;
			StarLabel starLabel = _starLabels[index];

			bool active = starLabel.gameObject.activeSelf;
			float delta1 = 1;
			float alpha = 1;

			float tmpAlpha = index != focusIndex ? baseColor.a : selectLabelColor.a;
			
			if (tmpAlpha < alphaHideLimit)
			{
				// Below alphaHideLimit the label is driven hard toward Hide 0; the tiny constant
				// avoids dividing by a zero alpha.
				delta1 = -4 * (alphaHideLimit / (tmpAlpha + 1e-20f));
				alpha = 0;
				active = true;
			}
			else
			{
				// add those stars, which labels too close from labels of these star
				for (int j=0; index != focusIndex && j < i && active != false; j++)
				{
					int j1 = _sortedStars[j].Index;

					Vector3 delta3 = _starInfos[index].Position - _starInfos[j1].Position;
					float deltaMag3 = delta3.magnitude;

					if (deltaMag3 / deltaMag < visibilityRadius)
					{
						delta1 = -1;
						alpha = 0;
					}
				}

				// add not selected star, because radius of "visibilityRadius"
				if (index != focusIndex)
				{
					Vector3 delta3 = _starInfos[index].Position - _starInfos[focusIndex].Position;
					Vector3 delta4 = (_starInfos[index].Position + _starInfos[index].Position) / 2 - _starInfos[focusIndex].Position;
					float deltaMag3 = delta3.magnitude;
					float deltaMag4 = delta4.magnitude;

					if (deltaMag3 / deltaMag < visibilityRadius || deltaMag / deltaMag4 < visibilityRadius)
					{
						delta1 = -1;
						alpha = 0;
					}
				}
			}

			if (active)
			{
				starLabel.Hide += delta1 * animationSpeed * Time.deltaTime;

				// Hide is bounded by snapping: once it leaves 0..1 it is set to the target alpha,
				// 0 or 1.
				if (Mathf.Abs(starLabel.Hide - 0.5f) > 0.5f)
					starLabel.Hide = alpha;
			}
		}

	}

	private class Pair : System.IComparable<Pair>
	{
		public Pair(float distance, int index)
		{
			Distance = distance;
			Index = index;
		}

		int System.IComparable<Pair>.CompareTo(Pair other)
		{
			// Orders by squared distance, then by index, so ties sort deterministically.
			if (Distance != other.Distance)
				return Distance.CompareTo(other.Distance);

			return Index.CompareTo(other.Index);
		}

		public float Distance { get; private set; }
		public int Index { get; private set; }
	}

	private List<Pair> _sortedStars;
	private SolarSystem _solarSystem;

	private void SortStars(Vector3 cameraPosition)
	{
		_sortedStars.Clear();

		for (int i = 0; i < NumLabels; i++)
		{
			Vector3 pos = _starInfos[i].Position + _solarSystem.sun.LastPosition;
			_sortedStars.Add(new Pair((pos - cameraPosition).sqrMagnitude, i));
		}

		_sortedStars.Sort();
	}

	public int HitTest(Vector2 clickPosition, Camera camera)
	{
		int index = -1;
		float distance = 1e10f;
		for (int i = 0; i < _starLabels.Count; i++)
		{
			StarLabel label = _starLabels[i];
			if (!label.gameObject.activeInHierarchy || label.Hide == 0)
				continue;
			Vector3 position = camera.WorldToScreenPoint(label.gameObject.transform.position);
			float dx = position.x - clickPosition.x;
			float dy = position.y - clickPosition.y;
			// Only labels within an eighth of the screen size on each axis are candidates. The
			// smallest squared screen distance wins, and -1 means no label was hit.
			if (Mathf.Abs(dx) < Screen.width / 8 && Mathf.Abs(dy) < Screen.height / 8)
			{
				float dist2 = dx * dx + dy * dy;
				if (dist2 < distance)
				{
					index = i;
					distance = dist2;
				}
			}
		}

		return index;
	}

	private static float RemapToUnit4(float val, float[] vals)
	{
		if (val < vals[0])
			return 0.0f;
		// The quartic ramp starts the fade-in slowly: halfway between the first two thresholds it
		// gives 0.0625.
		if (val >= vals[0] && val < vals[1])
		{
			float _f = (val - vals[0]) / (vals[1] - vals[0]) ;
			return _f * _f * _f * _f;
		}
		if (val >= vals[1] && val < vals[2])
			return 1.0f;

		if (val >= vals[2] && val < vals[3])
			return (vals[3] - val) / (vals[3] - vals[2]);

		return 0.0f;
	}

	public void OnDestroy()
	{
		_solarSystem = null;
	}

}
