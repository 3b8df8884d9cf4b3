/*
 * Static helpers for the store screen. They cover a width check read once from Android display
 * metrics, the rules for when a store entry's button is shown, captions built from an entry's
 * button state and progress, color conversion from channel lists, and file copies out of streaming
 * assets. Both button updaters share the same rule for disabling pack entries before they pass the
 * entry to the button.
 */
using UnityEngine;
using System.IO;
using System;

namespace Evrerel.Interface
{
	public class StoreUtils
	{
		/// <summary>
		/// Computed once, when the class is first used. A width of 600 dp or more counts as light,
		/// and IsTablet reports the same value.
		/// </summary>
		static bool isLight = AndroidScreenWidthDP >= 600;
		
		static float AndroidScreenWidthDP{
			get{
				var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				var resources = activity.Call<AndroidJavaObject>("getResources");
				var displayMetrics = resources.Call<AndroidJavaObject>("getDisplayMetrics");
				// Width in dp is pixels divided by density, so 1200 px at density 2.0 gives 600
				// dp.
				var widthDP = displayMetrics.Get<int>("widthPixels")/displayMetrics.Get<float>("density");
				Debug.Log("AndroidScreenWidthDP " + widthDP);
				return widthDP;
			}
		}
		
		public static bool IsLight{
			get{ return isLight; }
		}
		
		public static bool IsTablet{
			get{ return IsLight; }
		}
		
		public static bool IsPortrait{
			get { return Screen.height > Screen.width; }
		}
		/// <summary>
		/// An entry with children is disabled in two cases: it is not installed and all its
		/// children are already bought, or it is in any other state and pack progress is off.
		/// </summary>
		public static void UpdateActionButton(StoreActionButton button, StoreEntry se, bool immediately){
			bool needDisable = false;
			if(se.HasChildren){
				if(se.State == StoreItemState.NotInstalled){
					if (StoreProvider.Instance.BoughtAllChildren (se)){
						needDisable = true; }
				} else if (!StoreProvider.Instance.PackProgressEnabled){
					needDisable = true;
				}
			}
			
			// && binds tighter than ||, so this reads as (installed and cannot open) or not
			// supported by the device.
			if(se.State == StoreItemState.Installed && !se.canOpen || !se.SupportedByDevice){
				needDisable = true;
			}
			
			button.SwitchState(se, immediately);
			button.SetActive(!needDisable);
		}
		
		public static void UpdateStoreButton(StoreButton button, StoreEntry se, bool immediately){
			bool needDisable = false;
			if(se.HasChildren){
				if(se.State == StoreItemState.NotInstalled){
					if (StoreProvider.Instance.BoughtAllChildren (se)){
						needDisable = true; }
				} else if (!StoreProvider.Instance.PackProgressEnabled){
					needDisable = true;
				}
			}
				
			var caption = GetButtonCaption (se);
			// The second argument is true whenever immediately is set, and otherwise equals
			// needDisable.
			button.SetCaption(caption, immediately ? true : needDisable);
			button.SetActive(!needDisable);
		}
		
		public static string GetButtonCaption(StoreEntry se){
			switch (se.ButtonState) {
				case StoreActionButtonState.Buy:
					if(se.UnlockMode == UnlockMode.Buy && se.SellPriceAvailable){
						return se.SellPrice;
					} else {
						return Localization.Localize("SOCIAL_buttons", "store");
					}
				case StoreActionButtonState.Open:
					return se.canOpen ? Localization.Localize("Open", "store") : Localization.Localize("Installed", "store");
				case StoreActionButtonState.Wait:
					return Localization.Localize("Waiting", "store");
				case StoreActionButtonState.Download:
					// Progress is a fraction. 0.456 floors to 45 and gives the Pause caption with
					// " (45%)", while exactly 100 gives the Extracting caption.
					int percent = Mathf.FloorToInt(se.Progress * 100);
					var percentStr = string.Format(" ({0}%)", percent);
					if(percent == 100){
						return Localization.Localize("Extracting", "store");
					}
					return Localization.Localize("Pause", "store") + percentStr;
				case StoreActionButtonState.Pause:
					// A paused entry at 0 shows Install or Update and at 1 shows Extract. In
					// between, for example at 0.3, it shows Resume or Update followed by " (30%)".
					if(se.Progress == 0){
						return se.PrevInstalled ? Localization.Localize ("Update", "store") : Localization.Localize("Install", "store");
					} else if(se.Progress == 1){
						return Localization.Localize("Extract", "store");
					}
					int percentPaused = Mathf.FloorToInt(se.Progress * 100);
					var percentStrPaused = string.Format(" ({0}%)", percentPaused);
					return se.PrevInstalled ? Localization.Localize ("Update", "store") + percentStrPaused : Localization.Localize ("Resume", "store") + percentStrPaused;
				default:
					return "HZ";
			}
		}
		
		public static void SetStoreButtonWithStoreEntry(StoreActionButton button, StoreEntry se){
			// A disabled entry is shown in buy mode, whatever its own unlock mode is.
			if (!se.enabled){
				button.UnlockMode = UnlockMode.Buy;
			} else {
				button.UnlockMode = se.UnlockMode;
			}
			UpdateActionButton (button, se, immediately:true);
		}
		
		public static void ColorizeIfUpdated(Colored source, Colored destination){
			// Only a changed color or tag causes the destination to be restyled with the current
			// style lookups.
			if(source.color != destination.color || source.colorTag != destination.colorTag){
				destination.color = source.color;
				destination.colorTag = source.colorTag;
				Utils.ChangeStyleRecursively(destination.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			}
		}
		
		public static Color ToColor(object value){
			var channels = value as System.Collections.Generic.List<object>;
			if(channels == null){
				return Color.white;
			}
			
			// Each of the four channels must be a boxed long from 0 to 255, so 255 gives 1.0 and
			// 51 gives 0.2. Anything that is not a list gives white.
			var r = (long)channels[0] / 255f;
			var g = (long)channels[1] / 255f;
			var b = (long)channels[2] / 255f;
			var a = (long)channels[3] / 255f;
			return new Color(r,g,b,a);
		}
		
		/// <summary>
		/// The bytes are written as they are read, so binary files copy unchanged. A null load writes
		/// nothing. Exceptions are logged, not rethrown.
		/// </summary>
		public static void CopyFileFromStreamingAssets(string src_path, string dst_path){
			try {
				
				byte[] data = Utils.LoadBinaryFromStreamingAssets(Path.Combine(Application.streamingAssetsPath,src_path));
				
				if (data != null) {
					File.WriteAllBytes(dst_path, data);
				}
				
			} catch (System.Exception exception){
				Debug.LogException(exception);
			}
		}
	}
}
