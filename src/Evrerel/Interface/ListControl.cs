using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// A scrolling list (section 0) whose items are created when they come into view and destroyed
/// when they leave it. Horizontal lists run left to right, vertical ones top to bottom; a paged
/// list comes to rest on an item's start. Items are placed along the scroll axis only; the other
/// axis stays as the item sets it.
/// </summary>
public class ListControl : Control
{
	public bool Horizontal;
	public bool Paging;
	public GameObject clippingPanel;
	// Fraction of the speed lost per second after a fling.
	public float Friction = 4f;

	readonly Dictionary<int, Control> _items = new Dictionary<int, Control>();
	float _scroll;
	float _velocity;
	bool _dragging;
	AnimatedFloat _animation;

	public virtual int ItemCount(int section) { return 0; }
	public virtual Control CreateItem(int section, int index) { return null; }
	public virtual float GetItemSpace(int section, int index) { return 0; }
	public virtual void OnItemClick(int section, int index) { }
	public virtual bool WillItemDestroy(Control item, int section, int index) { return true; }

	public override bool IsScrollable()
	{
		return true;
	}

	float ViewLength
	{
		get { return Horizontal ? get_size(true).x : get_size(true).y; }
	}

	public float TotalSpace
	{
		get
		{
			float total = 0;
			int count = ItemCount(0);
			for (int i = 0; i < count; i++)
				total += GetItemSpace(0, i);
			return total;
		}
	}

	float MaxScroll
	{
		get { return Mathf.Max(0, TotalSpace - ViewLength); }
	}

	float ItemStart(int index)
	{
		float offset = 0;
		for (int i = 0; i < index; i++)
			offset += GetItemSpace(0, i);
		return offset;
	}

	public Control GetItem(int section, int index)
	{
		Control c;
		return section == 0 && _items.TryGetValue(index, out c) ? c : null;
	}

	void DestroyItem(int index)
	{
		var c = _items[index];
		_items.Remove(index);
		if (c != null && WillItemDestroy(c, 0, index))
			Destroy(c.gameObject);
	}

	// New content: the items are made again and the list starts at its top.
	public void ResetContent()
	{
		foreach (var index in new List<int>(_items.Keys))
			DestroyItem(index);
		ScrollToItem(0, 0, false);
	}

	// Keeps the items that exist and places them again, e.g. after their sizes changed.
	public void SimpleResetContent()
	{
		int count = ItemCount(0);
		foreach (var index in new List<int>(_items.Keys))
			if (index >= count)
				DestroyItem(index);
		PlaceItems();
	}

	public void ScrollToItem(int section, int index, bool animated = true)
	{
		float target = Mathf.Clamp(ItemStart(index), 0, MaxScroll);
		_velocity = 0;
		if (animated)
		{
			_animation = new AnimatedFloat();
			_animation.StartAnimation(target, _scroll, Curve.NonLinear, 0.3f);
		}
		else
		{
			_animation = null;
			_scroll = target;
		}
		PlaceItems();
	}

	public override void OnLayout()
	{
		PlaceItems();
	}

	void PlaceItems()
	{
		int count = ItemCount(0);
		float view = ViewLength;
		float offset = 0;
		var parent = clippingPanel != null ? clippingPanel.transform : transform;
		for (int i = 0; i < count; i++)
		{
			float space = GetItemSpace(0, i);
			bool visible = offset + space > _scroll && offset < _scroll + view;
			Control item;
			_items.TryGetValue(i, out item);
			if (visible && item == null)
			{
				item = CreateItem(0, i);
				if (item != null)
				{
					if (item.transform.parent != parent)
					{
						var p = item.transform.localPosition;
						item.transform.parent = parent;
						item.transform.localPosition = p;
					}
					_items[i] = item;
				}
			}
			else if (!visible && _items.ContainsKey(i))
			{
				DestroyItem(i);
				item = null;
			}
			if (item != null)
			{
				if (Horizontal)
				{
					item.Anchor[0] = anchor.MIN_SIDE;
					item.BorderMin.x = offset - _scroll;
					item.DesignSize.x = space;
				}
				else
				{
					item.Anchor[1] = anchor.MAX_SIDE;
					item.BorderMax.y = offset - _scroll;
					item.DesignSize.y = space;
				}
			}
			offset += space;
		}
	}

	int IndexAt(float along)
	{
		int count = ItemCount(0);
		float offset = 0;
		for (int i = 0; i < count; i++)
		{
			offset += GetItemSpace(0, i);
			if (along < offset)
				return i;
		}
		return -1;
	}

	public override void OnBegin(Vector2 pos)
	{
		_dragging = true;
		_velocity = 0;
		_animation = null;
	}

	public override void OnMove(Vector2 pos, Vector2 delta)
	{
		// Content follows the finger: up for a vertical list, left for a horizontal one.
		_scroll = Mathf.Clamp(_scroll + (Horizontal ? -delta.x : delta.y) / PixelScale, 0, MaxScroll);
		PlaceItems();
	}

	public override void OnSlide(Vector2 pos, Vector2 delta, float dt)
	{
		if (dt > 0)
			_velocity = (Horizontal ? -delta.x : delta.y) / PixelScale / dt;
	}

	public override void OnEnd()
	{
		_dragging = false;
		if (Paging)
		{
			// The page that shows more than half: a drag past half a page turns it either way.
			int index = Mathf.Max(0, IndexAt(_scroll + ViewLength / 2));
			ScrollToItem(0, index);
			_velocity = 0;
		}
	}

	public override void OnClick(Vector2 pos)
	{
		var r = ScreenPixelRect;
		float along = Horizontal ? (pos.x - r.xMin) / PixelScale : (r.yMax - pos.y) / PixelScale;
		int index = IndexAt(_scroll + along);
		if (index >= 0)
			OnItemClick(0, index);
	}

	protected virtual void Update()
	{
		if (_animation != null)
		{
			_scroll = _animation.Update(Time.deltaTime);
			if (!_animation.Processing)
				_animation = null;
			PlaceItems();
		}
		else if (!_dragging && _velocity != 0)
		{
			_scroll += _velocity * Time.deltaTime;
			_velocity *= Mathf.Max(0, 1 - Friction * Time.deltaTime);
			if (Mathf.Abs(_velocity) < 1f || _scroll < 0 || _scroll > MaxScroll)
				_velocity = 0;
			_scroll = Mathf.Clamp(_scroll, 0, MaxScroll);
			PlaceItems();
		}
	}
}
}
