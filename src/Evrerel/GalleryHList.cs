/*
 * Shows gallery thumbnails in a horizontal list, one item per entry in
 * infoProvider.galleryDescription. Each item is a container that holds a "thumb" sprite with a
 * button stretched over it. The sprite starts on a placeholder and loads the thumbnail from disk
 * if it is there; otherwise DownloadIfRequired is called with true, and ThumbUpdate can fill the
 * item in later. Clicking a thumbnail asks the InfoView object to open the big gallery at that
 * index, and the clipping panel is switched on and off together with the list.
 */
using UnityEngine;
using Evrerel.Interface;
using System.IO;

namespace Evrerel {
namespace SolarWalk {
public class GalleryHList : ListControl
{
	public InfoProvider infoProvider;
	private Texture2D	dummyTex;
	
	public GalleryHList ()
	{
	}

	private Texture2D DummyTex {
		get {
			// The placeholder is loaded on first use and cached; a failed load leaves the field
			// null, so it is tried again on each access.
			if (dummyTex == null) {
				dummyTex = (Texture2D) Resources.Load("Textures/Gallery/dummy_" + InfoProvider.ThumbSize.x);
			}
			return dummyTex;
		}
	}
	
	public override int ItemCount (int section)
	{
		return infoProvider.galleryDescription.Count;
	}
	
	public override Control CreateItem (int section, int index)
	{
		// Copied into a local that the click handler captures.
		int 			imageIndex = index;
		string			imageId = infoProvider.galleryDescription[index].id;
		string			fileName = InfoProvider.imagePath(imageId, true);
		GameObject 		container = new GameObject ();
		Control 		result = container.AddComponent<Control> ();
		
		container.transform.parent = this.gameObject.transform;
		
		GameObject		imageObject = new GameObject ();

		imageObject.name = "thumb";
		Sprite 			image = imageObject.AddComponent<Sprite> ();
		imageObject.transform.parent = container.transform;
		
		GameObject 		buttonObject = new GameObject ();

		buttonObject.name = "button" + imageIndex;
		Button button = buttonObject.AddComponent<Button> ();
		// The world z of -5 is set before parenting and is kept when the button is parented under
		// the sprite.
		button.transform.position = new Vector3 (0, 0, -5);
		button.transform.parent = imageObject.transform;
		
		var mat = (Material) Instantiate(Resources.Load("Materials/SimpleColoredAlpha"));
		image.SetMaterial(mat);
		image.SetTexture(DummyTex);

		if (File.Exists(fileName)) {
			TextureLoader.LoadTextureDirect("file://" + fileName, delegate(Texture2D texture)
				{
					if (texture != null) {
						// A loaded thumbnail replaces the alpha material with a new SimpleColored
						// instance.
						mat = (Material) Instantiate(Resources.Load("Materials/SimpleColored"));
						image.SetMaterial(mat);
						image.SetTexture(texture);
					}
				});
		}
		else {
			Debug.Log("File not exists: " + fileName);
			infoProvider.DownloadIfRequired(imageId, true);
		}
		
		image.uv_width = 1;
		image.uv_height = 1;
		image.uv_size = Vector2.one;
		
		image.Anchor = new anchor[] {anchor.CENTER, anchor.CENTER};
		image.DesignSize = InfoProvider.ThumbSize;
		
		// The button stretches over the thumbnail to catch clicks on it.
		button.Anchor = new anchor[]{anchor.BOTH_SIDE, anchor.BOTH_SIDE};
		button.MouseControl = true;
		button.OnButtonClick = (Button who) =>
		{
			Debug.Log("Button clicked " + imageId);
			GameObject		infoObj = GameObject.Find("InfoView");
			
			if (infoObj != null) {
				var infoView = infoObj.GetComponent<InfoView>();
				infoView.ShowBigGallery(imageIndex);
			}
		};

		return result;
	}
	
	public override float GetItemSpace (int section, int index)
	{
		// Thumbnail width plus a gap of 4 units.
		return (InfoProvider.ThumbSize.x + 4);
	}

	public override void OnItemClick (int section, int index)
	{
	}
	
	public void ThumbUpdate(string imageId) {
		int	imageIndex = infoProvider.galleryDescription.FindIndex(delegate(GalleryPictureData gpd) { return gpd.id == imageId; });

		if (imageIndex < 0 || imageIndex >= infoProvider.galleryDescription.Count) {
			return;
		}
		
		Control		itemCtrl = GetItem(0, imageIndex);

		if (itemCtrl != null) {
			GameObject		itemObj = itemCtrl.gameObject;
			Sprite			imageSprite = itemObj.transform.Find("thumb").GetComponent<Sprite>();
			string			path = InfoProvider.imagePath(imageId, true);
			
			if (File.Exists(path)) {
				TextureLoader.LoadTextureDirect("file://" + path, delegate(Texture2D texture)
					{
						if (texture != null) {
							texture.wrapMode = TextureWrapMode.Clamp;
							var mat = (Material) Instantiate(Resources.Load("Materials/SimpleColored"));
							imageSprite.SetMaterial(mat);
							imageSprite.SetTexture(texture);
						}
					});
			}
		}
	}

	public override void OnLayout()
	{
		base.OnLayout();
		
		// Content no wider than the list is centred at its own width; otherwise it stretches
		// across both sides.
		if (get_size(true).x >= this.TotalSpace) {
			Anchor[0] = anchor.CENTER;
			DesignSize.x = TotalSpace;
		}
		else {
			Anchor[0] = anchor.BOTH_SIDE;
		}
	}
	
	public override void OnEnableImplEvrerel()
	{
		Debug.Log("GalleryHList OnEnableImplEvrerel");
		
		// The clipping panel follows the list's enabled state and is switched before the base
		// handler runs.
		clippingPanel.SetActive(true);
		
		base.OnEnableImplEvrerel();
	}
	
	public override void OnDisableImplEvrerel()
	{
		Debug.Log("GalleryHList OnDisableImplEvrerel");
		
		clippingPanel.SetActive(false);
		
		base.OnDisableImplEvrerel();
	}
}

} // namespace SolarWalk
} // namespace Evrerel
