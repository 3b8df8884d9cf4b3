/*
 * Shows gallery pictures as a vertical scrolling grid of thumbnails, where each list item is one
 * row holding as many thumbnails as fit the current width. OnLayout recomputes that per-row count
 * whenever the size changes and rebuilds the content, and ItemCount and CreateItem then use the
 * count to build rows. Each thumbnail starts with a placeholder texture and switches to the real
 * image once it loads from disk. A missing file triggers a download, and ThumbUpdate can later
 * load it into the existing row by picture id. Clicking a thumbnail asks the InfoView object to
 * open the large gallery at that picture's index.
 */
using UnityEngine;
using System;
using System.IO;
using Evrerel.Interface;

namespace Evrerel.SolarWalk {
	public class GalleryVList : ListControl {
		public InfoProvider infoProvider;
		private int picsInRow;
		private float thumbSizeX;
		private Vector2 prevSize = Vector2.zero;
		private Texture2D dummyTex;
		
		public GalleryVList() {
		}
		
		/// <summary>
		/// Loads the placeholder once and caches it; the resource name ends with the thumbnail
		/// width, e.g. width 128 gives "dummy_128".
		/// </summary>
		private Texture2D DummyTex {
			get {
				if (dummyTex == null) {
					dummyTex = Resources.Load("Textures/Gallery/dummy_" + InfoProvider.ThumbSize.x) as Texture2D;
				}
				return dummyTex;
			}
		}
		
		public override void Awake()
		{
			base.Awake();
		}
		
		// Override this events
		// -------------------------------------------
		public override int ItemCount(int section)
		{
			// Ceiling division relying on picsInRow from OnLayout: 10 pictures at 4 per row give
			// (10 + 3) / 4 = 3 rows, the last partly filled.
			int rows = (infoProvider.galleryDescription.Count + picsInRow - 1) / picsInRow;
			Debug.Log("Items count = " + rows);
			return rows;
		}

