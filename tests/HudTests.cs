using System.Linq;
using Evrerel.Interface;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The main scene's interface as a user meets it: the object label, star labels, store alerts
	// and the time wheel.
	public class HudTests
	{
		static Rect RectOf(string path)
		{
			return GameObject.Find(path).GetComponent<Control>().ScreenPixelRect;
		}

		static void Fingers(TouchPhase phase, params Vector2[] at)
		{
			Input.SetTouches(at.Select((p, i) => new Touch { fingerId = i, position = p, phase = phase }).ToArray());
			Engine.Step();
		}

		[Fact]
		public void TheLabelSitsAtTheBottomAGestureOnItPansAndAStarLabelTapFliesThere()
		{
			var system = MainSceneTests.Run();
			var label = RectOf("SolarWalkUI/BottomDynamicButton");
			Assert.Equal(new Vector2(512, 22), label.center);
			Assert.Equal(44, label.height);
			Assert.Equal(768, RectOf("SolarWalkUI/TopDynamicButton").yMax);

			// Two fingers, the first on the label's target button, pan the view.
			var a = RectOf("SolarWalkUI/BottomDynamicButton/TargetButton").center;
			var b = a + new Vector2(200, 100);
			Fingers(TouchPhase.Began, a, b);
			for (int i = 1; i <= 10; i++)
				Fingers(TouchPhase.Moved, a + new Vector2(0, 20 * i), b + new Vector2(0, 20 * i));
			Fingers(TouchPhase.Ended, a + new Vector2(0, 200), b + new Vector2(0, 200));
			Input.SetTouches();
			MainSceneTests.Steps(120);
			Assert.True(Quaternion.Angle(Quaternion.identity, system.QAddRotation) > 5);

			MainSceneTests.Wheel(-3f, 30);
			MainSceneTests.Steps(120);
			var camera = system.SolarCameraManager.StarLabelCamera.camera;
			var star = system.StarLabels._starLabels.First(l => l.gameObject.activeSelf && l.Hide == 1
				&& new Rect(100, 100, 824, 568).Contains(camera.WorldToScreenPoint(l.transform.position)));
			MainSceneTests.Tap(camera.WorldToScreenPoint(star.transform.position));
			MainSceneTests.Steps(200);
			Assert.Equal(star.name, system.SelectedPlanet.name);
			Assert.True(system.SolarCameraManager.Distance < 1e6f);
		}

		[Fact]
		public void AnUnpaidPurchaseShowsTheStoreAlertAndItsOkClosesIt()
		{
			MainSceneTests.Run();
			MainSceneTests.Tap(RectOf("SolarWalkUI/TopDynamicButton/BuyButton").center);
			MainSceneTests.Steps(30);
			var store = Object.FindObjectOfType<StoreView>();
			MainSceneTests.Tap(store.GetChild<Control>("DescriptionView").GetChild<StoreActionButton>("ActionButton").ScreenPixelRect.center);
			MainSceneTests.Steps(30);
			var alert = GameObject.Find("SolarWalkUI/AlertOk").GetComponent<AlertView>();
			Assert.Equal("Store", alert.GetChild<SpriteText>("Title").Text);
			Assert.StartsWith("The store is not available right now", alert.GetChild<SpriteText>("Text").Text);
			MainSceneTests.Tap(RectOf("SolarWalkUI/AlertOk/OkButton").center);
			MainSceneTests.Steps(30);
			Assert.False(alert.gameObject.activeSelf);
			Assert.True(store.IsOpen());
			Assert.Equal(StoreActionButtonState.Buy, StoreProvider.Instance.GetStoreEntryByInAppID("HDearth").ButtonState);
		}

		// The alert of a purchase from a row of the store's list lies over the list: one tap on its OK
		// closes it, and the list behind stays as it was.
		[Fact]
		public void TheAlertsOkOverTheStoresListClosesItAtOneTap()
		{
			MainSceneTests.Run();
			MainSceneTests.Tap(RectOf("SolarWalkUI/StoreButton").center);
			MainSceneTests.Steps(30);
			var store = Object.FindObjectOfType<StoreView>();
			var row = store.GetComponentInChildren<StorePageWithBanner>().GetItem(0, 1);
			MainSceneTests.Tap(row.GetChild<StoreActionButton>("ActionButton").ScreenPixelRect.center);
			MainSceneTests.Steps(30);
			var alert = GameObject.Find("SolarWalkUI/AlertOk");
			MainSceneTests.Tap(RectOf("SolarWalkUI/AlertOk/OkButton").center);
			MainSceneTests.Steps(30);
			Assert.False(alert.activeSelf);
			Assert.False(store.GetChild<Control>("DescriptionView").gameObject.activeSelf);
		}

		// A fling on the wheel leaves it turning: the date runs on at a speed that follows the fling's.
		[Fact]
		public void AFlingOnTheTimeWheelKeepsTheDateRunning()
		{
			MainSceneTests.Run();
			MainSceneTests.Tap(RectOf("SolarWalkUI/TimePicker").center);
			MainSceneTests.Steps(40);
			var wheel = RectOf("SolarWalkUI/TimeSpinner").center;
			double[] days = new double[2];
			for (int i = 0; i < 2; i++)
			{
				MainSceneTests.Drag(wheel, wheel - new Vector2(0, 40 + 80 * i), 4);
				double start = TimeMachineManager.JD;
				MainSceneTests.Steps(60);
				days[i] = TimeMachineManager.JD - start;
				MainSceneTests.Steps(60);
				Assert.Equal(2 * days[i], TimeMachineManager.JD - start, 3);
			}
			Assert.True(days[0] > 1);
			Assert.Equal(3 * days[0], days[1], 3);
		}

		[Fact]
		public void NowModeRunsTheDateASecondASecond()
		{
			MainSceneTests.Run();
			Assert.True(States.isNow);
			double start = TimeMachineManager.JD;
			MainSceneTests.Steps(600);
			Assert.Equal(10, (TimeMachineManager.JD - start) * 86400, 1);
		}

		// "Now" runs the date a second a second after a restart with a fling saved, and again after
		// the mouse wheel on the time wheel has left it.
		[Fact]
		public void NowRunsASecondASecondAfterARestartAndAfterTheWheel()
		{
			MainSceneTests.Run();
			MainSceneTests.Tap(RectOf("SolarWalkUI/TimePicker").center);
			MainSceneTests.Steps(40);
			var wheel = RectOf("SolarWalkUI/TimeSpinner").center;
			MainSceneTests.Drag(wheel, wheel - new Vector2(0, 120), 4);
			Engine.Reset();
			MainSceneTests.Run(200, false);
			MainSceneTests.Tap(RectOf("SolarWalkUI/TimePicker").center);
			for (int i = 0; i < 2; i++)
			{
				double start = TimeMachineManager.JD;
				MainSceneTests.Steps(600);
				Assert.Equal(10, (TimeMachineManager.JD - start) * 86400, 1);
				Input.mousePosition = wheel;
				Input.SetAxis("Mouse ScrollWheel", 0.3f);
				MainSceneTests.Steps(1);
				Input.SetAxis("Mouse ScrollWheel", 0f);
				Assert.False(States.isNow);
				MainSceneTests.Tap(RectOf("SolarWalkUI/TimePicker/NowButton").center);
				MainSceneTests.Steps(2);
			}
		}
	}
}
