/*
 * Shows a texture in a child sprite, choosing which centred part of the texture is visible and how
 * large the sprite is drawn, from the control's size and the CropMode. OnLayout notices a size or
 * mode change and marks a crop as needed; the crop runs only once the sprite's material has a
 * texture, so it is retried on each layout until one is loaded. SetTexture also forces a new crop.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel.Interface
{
public class CroppedSprite : Control {
	
	public CropMode CropMode;
	CropMode LastCropMode;
	
	float _tWidth;
	float _tHeight;
	string _textureFolder;
	string _textureName;
	
	Sprite _sprite;
	
	bool cropRequired = true;
	Vector2 _prevSize = Vector2.zero;

	public CroppedSprite()
	{
	}
	
	public override void Awake()
	{
		base.Awake();
		
		_sprite = GetChild<Sprite>("Sprite");
		_sprite.uv_size = new Vector2(1, 1);
	}
	
	public override void OnLayout()
	{
		Vector2 gameSize = get_size(true);
		
		if(_prevSize != gameSize || CropMode != LastCropMode)
		{
			cropRequired = true;
			_prevSize = gameSize;
		}

		// cropRequired stays true while no texture is present, so a crop missed before loading
		// happens on a later layout.
		if(cropRequired && PrepareTextureSize())
		{
			Crop();
			cropRequired = false;
			LastCropMode = CropMode;
		}
	}
	
	bool PrepareTextureSize()
	{
		Texture tex = _sprite.renderer.material.mainTexture;
		
		if(tex != null)
		{
			_tWidth = tex.width;
			_tHeight = tex.height;
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public bool SetTexture(string folder, string name)
	{
		cropRequired = true;
		return _sprite.SetTexture(folder, name);
	}
	
	private void Crop()
	{
		float uvWidth = 0;
		float uvHeight = 0;
		float sizeX = 0;
		float sizeY = 0;
		float nTexY;
		float texX;
		float scale;
		
		// Draws texture pixels at PixelScale, clipped to the control: texture 512x256, PixelScale
		// 2, control 100x200 gives uv 200x256 and size 100x128, centred with uv_left about 0.305.
		if(CropMode == CropMode.CropPx)
		{
			uvWidth = Mathf.Min(_tWidth, PixelScale * get_size(true).x);
			uvHeight = Mathf.Min(_tHeight, PixelScale * get_size(true).y);
			
			sizeX = uvWidth / PixelScale;
			sizeY = uvHeight / PixelScale;
		}
		else if(CropMode == CropMode.CropY)
		{
			sizeX = get_size(true).x;
			nTexY = get_size(true).y;
			texX = _tWidth / _tHeight;
			sizeY = Mathf.Min(nTexY, sizeX / texX);
			
			uvHeight = (sizeY / sizeX) * _tWidth;
			uvWidth = _tWidth;
		}
		else if(CropMode == CropMode.CropX)
		{
			sizeY = get_size(true).y;
			texX = get_size(true).x;
			nTexY = _tWidth / _tHeight;
			sizeX = Mathf.Min(texX, sizeY * nTexY);
			
			uvWidth = (sizeX / sizeY) * _tHeight;
			uvHeight = _tHeight;
		}
		else if(CropMode == CropMode.HorizontalBanner)
		{
			sizeY = get_size(true).y;
			sizeX = get_size(true).x;
			
			scale = Mathf.Max(sizeY / _tHeight, sizeX / _tWidth);
			uvHeight = sizeY / scale;
			uvWidth = sizeX / scale;
		}
		
		// The visible region is centred, so half of the unused texture is cut from each side.
		_sprite.uv_top = (_tHeight - uvHeight) / (2 * _tHeight);
		_sprite.uv_height = uvHeight / _tHeight;
		
		_sprite.uv_left = (_tWidth - uvWidth) / (2 * _tWidth);
		_sprite.uv_width = uvWidth / _tWidth;
		
		_sprite.DesignSize = new Vector2(sizeX, sizeY);
	}
	
	public Vector2 ImageSize { get { return _sprite.DesignSize; } } 
}

}
