// The movie levels' prefabs and assets that Resources.Load returns, each with the components, children and
// values its callers look up, and the levels themselves.
using Evrerel.Interface;
using UnityEngine;

namespace Start
{
	public static partial class Prefabs
	{
		static void RegisterMovies()
		{
			Levels.Register();
			// The movie controls: close, play/pause, voice-over and subtitle switches, the seek slider
			// along the bottom with its thumb, and the timer.
			Resources.RegisterPrefab("UI/MovieInterface", go =>
			{
				go.AddComponent<MovieInterface>().Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
				Place(MainScene.Child(go, "TimerText").AddComponent<SpriteText>(), Control.anchor.MAX_SIDE, Control.anchor.MAX_SIDE, 160f);
				Place(MainScene.Child(go, "CloseButton").AddComponent<Button>(), Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE, 44f);
				Place(MainScene.Child(go, "PlaybackCheckBox").AddComponent<CheckBox>(), Control.anchor.MIN_SIDE, Control.anchor.MIN_SIDE, 44f);
				Place(MainScene.Child(go, "AudioCheckBox").AddComponent<CheckBox>(), Control.anchor.MAX_SIDE, Control.anchor.MIN_SIDE, 44f).BorderMax.x = 64f;
				Place(MainScene.Child(go, "TextCheckBox").AddComponent<CheckBox>(), Control.anchor.MAX_SIDE, Control.anchor.MIN_SIDE, 44f);
				var slider = MainScene.Child(go, "MovieSlider");
				MainScene.Child(slider, "MovieSliderButton");
				var bar = Place(slider.AddComponent<Slider>(), Control.anchor.BOTH_SIDE, Control.anchor.MIN_SIDE, 44f);
				bar.BorderMin.x = 64f;
				bar.BorderMax.x = 128f;
			});
			Resources.RegisterPrefab("MovieTexts/MovieTitle", go => go.AddComponent<SpriteText>().BaseCharacterSize = 32f);
			Resources.RegisterPrefab("MovieTexts/MovieSubtitle", go =>
			{
				var text = go.AddComponent<SpriteText>();
				text.Anchor = new[] { Control.anchor.CENTER, Control.anchor.MIN_SIDE };
				text.BorderMin.y = 70f;
			});
			for (int i = 1; i <= Levels.MovieCount; i++)
			{
				Resources.Register("Sounds/Movies/Movie0" + i, () => new AudioClip { length = Levels.MovieLength });
				Resources.Register("Textures/Interface/Movies/Movie0" + i, () => new Texture2D(64, 64));
			}
			for (int i = 0; i < Levels.SceneCount; i++)
				Resources.Register("Textures/Interface/Scenes/Scene0" + i, () => new Texture2D(64, 64));
		}

		// A control of the size, anchored with a 10-unit border.
		static T Place<T>(T control, Control.anchor x, Control.anchor y, float size) where T : Control
		{
			control.DesignSize = new Vector2(size, 44f);
			control.Anchor = new[] { x, y };
			control.BorderMin = control.BorderMax = new Vector2(10f, 10f);
			return control;
		}
	}
}
