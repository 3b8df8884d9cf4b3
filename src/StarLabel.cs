/*
 * A label built from a text child and a line-sprite child, both found by name in Awake. Setting
 * Text updates the mesh and records its rendered width. Start scales the font and the sprite width
 * by the pixel scale. shColor edits shared materials, which affects every user of them, while
 * color edits per-instance copies.
 */
using UnityEngine;
using Evrerel.Interface;

public class StarLabel : Control
{
	public float dx;
	public float width;

	Transform _textPart;
	Transform _linesPart;
	TextMesh _textMesh;
	ConstSprite _sprite;
	public float OverallWidth = 256;
	static float _leftWidth;

	string _newText;


	public string Text
	{
		get
		{
			return _textMesh.text;
		}
		set
		{
			_newText = value;
			_textMesh.text = _newText;

			float middleWidth = _textPart.renderer.bounds.size.x;
			UpdateLayout(middleWidth);
		}
	}

	public float Hide { get; set; }

	public Color shColor
	{
		set
		{
			_textPart.renderer.sharedMaterial.color = value;
			_linesPart.renderer.sharedMaterial.color = value;
		}
		get
		{
			return _textPart.renderer.sharedMaterial.color;
		}
	}

	public Color color
	{
		set
		{
			_textPart.renderer.material.color = value;
			_linesPart.renderer.material.color = value;
		}
		get
		{
			return _textPart.renderer.material.color;
		}
	}

	public int FontSize
	{
		set { _textMesh.fontSize = value; }
		get { return _textMesh.fontSize; }
	}

	public override void Awake()
	{
		base.Awake();

		_textPart = transform.Find("StarLabelText");
		_linesPart = transform.Find("StarLabelLines");
		_textMesh = _textPart.GetComponent<TextMesh>();
		_sprite = _linesPart.GetComponent<ConstSprite>();
	}

	void Start()
	{
		float scaleFactor = Utils.PixelScale();
		// FontSize is an int, so scaling truncates; for example, 20 at scale 1.33 gives 26.
		FontSize = (int)(FontSize * scaleFactor);
		_sprite.xy_width *= scaleFactor;
		_sprite.UpdateMesh();
		_textMesh.transform.position = new Vector3(0f, -10f * scaleFactor, 0f);


		UpdateLayout(_textPart.renderer.bounds.size.x);
	}

	public void UpdateLayout(float middleWidth)
	{
		// width keeps the unrounded value, and the text part is re-centred at x 0 with its y kept.
		width = middleWidth;

		middleWidth = (int)(middleWidth + 0.5f);
		_textPart.localPosition = new Vector3(0, _textPart.localPosition.y, 0);
	}
}
