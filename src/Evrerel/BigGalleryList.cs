/*
 * Shows gallery pictures as a list with one item per entry in infoProvider.galleryDescription,
 * each item one screen wide. Each item is a holder Control with an "itemImage" sprite. The sprite
 * starts on a placeholder texture and is filled asynchronously from the full image on disk, or
 * else from the thumbnail. ThumbUpdate and ImageUpdate reload an item that is already built once
 * its file exists, and WillItemDestroy frees the loaded textures. OnLayout rebuilds the content
 * and refits every image when the list's size changes, and clicking an item asks the InfoView
 * object to hide this gallery.
 */
using UnityEngine;
using System.IO;
using Evrerel.Interface;

namespace Evrerel {
namespace SolarWalk {

public class BigGalleryList : ListControl
{
	public InfoProvider		infoProvider;
	private Vector2			prevSize = Vector2.zero;
	private Texture2D		dummyTex;
	
	public BigGalleryList ()
	{
	}
	
	public override void Awake()
	{
		base.Awake();
	
		// The placeholder is chosen by image width; if no texture exists at that size, the one for
		// half the width is tried.
		string path = "Gallery/dummy_" + InfoProvider.ImageSize.x;
		dummyTex = (Texture2D) Resources.Load("Textures/" + path);
		
		if (dummyTex == null) {
			path = "Gallery/dummy_" + InfoProvider.ImageSize.x / 2;
			dummyTex = (Texture2D) Resources.Load("Textures/" + path);
		}
		
	    // Pushes the parent far toward negative z and keeps its x and y.
	    transform.parent.localPosition = new Vector3(transform.parent.localPosition.x, transform.parent.localPosition.y, -15000);
	}
	
	public override int ItemCount(int section)
	{
		return infoProvider.galleryDescription.Count;
	}
	
	/// <summary>
	/// Loaded textures get a SimpleColored material. Items start on a SimpleColoredAlpha copy,
	/// whose name does not start with "SimpleColored(Clone)", so the first real texture swaps in a
	/// fresh SimpleColored instance and later textures reuse it. A sprite with no material only has
	/// its texture set.
	/// </summary>
	void SetItemTexture(Sprite sprite, Texture2D texture)
	{
		if (sprite != null) {
			if (sprite.material && !sprite.material.name.StartsWith("SimpleColored(Clone)")) {
				Material mat = (Material) Instantiate(Resources.Load("Materials/SimpleColored"));
				sprite.SetMaterial(mat);
			}
			sprite.SetTexture(texture);
		}
	}
	
	public override Control CreateItem(int section, int index)
	{
		string	imageId = infoProvider.galleryDescription[index].id;
		string	fileName = InfoProvider.imagePath(imageId, false);

		GameObject	backgoundCtrlObject = new GameObject ();
		Control			backgoundCtrl = backgoundCtrlObject.AddComponent<Control>();
		
		backgoundCtrlObject.transform.parent = gameObject.transform;

		// The holder and the image each sit -10 on local z.
		backgoundCtrlObject.transform.localPosition = new Vector3(0, 0, -10);
		
		GameObject	imageSpriteObject = new GameObject ();
		
		imageSpriteObject.name = "itemImage";
		
		Sprite		imageSprite = imageSpriteObject.AddComponent<Sprite>();

		imageSpriteObject.transform.parent = backgoundCtrlObject.transform;
		imageSpriteObject.transform.localPosition = new Vector3(0, 0, -10);
		
		var mat = (Material) Instantiate(Resources.Load("Materials/SimpleColoredAlpha"));
		imageSprite.SetMaterial(mat);
		imageSprite.SetTexture(dummyTex);
		
		// The full image is tried first. If it is missing, the thumbnail stands in and
		// DownloadIfRequired is called with false after the thumbnail loads, or at once if there
		// is no thumbnail either.
		if (File.Exists(fileName)) {
			TextureLoader.LoadTextureDirect("file://" + fileName, delegate(Texture2D texture)
				{
					if (texture != null) {
						texture.wrapMode = TextureWrapMode.Clamp;
						SetItemTexture(imageSprite, texture);
					}
				});
		} else {
			fileName = InfoProvider.imagePath(imageId, true);
			
			if (File.Exists(fileName)) {
				TextureLoader.LoadTextureDirect("file://" + fileName, delegate(Texture2D texture)
					{
						if (texture != null) {
							SetItemTexture(imageSprite, texture);
						}
						infoProvider.DownloadIfRequired(imageId, false);
					});
			} else {
				infoProvider.DownloadIfRequired(imageId, false);
			}
		}
		
		imageSprite.uv_width = 1;
		imageSprite.uv_height = 1;
		imageSprite.uv_size = Vector2.one;
		
		// Fit scale is the larger of the two image-to-screen ratios, so the image fits both ways:
		// a 1024x768 image on a 2048x1024 screen gives 0.5 and 0.75, so 0.75 is used, for a size
		// of about 1365x1024 before dividing by PixelScale.
		float			ratioX = InfoProvider.ImageSize.x / Screen.width;
		float			ratioY = InfoProvider.ImageSize.y / Screen.height;
		float			ratio = System.Math.Max(ratioX, ratioY); 

		imageSprite.DesignSize = InfoProvider.ImageSize / (ratio * PixelScale);
		imageSprite.keepProportions = true;
		imageSprite.Anchor = new anchor[] {anchor.CENTER, anchor.CENTER};

		backgoundCtrl.Anchor = new anchor[]{anchor.BOTH_SIDE, anchor.BOTH_SIDE};
		
		return backgoundCtrl;
	}
	
