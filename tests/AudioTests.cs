/*
 * Drives the Audio singleton frame by frame. Engine.Reset gives a fresh engine, and Engine.Run(n)
 * runs n frames (60 a second, as the clip-length step counts). The sound and music settings are
 * replaced by lambdas over a local flag.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AudioTests
	{
		// Sounds/sounds.json lists two clips per category, so no clip may play twice in a row.
		[Fact]
		public void ClicksAlternateTheButtonsClipsAndMusicFollowsItsSetting()
		{
			Engine.Reset();
			bool music = false;
			var audio = Audio.Instance;
			audio.IsSoundsOn = () => true;
			audio.IsMusicOn = () => music;
			// lastIndices holds, per category, the index of the clip played last.
			var last = (Dictionary<string, int>)typeof(Audio).GetField("lastIndices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
			var picks = new List<int>();
			for (int i = 0; i < 3; i++)
			{
				Audio.PlayClick();
				picks.Add(last["Buttons"]);
			}
			// With two clips, the indices must alternate, for example 0, 1, 0.
			Assert.Equal(new[] { picks[0], 1 - picks[0], picks[0] }, picks);

			var source = audio.GetComponent<AudioSource>();
			Engine.Run(30);
			Assert.False(source.isPlaying);
			music = true;
			Engine.Run(30);
			var track = source.clip.name;
			Assert.True(source.isPlaying);
			music = false;
			Engine.Run(30);
			// Half a second after music is turned off, the track fades at below full volume; 40
			// frames later it has stopped, with Volume back at 1.
			Assert.True(source.isPlaying && Audio.Volume < 1);
			Engine.Run(40);
			Assert.False(source.isPlaying);
			Assert.Equal(1f, Audio.Volume);
			music = true;
			Engine.Run(30);
			Assert.True(source.isPlaying);
			Assert.NotEqual(track, source.clip.name);
			// A track that has played to its end makes way for the other.
			track = source.clip.name;
			// Runs the clip's length in frames, plus half a second.
			Engine.Run((int)(source.clip.length * 60) + 30);
			Assert.True(source.isPlaying);
			Assert.NotEqual(track, source.clip.name);
		}

		[Fact]
		public void PauseMutesAndOnlyAResumeFromSilenceFadesBackIn()
		{
			Engine.Reset();
			var audio = Audio.Instance;
			audio.IsMusicOn = () => false;
			// A resume without an earlier pause leaves Volume at 1. After a pause, the resume
			// holds 0 for 100 frames and reaches 1 by 200.
			audio.gameObject.SendMessage("OnApplicationPause", false);
			Assert.Equal(1f, Audio.Volume);
			audio.gameObject.SendMessage("OnApplicationPause", true);
			Assert.Equal(0f, Audio.Volume);
			audio.gameObject.SendMessage("OnApplicationPause", false);
			Engine.Run(100);
			Assert.Equal(0f, Audio.Volume);
			Engine.Run(100);
			Assert.Equal(1f, Audio.Volume, 2);
		}
	}
}
