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
	}
}