	public override float GetItemSpace(int section, int index)
	{
		// Each item takes one screen width in design units.
		return Screen.width / PixelScale;
	}
	
	public override void OnItemClick(int section, int index)
	{
		GameObject	infoObj = GameObject.Find("InfoView");
		
		if (infoObj != null) {
			var infoView = infoObj.GetComponent<InfoView>();
			infoView.HideBigGallery();
		}
	}
	
	public override bool WillItemDestroy(Control ctrl, int section, int index)
	{
		// Destroys the loaded texture of the item's image unless it is a placeholder, recognised
		// by a name starting with "dummy"; the item itself is always allowed to be destroyed.
		Transform	childImageObj = ctrl.transform.Find("itemImage");
		
		if (childImageObj != null &&
			childImageObj.gameObject.renderer != null &&
			childImageObj.gameObject.renderer.material != null &&
			childImageObj.gameObject.renderer.material.mainTexture != null &&
			!childImageObj.gameObject.renderer.material.mainTexture.name.StartsWith("dummy")) {
			GameObject.Destroy(childImageObj.gameObject.renderer.material.mainTexture);
		}
		
		return true;
	}
	
	public void ThumbUpdate(string imageId) {
		int	imageIndex = infoProvider.galleryDescription.FindIndex(delegate(GalleryPictureData gpd) { return gpd.id == imageId; });

		if (imageIndex < 0 || imageIndex >= infoProvider.galleryDescription.Count) {
			return;
		}
		
		// If the picture has no built item, nothing is loaded.
		Control		itemCtrl = GetItem(0, imageIndex);

		if (itemCtrl != null) {
			GameObject		itemObj = itemCtrl.gameObject;
			Sprite			imageSprite = itemObj.transform.Find("itemImage").GetComponent<Sprite>();
			string			path = InfoProvider.imagePath(imageId, true);
			
			if (File.Exists(path)) {
				TextureLoader.LoadTextureDirect("file://" + path, delegate(Texture2D texture)
					{
						if (texture != null) {
							SetItemTexture(imageSprite, texture);
						}
					});
			}
		}
	}
	
	public void ImageUpdate(string imageId) {
		int	imageIndex = infoProvider.galleryDescription.FindIndex(delegate(GalleryPictureData gpd) { return gpd.id == imageId; });

		if (imageIndex < 0 || imageIndex >= infoProvider.galleryDescription.Count) {
			return;
		}
		
		Control		itemCtrl = GetItem(0, imageIndex);

		if (itemCtrl != null) {
			GameObject		itemObj = itemCtrl.gameObject;
			Sprite			imageSprite = itemObj.transform.Find("itemImage").GetComponent<Sprite>();
			string			path = InfoProvider.imagePath(imageId, false);
			
			if (File.Exists(path)) {
				TextureLoader.LoadTextureDirect("file://" + path, delegate(Texture2D texture)
					{
						if (texture != null) {
							texture.wrapMode = TextureWrapMode.Clamp;
							SetItemTexture(imageSprite, texture);
						}
					});
			}
		}
	}
	
	public override void OnLayout()
	{
		var		currentSize = get_size(true);
		
		// Content is rebuilt only when the size differs from the last layout; otherwise a plain
		// layout runs.
		if (prevSize == currentSize) {
			base.OnLayout();
		}
		else {
			prevSize = currentSize;
			
			SimpleResetContent();
			
			int		lastVisible = -1;
			
			// Refits each built item's image to the new screen with the same fit rule as
			// CreateItem, and records the first index that has an item, which the list scrolls to
			// after layout.
			for (int i = 0 ; i != ItemCount(0) ; i++) {
				var		itemCtrl = GetItem(0, i);
				
				if (itemCtrl == null) {
					continue;
				}
				
				var		itemImage = itemCtrl.transform.Find("itemImage").GetComponent<Sprite>();
				
				if (itemImage == null) {
					continue;
				}
				
				var		imageSize = InfoProvider.ImageSize;
				var		ratioX = imageSize.x / Screen.width;
				var		ratioY = imageSize.y / Screen.height;
				var		ratio = System.Math.Max(ratioX, ratioY); 
				
				itemImage.DesignSize = imageSize / (ratio * PixelScale);
				itemImage.Layout(this);
				
				if (lastVisible == -1) {
					lastVisible = i;
				}
			}
			
			base.OnLayout();
			
			if (lastVisible != -1) {
				ScrollToItem(0, lastVisible);
			}
		}

		// Content no wider than the list is centred and the list shrinks to it; wider content
		// stretches across both sides.
		if (currentSize.x >= this.TotalSpace) {
			Anchor[0] = anchor.CENTER;
			DesignSize.x = TotalSpace;
		}
		else {
			Anchor[0] = anchor.BOTH_SIDE;
		}
	}
}
	
} // namespace SolarWalk
} // namespace Evrerel
