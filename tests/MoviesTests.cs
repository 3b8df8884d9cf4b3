using System;
using System.IO;
using System.Threading;
using Evrerel.Interface;
using UnityEngine;
using Xunit;

namespace Tests
{
	// Movies and 3D scenes, opened from the running main scene through the store gate.
	public class MoviesTests
	{
		const int Movies = 3, Satellites = 1;

		// The item is bought through the billing stand-in; its content comes from the content server.
		static void Buy(string id)
		{
			GooglePlayBilling.GrantPurchase("slw." + id.ToLower());
			MainSceneTests.StepUntil(() => StoreProvider.Instance.ItemInstalled(id));
		}

		static void Tap(Control c)
		{
			MainSceneTests.Tap(c.ScreenPixelRect.center);
		}

		static void Touches(params Touch[] touches)
		{
			Input.SetTouches(touches);
			Engine.Step();
		}

		static Touch T(int finger, Vector2 p, Vector2 delta, TouchPhase phase)
		{
			return new Touch { fingerId = finger, position = p, deltaPosition = delta, deltaTime = 1 / 60f, phase = phase };
		}

		static float Alpha(int text)
		{
			return GameObject.Find("text" + text).GetComponent<SpriteText>().alpha;
		}

		static T Find<T>(string name) where T : Component
		{
			return GameObject.Find(name).GetComponent<T>();
		}

		[Fact]
		public void ABoughtMoviePlaysWithSubtitlesPausesSeeksAndClosesBackToTheSolarSystem()
		{
			MainSceneTests.Run();
			Buy("Movie01");
			SolarWalkUI.Instance.OnSearchViewItemSelected(Movies, "Movie01");
			MainSceneTests.StepUntil(() => FormMovie.Instance != null && FormMovie.Instance.isPlaying);
			var movie = FormMovie.Instance;
			var slider = Find<Slider>("MovieSlider");

			// text0 is the title (0.5-4 s), text1 and text2 the subtitles (5-9.5 s, 12-16 s).
			MainSceneTests.StepUntil(() => movie.time > 7);
			Assert.Equal(new[] { 0f, 1f, 0f }, new[] { Alpha(0), Alpha(1), Alpha(2) });
			Assert.Equal("The Sun holds 99.8% of the mass of the solar system.", Find<SpriteText>("text1").Text);
			MainSceneTests.StepUntil(() => movie.time > 10);
			Assert.Equal(0f, Alpha(1));
			Assert.Equal(movie.Progress, slider.Progress, 2);

			Tap(Find<CheckBox>("PlaybackCheckBox"));
			double paused = movie.time;
			MainSceneTests.Steps(30);
			Assert.False(movie.isPlaying);
			Assert.Equal(paused, movie.time, 3);

			// A tap at three quarters of the slider seeks there and poses the scene.
			var bar = slider.ScreenPixelRect;
			MainSceneTests.Tap(new Vector2(bar.x + bar.width * 0.75f, bar.center.y));
			Assert.Equal(0.75f, movie.Progress, 2);
			Assert.Equal(-20f, GameObject.Find("MainCamera").transform.localPosition.z, 0);

			// Near the end the movie rewinds to the start and stops.
			movie.Progress = 0.9995f;
			Tap(Find<CheckBox>("PlaybackCheckBox"));
			MainSceneTests.Steps(2);
			Assert.False(movie.isPlaying);
			Assert.Equal(0f, movie.Progress);

			Tap(Find<Button>("CloseButton"));
			MainSceneTests.StepUntil(() => SolarSystem.Instance != null, 200);
			Assert.Null(FormMovie.Instance);
			Assert.Equal(1f, Audio.Volume);
		}

		// Leaving for a movie saves the view; closing it brings the whole solar system back on it.
		[Fact]
		public void ClosingAMovieReturnsToTheBodySelectedBefore()
		{
			var system = MainSceneTests.Run();
			Buy("Movie02");
			system.SetSelectedPlanet(system.mars, false, false);
			MainSceneTests.Steps(100);
			SolarWalkUI.Instance.OnSearchViewItemSelected(Movies, "Movie02");
			MainSceneTests.StepUntil(() => FormMovie.Instance != null && FormMovie.Instance.isPlaying);
			MainSceneTests.Steps(60);
			Tap(Find<Button>("CloseButton"));
			MainSceneTests.StepUntil(() => SolarSystem.Instance != null, 200);
			MainSceneTests.Steps(100);
			Assert.Equal(55, SolarSystem.Instance.AllPlanets.Count);
			Assert.Equal("mars", SolarSystem.Instance.SelectedPlanet.name);
		}

		// A close tapped while the movie is still fading in ends it all the same.
		[Fact]
		public void CloseDuringTheOpeningFadeEndsTheMovie()
		{
			MainSceneTests.Run();
			Buy("Movie01");
			SolarWalkUI.Instance.OnSearchViewItemSelected(Movies, "Movie01");
			MainSceneTests.StepUntil(() => FormMovie.Instance != null && GameObject.Find("CloseButton") != null);
			Tap(Find<Button>("CloseButton"));
			MainSceneTests.StepUntil(() => SolarSystem.Instance != null, 200);
			Assert.Null(FormMovie.Instance);
		}

