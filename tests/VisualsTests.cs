/*
 * Tests for image texture loading and its reference-counted cache, resource loading through the
 * dispatcher, timeline posing of animation tracks, line registration with a renderer, and clip
 * looping. Each test starts with Engine.Reset and advances frames with Engine.Step or Engine.Run
 * wherever the outcome depends on updates. Image tests write the same embedded PNG to the temp
 * folder under a per-test name, so no two tests share a file.
 */
using System;
using System.IO;
using Evrerel;
using Liba;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class VisualsTests
	{
		// A real 3x2 RGBA PNG.
		const string Png3x2 = "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR4nGP4z8DQAMMMyBwAeUMI+1ncJ2gAAAAASUVORK5CYII=";

		/// <summary>
		/// Overwrites any earlier file of the same name and returns its full path.
		/// </summary>
		static string WritePng(string name)
		{
			var path = Path.Combine(Path.GetTempPath(), "visuals-" + name + ".png");
			File.WriteAllBytes(path, Convert.FromBase64String(Png3x2));
			return path;
		}

		/// <summary>
		/// Keeps only the last channel and value it was given, so the test sees the final call.
		/// </summary>
		class Recorder : AnimateGenericResponder
		{
			public int channel;
			public float value;
			public void Animate(int channel, float value) { this.channel = channel; this.value = value; }
		}

		[Fact]
		public void TextureLoadFromAnImageFileGivesATextureOfItsSizeAndCallsBack()
		{
			Engine.Reset();
			var path = WritePng("load");
			Texture loaded = null;
			// No frame is stepped before the asserts, so the test expects the callback to have run
			// by the time GetTexture returns.
			TextureManager.Instance.GetTexture(path, 512, t => loaded = t);

			Assert.NotNull(loaded);
			Assert.Equal(3, loaded.width);
			Assert.Equal(2, loaded.height);
			Assert.Equal(TextureFormat.RGBA32, ((Texture2D)loaded).format);
			// The cache lookup must hand back the very instance the callback got.
			Assert.Same(loaded, TextureManager.Instance.GetTextureSimple(path, 512));
		}

		[Fact]
		public void ATextureThatCannotBeReadDoesNotHoldUpTheNextLoad()
		{
			Engine.Reset();
			var path = WritePng("after-missing");
			Texture loaded = null;
			// This file is never written, so it cannot be read; the test passes only if the next
			// request still calls back.
			TextureManager.Instance.GetTexture(Path.Combine(Path.GetTempPath(), "visuals-missing.png"), 512);
			TextureManager.Instance.GetTexture(path, 512, t => loaded = t);

			Assert.NotNull(loaded);
		}

		[Fact]
		public void TextureStaysCachedWhileReferencedAndIsDroppedAtTheLastRelease()
		{
			Engine.Reset();
			var path = WritePng("refs");
			var manager = TextureManager.Instance;
			manager.AddRef(path, 256);
			manager.GetTexture(path, 256);
			manager.AddRef(path, 256);
			manager.AddRef(path, 256);
			var texture = manager.GetTextureSimple(path, 256);

			// The first release leaves the texture cached; the test expects the second to drop it.
			manager.RemoveRef(path, 256);
			Assert.Same(texture, manager.GetTextureSimple(path, 256));
			manager.RemoveRef(path, 256);
			Assert.Null(manager.GetTextureSimple(path, 256));
			Assert.True(manager.FileExists(path));
			// An empty path reports no file.
			Assert.False(manager.FileExists(""));
		}

		[Fact]
		public void ResourcesLoaderCountsReferencesAndLoadsAsyncThroughTheDispatcher()
		{
			Engine.Reset();
			Resources.RegisterPrefab("VisualsTest/Thing", go => { });
			Dispatcher.EnsureDispatcher();
			var first = UnityResourcesLoader.Load("VisualsTest/Thing");
			UnityEngine.Object async = null;
			UnityResourcesLoader.LoadAsync("VisualsTest/Thing", o => async = o);
			// LoadAsync does not call back at once; the frames run next give the dispatcher its
			// turn.
			Assert.Null(async);
			Engine.Run(3);

			Assert.Same(first, async);
			// Load and LoadAsync each took a reference, so two Unload calls release both.
			UnityResourcesLoader.Unload(first);
			UnityResourcesLoader.Unload(first);
			// One Unload too many is only logged.
			UnityResourcesLoader.Unload(first);
		}

		[Fact]
		public void MovieTimelinePosesEveryTrackAtThePositionOfItsLongestTrack()
		{
			Engine.Reset();
			var go = new GameObject("track");
			var light = go.AddComponent<Light>();
			var animateLight = go.AddComponent<AnimateLight>();
			animateLight.Bind(AnimateChannel.Intensity, new AnimationCurve(new Keyframe(0, 0), new Keyframe(4, 8)));
			var generic = go.AddComponent<AnimateGeneric>();
			var recorder = new Recorder();
			generic.responder = recorder;
			generic.channel = 3;
			generic.curve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 5));
			var shown = new GameObject("shown");
			var activity = shown.AddComponent<AnimateObjectActivity>();
			activity.curve = new EnvelopeBoolean();
			activity.curve.AddKey(0, false);
			activity.curve.AddKey(1.5f, true);
			activity.curve.AddKey(3, false);
			Engine.Step();

			var timeline = new Liba.Animation();
			timeline.Add(animateLight);
			timeline.Add(generic);
			timeline.Add(activity);
			// Position is a fraction of the longest track, the four-second light curve: 0.5 gives
			// time 2, so intensity 4, the one-second generic curve held at its end value 5, and
			// activity true inside its 1.5 to 3 window.
			timeline.Position = 0.5f;

			Assert.Equal(4f, light.intensity, 3);
			Assert.Equal(3, recorder.channel);
			Assert.Equal(5f, recorder.value, 3);
			Assert.True(shown.activeSelf);
			// 0.25 gives time 1, before the activity turns on at 1.5.
			timeline.Position = 0.25f;
			Assert.False(shown.activeSelf);
		}

		// A line registers with the renderer when made and leaves it when destroyed, so the next
		// draw reads no destroyed line.
		[Fact]
		public void ADestroyedLineLeavesItsRenderer()
		{
			Engine.Reset();
			var renderer = new GameObject("camera", typeof(Camera)).AddComponent<GLLineRenderer>();
			var line = new GameObject("Line").AddComponent<GLLine>();
			// Assert.Single returns the only line, which must be the one just made.
			Assert.Same(line, Assert.Single(renderer.Lines));
			UnityEngine.Object.Destroy(line.gameObject);
			Engine.Step();
			Assert.Empty(renderer.Lines);
		}

		[Fact]
		public void AnimateLoopPlaysTheClipsOneAfterAnother()
		{
			Engine.Reset();
			var go = new GameObject("loop");
			// The object stays inactive until both clips and the loop component are in place, so
			// the loop starts with both clips present.
			go.SetActive(false);
			var animation = go.AddComponent<UnityEngine.Animation>();
			foreach (var name in new[] { "a", "b" })
			{
				var clip = new AnimationClip();
				clip.SetCurve("", typeof(Transform), "m_LocalPosition.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1)));
				animation.AddClip(clip, name);
			}
			go.AddComponent<SLW_AnimateLoop>();
			go.SetActive(true);

			// Each clip lasts half a second, so after ten frames the first still plays and after
			// thirty more the second has taken over.
			Engine.Run(10);
			Assert.True(animation.IsPlaying("a"));
			Assert.False(animation.IsPlaying("b"));
			Engine.Run(30);
			Assert.False(animation.IsPlaying("a"));
			Assert.True(animation.IsPlaying("b"));
		}
	}
}
