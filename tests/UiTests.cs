/*
 * Tests the touch and layout layer on its own. Start resets the engine, unregisters every
 * MouseManager handler and fixes the screen at 1024×768. Make builds controls, and Frame sets
 * touches, steps the engine and then runs MouseManager.Update. View records every gesture callback
 * and keeps the latest deltas, so tests compare its log against the expected sequence. Other tests
 * check anchors and borders, localization lookup, style values per mode, and CroppedSprite UVs.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using UnityEngine;
using Xunit;
using Sprite = Evrerel.Interface.Sprite;

namespace Tests
{
	public class UiTests
	{
		// A full-screen control that takes every gesture, as the solar-system view does.
		class View : Control
		{
			/// <summary>
			/// Gesture names in arrival order; wheel entries carry their dy value.
			/// </summary>
			public readonly List<string> Log = new List<string>();
			public Vector2 Delta;
			public Vector2[] Deltas;
			public override void OnBegin(Vector2 pos) { Log.Add("begin"); }
			public override void OnMove(Vector2 pos, Vector2 delta) { Log.Add("move"); Delta = delta; }
			public override void OnEnd() { Log.Add("end"); }
			public override void OnClick(Vector2 pos) { Log.Add("click"); }
			public override void OnSlide(Vector2 pos, Vector2 delta, float dt) { Log.Add("slide"); Delta = delta; }
			public override void OnWheel(float dy) { Log.Add("wheel " + dy); }
			public override void OnMove2(Vector2[] pos, Vector2[] delta) { Log.Add("move2"); Deltas = delta; }
		}

		static void Start()
		{
			Engine.Reset();
			MouseManager.UnregisterAll();
			Screen.width = 1024;
			Screen.height = 768;
		}

		static Touch T(int finger, float x, float y, TouchPhase phase)
		{
			// No delta is set, so the drag test shows that moves come from position changes
			// between frames.
			return new Touch { fingerId = finger, position = new Vector2(x, y), phase = phase };
		}

		// One frame with these touches, input pumped as the program does.
		static void Frame(params Touch[] touches)
		{
			Input.SetTouches(touches);
			Engine.Step();
			// Gestures go out only when MouseManager.Update runs after the frame's input is set.
			MouseManager.Update();
		}

		static T Make<T>(string name, Vector2 size, Transform parent = null) where T : Control
		{
			var go = new GameObject(name);
			if (parent != null)
				go.transform.parent = parent;
			var c = go.AddComponent<T>();
			c.DesignSize = size;
			return c;
		}

		static View MakeView()
		{
			var view = Make<View>("SolarSystem", Vector2.zero);
			// With zero design size and both-side anchors, layout stretches the view over the
			// whole screen, so it receives gestures nothing else claims.
			view.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
			view.Layout(null);
			return view;
		}

		[Fact]
		public void ButtonTapClicksAndAPressDraggedAwayDoesNot()
		{
			Start();
			var button = Make<Button>("SearchButton", new Vector2(100, 40));
			button.Layout(null);
			int clicks = 0;
			button.OnButtonClick = b => clicks++;

			Frame(T(0, 512, 384, TouchPhase.Began));
			// The button sits at the screen centre (512, 384), so a press and release there is one
			// click.
			Frame(T(0, 512, 384, TouchPhase.Ended));
			Assert.Equal(1, clicks);

			Frame(T(0, 512, 384, TouchPhase.Began));
			// Dragged off the button before release, the press gives no click.
			Frame(T(0, 800, 384, TouchPhase.Moved));
			Frame(T(0, 800, 384, TouchPhase.Ended));
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void DragMovesByTheFingerDeltaAndAFlingEndsInSlide()
		{
			Start();
			var view = MakeView();
			Frame(T(0, 100, 100, TouchPhase.Began));
			Frame(T(0, 130, 100, TouchPhase.Moved));
			// Each move reports the position change since the previous frame: 30 across, then (20,
			// 10).
			Assert.Equal(new Vector2(30, 0), view.Delta);
			Frame(T(0, 150, 110, TouchPhase.Moved));
			Assert.Equal(new Vector2(20, 10), view.Delta);
			Frame(T(0, 150, 110, TouchPhase.Ended));
			// A release straight after moving produces a slide before end.
			Assert.Equal(new[] { "begin", "move", "move", "slide", "end" }, view.Log);
		}

		[Fact]
		public void TwoFingersWheelAndUnclaimedTapsReachTheViewBehind()
		{
			Start();
			var view = MakeView();
			var hud = Make<Control>("HUD", Vector2.zero);
			hud.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
			var button = Make<Button>("MenuButton", new Vector2(100, 40), hud.transform);
			hud.Layout(null);

			Frame(T(0, 10, 10, TouchPhase.Began));
			Frame(T(0, 10, 10, TouchPhase.Ended));
			// A tap away from the button reaches the view as begin, click and end.
			Assert.Equal(new[] { "begin", "click", "end" }, view.Log);
			Frame(T(0, 512, 384, TouchPhase.Began));
			Frame(T(0, 512, 384, TouchPhase.Ended));
			// A tap on the centred button adds nothing to the view's log.
			Assert.Equal(3, view.Log.Count);

			view.Log.Clear();
			Frame(T(0, 100, 100, TouchPhase.Began), T(1, 200, 100, TouchPhase.Began));
			Frame(T(0, 90, 100, TouchPhase.Moved), T(1, 220, 100, TouchPhase.Moved));
			// Two fingers give one move2 with a delta for each finger, and neither a click nor a
			// one-finger move.
			Assert.Equal(new[] { new Vector2(-10, 0), new Vector2(20, 0) }, view.Deltas);
			Frame(T(0, 90, 100, TouchPhase.Ended), T(1, 220, 100, TouchPhase.Ended));
			Assert.DoesNotContain("click", view.Log);
			Assert.DoesNotContain("move", view.Log);

			view.Log.Clear();
			Input.mousePosition = new Vector3(50, 50, 0);
			Input.SetAxis("Mouse ScrollWheel", 0.5f);
			Frame();
			// With no touches, the mouse wheel axis reaches the view once with its value.
			Assert.Equal(new[] { "wheel 0.5" }, view.Log);
		}

		[Fact]
		public void AnchorsAndBordersPlaceAControlOnTwoScreenSizes()
		{
			Start();
			var panel = Make<Control>("Panel", new Vector2(100, 50));
			panel.Anchor = new[] { Control.anchor.MAX_SIDE, Control.anchor.MIN_SIDE };
			panel.BorderMax.x = 10;
			panel.BorderMin.y = 20;
			var bar = Make<Control>("Bar", new Vector2(0, 10), panel.transform);
			bar.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.CENTER };
			bar.BorderMin.x = bar.BorderMax.x = 5;

			panel.Layout(null);
			// At 1024×768 the panel's left edge is 1024 − 10 − 100 = 914 and its bottom 20. Its
			// centre (964, 45) minus the screen centre (512, 384) is (452, −339).
			Assert.Equal(new Vector3(452, -339, 0), panel.transform.position);
			// The bar stretches to the panel width minus 5 on each side: 100 − 10 = 90.
			Assert.Equal(new Vector2(90, 10), bar.get_size(true));
			Assert.Equal(new Rect(914, 20, 100, 50), panel.ScreenPixelRect);

			Screen.width = 800;
			Screen.height = 600;
			panel.Layout(null);
			// At 800×600 the centre is (800 − 10 − 50 − 400, 20 + 25 − 300) = (340, −255), and the
			// centred bar shares it.
			Assert.Equal(new Vector3(340, -255, 0), panel.transform.position);
			Assert.Equal(new Vector3(340, -255, 0), bar.transform.position);
		}

		[Fact]
		public void LocalizationFindsItsTablesAndReturnsMissingKeys()
		{
			Assert.Equal("Full version", Localization.Localize("NAG_SCREEN_TITLE"));
			// The same key is found in the "store" table but not in "movies", where the key itself
			// comes back.
			Assert.Equal("Share to unlock", Localization.Localize("SOCIAL_buttons", "store"));
			Assert.Equal("NO_SUCH_KEY", Localization.Localize("NO_SUCH_KEY"));
			Assert.Equal("SOCIAL_buttons", Localization.Localize("SOCIAL_buttons", "movies"));
		}

		[Fact]
		public void StylesGiveColourAndFontSizePerMode()
		{
			var styles = Styles.Instance;
			try
			{
				Assert.Equal(new Color(1, 1, 1, 1), styles.ColorByKey("button"));
				Assert.Equal(16, styles.FontSizeByKey("caption"));
				styles.CurrentModeTag = "anaglyph";
				Assert.Equal(new Color(1, 64 / 255f, 64 / 255f, 1), styles.ColorByKey("text"));
				Assert.Equal(20, styles.FontSizeByKey("title"));
			}
			finally
			{
				// Styles.Instance is shared, so the normal mode is restored even when an assertion
				// fails.
				styles.CurrentModeTag = "normal";
			}
		}

		[Fact]
		public void CroppedSpriteFitsItsTextureToTheCropMode()
		{
			Start();
			var root = new GameObject("Banner");
			var sprite = Make<Sprite>("Sprite", Vector2.zero, root.transform);
			sprite.SetTexture(new Texture2D(200, 200));
			var cropped = root.AddComponent<CroppedSprite>();
			cropped.DesignSize = new Vector2(100, 50);
			cropped.CropMode = CropMode.HorizontalBanner;
			cropped.Layout(null);
			// A square texture fitted to the 100 width of a 2:1 banner keeps half its height,
			// centred: (1 − 0.5) / 2 = 0.25 off the top.
			Assert.Equal(0.25f, sprite.uv_top);
			Assert.Equal(0.5f, sprite.uv_height);
			Assert.Equal(1f, sprite.uv_width);
			Assert.Equal(new Vector2(100, 50), cropped.ImageSize);

			cropped.DesignSize = new Vector2(100, 200);
			cropped.CropMode = CropMode.CropY;
			cropped.Layout(null);
			// For CropY in a 100×200 box, the square texture is shown at 100×100 from its top.
			Assert.Equal(new Vector2(100, 100), cropped.ImageSize);
			Assert.Equal(0f, sprite.uv_top);
		}
	}
}