		public override Control CreateItem(int section, int index)
		{
			Debug.Log("Create item " + section + " " + index + ", picsInRow = " + picsInRow);

			GameObject parentObject = new GameObject();
			Control control = parentObject.AddComponent<Control>();
			parentObject.transform.parent = this.gameObject.transform;
			
			control.Anchor = new Control.anchor[]{Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
			
			for (int i = 0; i < picsInRow ; i++ ) {
				// Row 2 at 4 per row covers pictures 8 to 11; the last row stops early at the end
				// of the list.
				int imageIndex = picsInRow * index + i;
				Debug.Log("Create image with index " + imageIndex);
				if (imageIndex >= infoProvider.galleryDescription.Count) {
					break;
				}
				
				string imageId = infoProvider.galleryDescription[imageIndex].id;

				GameObject thumbParent = new GameObject();
				// ThumbUpdate looks up this exact "thumb" + index name to find the sprite later.
				thumbParent.name = "thumb" + imageIndex;
				Sprite thumb = thumbParent.AddComponent<Sprite>();
				thumbParent.transform.parent = parentObject.transform;
				
				GameObject buttonObject = new GameObject();
				buttonObject.name = "button" + imageIndex;
				Button button = buttonObject.AddComponent<Button>();
				
				button.transform.position = new Vector3(0.0f, 0.0f, -5.0f);
				button.transform.parent = thumbParent.transform;

				// The placeholder uses the alpha material, which is replaced by SimpleColored once
				// the real texture arrives.
				Material mat = Instantiate(Resources.Load("Materials/SimpleColoredAlpha")) as Material;
				thumb.SetMaterial(mat);
				thumb.SetTexture(DummyTex);

				string path = InfoProvider.imagePath(imageId, true, false);
				Debug.Log("Thumb path = " + path);
				if (File.Exists(path)) {
					TextureLoader.LoadTextureDirect("file://" + path, 
							delegate(Texture2D texture) {
						// The load finishes later, so the row may have been destroyed by then.
						if(texture != null && thumb != null) {
							texture.wrapMode = TextureWrapMode.Clamp;
							mat = Instantiate(Resources.Load("Materials/SimpleColored")) as Material;
							thumb.SetMaterial(mat);
							thumb.SetTexture(texture);
						}

					});
				}
				else {
					Debug.Log("File not exists: " + path);
					// The placeholder stays until ThumbUpdate loads the downloaded file.
					infoProvider.DownloadIfRequired(imageId, true);
				}
				
				thumb.uv_width = 1.0f;
				thumb.uv_height = 1.0f;
				thumb.uv_size = Vector2.one;

				thumb.Anchor = new Control.anchor[]
				{
					Control.anchor.MIN_SIDE, Control.anchor.CENTER
				};
				float w = size.x;
				float step = w / picsInRow;
				// Centres the thumbnail in its slot: width 600 at 4 per row gives step 150, so a
				// 128-wide thumb in slot 1 starts at 150 + 11 = 161.
				thumb.BorderMin.x = step * i + (step - thumbSizeX) / 2.0f;
				thumb.DesignSize = InfoProvider.ThumbSize;

				button.Anchor = new Control.anchor[]
				{
					Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE
				};
				button.MouseControl = true;
				
				// imageIndex is declared inside the loop, so each closure keeps its own picture
				// index.
				button.OnButtonClick = delegate(Button who) {
					Debug.Log("Button clicked " + imageId);
					GameObject infoView = GameObject.Find("InfoView");
					if (infoView != null) {
						InfoView view = infoView.GetComponent<InfoView>();
						view.ShowBigGallery(imageIndex);
					}
				};
			}
			
			return control;
		}
		
		public override float GetItemSpace(int section, int index)
		{
			// Row height is the thumbnail height plus 4 units of spacing.
			return InfoProvider.ThumbSize.y + 4.0f;
		}
		
		public override void OnItemClick(int section, int index)
		{
		}
		
		public void ThumbUpdate(string imageId) {
			Debug.Log("Thumb update: " + imageId + ", path = " + InfoProvider.imagePath(imageId, true, false));
			
			int index = infoProvider.galleryDescription.FindIndex(delegate (GalleryPictureData gpd) {
				return gpd.id == imageId;});
			
			if (index < 0 || index >= infoProvider.galleryDescription.Count) {
				return;
			}
			
			// Maps the picture to its row: picture 9 at 4 per row is in row 2.
			Control control = GetItem(0, index / PicsInRow);
			
			if (control != null) {
				GameObject item = control.gameObject;
				
				Sprite thumb = item.transform.Find("thumb" + index).GetComponent<Sprite>();

				string path = InfoProvider.imagePath(imageId, true, false);
				if (File.Exists(path)) {
					TextureLoader.LoadTextureDirect("file://" + path, 
							delegate(Texture2D texture) {
						// The row may have been destroyed while the thumb loaded.
						if(texture != null && thumb != null) {
							Material mat = Instantiate(Resources.Load("Materials/SimpleColored")) as Material;
							thumb.SetMaterial(mat);
							thumb.SetTexture(texture);
						}
					});
				}
			}
		}
		
		public override void OnLayout()
		{
			Vector2 s = size;
			if (prevSize != s) {
				prevSize = s;
				
				thumbSizeX = InfoProvider.ThumbSize.x;
				float step = thumbSizeX * 1.1f;
				// Slots are 10% wider than a thumb, and there is at least one per row: width 300
				// with thumbs 128 wide gives step 140.8, so 2 per row.
				picsInRow = Math.Max((int)(size.x / step), 1);
				Debug.Log("Layout gallery list - pics in row = " + picsInRow);
				// Rows built with the old count no longer match, so the content is rebuilt and
				// scrolled back to the top.
				ResetContent();
				ScrollToItem(0, 0, false);
			}
			base.OnLayout();
		}
		
		public int PicsInRow
		{
			get
			{
				// Uses the same formula as OnLayout, but from the current size instead of the
				// cached value.
				float step = InfoProvider.ThumbSize.x * 1.1f;
				return Math.Max((int)(size.x / step), 1);
			}
		}
		
		public override void OnEnableImplEvrerel()
		{
			// The clipping panel is switched on and off together with the list.
			this.clippingPanel.SetActive(true);
			base.OnEnableImplEvrerel();
		}
		
		public override void OnDisableImplEvrerel()
		{
			this.clippingPanel.SetActive(false);
			base.OnDisableImplEvrerel();
		}
	}
}