		[Fact]
		public void ABoughtSceneLoadsFromItsBundleAndTouchesOrbitZoomAndSwirlItsCamera()
		{
			MainSceneTests.Run();
			Buy("Scene01");
			SolarWalkUI.Instance.OnSearchViewItemSelected(Satellites, "Scene01");
			MainSceneTests.StepUntil(() => SLW_SceneMain.Instance != null, 300);
			MainSceneTests.Steps(60);
			Assert.Equal("Mars rover", UnityEngine.Object.FindObjectOfType<DynamicLabel>().Caption);
			Assert.True(RenderSettings.fog);
			var camera = GameObject.Find("Main Camera").transform;
			var start = camera.position;
			Assert.Equal(6f, start.magnitude, 2);

			// One finger dragged across orbits the camera at the same distance.
			var c = new Vector2(512, 384);
			Touches(T(0, c, Vector2.zero, TouchPhase.Began));
			for (int i = 1; i <= 10; i++)
				Touches(T(0, c + new Vector2(10 * i, 0), new Vector2(10, 0), TouchPhase.Moved));
			Touches(T(0, c + new Vector2(100, 0), Vector2.zero, TouchPhase.Ended));
			Touches();
			MainSceneTests.Steps(60);
			Assert.True(Vector3.Angle(start, camera.position) > 10);
			Assert.Equal(6f, camera.position.magnitude, 1);

			// Two fingers spread apart zoom in.
			var left = c - new Vector2(100, 0);
			var right = c + new Vector2(100, 0);
			Touches(T(0, left, Vector2.zero, TouchPhase.Began), T(1, right, Vector2.zero, TouchPhase.Began));
			for (int i = 1; i <= 10; i++)
				Touches(T(0, left - new Vector2(10 * i, 0), new Vector2(-10, 0), TouchPhase.Moved), T(1, right + new Vector2(10 * i, 0), new Vector2(10, 0), TouchPhase.Moved));
			Touches();
			MainSceneTests.Steps(60);
			Assert.True(camera.position.magnitude < 5);

			// Two fingers turning about each other roll the camera about its view.
			var up = camera.up;
			var forward = camera.forward;
			Touches(T(0, left, Vector2.zero, TouchPhase.Began), T(1, right, Vector2.zero, TouchPhase.Began));
			for (int i = 1; i <= 10; i++)
			{
				var r = Quaternion.AngleAxis(3 * i, Vector3.forward) * new Vector3(100, 0, 0);
				var d = Quaternion.AngleAxis(3 * i, Vector3.forward) * new Vector3(0, 5.2f, 0);
				Touches(T(0, c - (Vector2)r, -(Vector2)d, TouchPhase.Moved), T(1, c + (Vector2)r, d, TouchPhase.Moved));
			}
			Touches();
			MainSceneTests.Steps(60);
			Assert.True(Vector3.Angle(up, camera.up) > 10);
			Assert.True(Vector3.Angle(forward, camera.forward) < 1);

			// The target button brings the camera back to its start.
			SceneInterface.Instance.OnTargetClick();
			MainSceneTests.Steps(200);
			Assert.True(Vector3.Distance(start, camera.position) < 0.05f);

			Tap(Find<Button>("CloseButton"));
			MainSceneTests.StepUntil(() => SolarSystem.Instance != null, 200);
			Assert.Null(SLW_SceneMain.Instance);
			Assert.False(RenderSettings.fog);
			// The scene's bundle was let go once the scene had loaded: the level is no longer at hand.
			Application.LoadLevel("Scene01");
			MainSceneTests.Steps(2);
			Assert.Null(SLW_SceneMain.Instance);
			Assert.NotNull(SolarSystem.Instance);
		}

		// A scene whose stored package is missing leads back to the solar system, with the splash gone.
		[Fact]
		public void ASceneWithoutItsStoredPackageReturnsToTheSolarSystem()
		{
			MainSceneTests.Run();
			SolarSystem.Instance.Show3dScene("Scene05");
			MainSceneTests.StepUntil(() => SolarSystem.Instance == null, 100);
			MainSceneTests.StepUntil(() => SolarSystem.Instance != null, 300);
			MainSceneTests.Steps(300);
			Assert.Null(GameObject.Find("iTween Camera Fade"));
			Assert.Null(UnityEngine.Object.FindObjectOfType<SLW_3DScenesManager>());
		}

		// Blocks of an SRT file: hours are dropped, lines of a block are joined, and a bad number line
		// ends the file with the blocks before it kept.
		[Fact]
		public void SubtitleFileParsingDropsHoursAndStopsAtABadNumber()
		{
			Engine.Reset();
			Resources.Register("MovieTexts/edge", () => new TextAsset { text = "1\r\n01:00:02,500 --> 01:00:04,000\r\nOne\r\ntwo\r\n\r\nx\r\n00:00:05,000 --> 00:00:06,000\r\nLost\r\n" });
			var movie = new GameObject("FormMovie");
			movie.SetActive(false);
			var form = movie.AddComponent<FormMovie>();
			form.AnimationObject = new GameObject("AnimationObject", typeof(Animation));
			var clip = new AnimationClip { name = "Take 001" };
			form.AnimationObject.animation.AddClip(clip, clip.name);
			var prefab = new GameObject("MovieSubtitle", typeof(SpriteText));

			form.LoadTexts(prefab, "edge");

			Assert.Equal(1, form.AnimationObject.transform.childCount);
			Assert.Equal("One two", Find<SpriteText>("text0").Text);
			Assert.Equal(4f, clip.length);
			form.AnimationObject.animation.Play();
			foreach (var t in new[] { 2.5f, 3f, 4f })
			{
				form.AnimationObject.animation[clip.name].time = t;
				form.AnimationObject.animation.Sample();
				Assert.Equal(t == 3f ? 1f : 0f, Alpha(0));
			}
		}
	}
}
