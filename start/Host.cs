// The host program: loads the main scene, then runs frames at 1/60 s, fed by an input script, one command
// a line, until Application.Quit or the end of the input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Start
{
	public static class Host
	{
		// What runs when the script gives no command: ten seconds of frames.
		public const int DefaultFrames = 600;

		// --fisheye before the script builds the main scene with the dome output.
		public static int Main(string[] args)
		{
			Fisheye.On = args.Length > 0 && args[0] == "--fisheye";
			args = args.Skip(Fisheye.On ? 1 : 0).ToArray();
			var script = args.Length > 0 ? File.ReadAllText(args[0]) : "frames " + DefaultFrames;
			Load();
			Run(new StringReader(script), Console.Out);
			Debug.Log("frames run: " + Time.frameCount + (Engine.QuitRequested ? ", quit" : ""));
			return 0;
		}

		public static void Load()
		{
			MainScene.Register();
			Application.LoadLevel(MainScene.Name);
			Engine.Step();
		}

		public static void Run(TextReader script, TextWriter output)
		{
			string line;
			while (!Engine.QuitRequested && (line = script.ReadLine()) != null)
			{
				var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0 || parts[0].StartsWith("#"))
					continue;
				var n = parts[0] == "key" ? null : parts.Skip(1).Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
				switch (parts[0])
				{
					case "frames":
						Engine.Run((int)n[0]);
						break;
					case "tap":
						Frame(TouchPhase.Began, new Vector2(n[0], n[1]));
						Frame(TouchPhase.Ended, new Vector2(n[0], n[1]));
						break;
					case "drag":
						Drag(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]), (int)n[4]);
						break;
					case "pinch":
						Pinch(new Vector2(n[0], n[1]), n[2], n[3], (int)n[4]);
						break;
					case "wheel":
						Input.SetAxis("Mouse ScrollWheel", n[0]);
						Engine.Step();
						Input.SetAxis("Mouse ScrollWheel", 0f);
						break;
					case "key":
						var key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1]);
						Input.SetKey(key, true);
						Engine.Step();
						Input.SetKey(key, false);
						Engine.Step();
						break;
					case "screen":
						Screen.SetResolution((int)n[0], (int)n[1], Screen.fullScreen);
						Engine.Step();
						break;
					case "hierarchy":
						Hierarchy(output);
						break;
					default:
						output.WriteLine("unknown command: " + line);
						break;
				}
			}
			Input.SetTouches();
		}

		// One frame with these fingers down; the mouse follows the first.
		static void Frame(TouchPhase phase, params Vector2[] positions)
		{
			var before = Input.touches;
			Input.SetTouches(positions.Select((p, i) => new Touch
			{
				fingerId = i,
				position = p,
				deltaPosition = i < before.Length ? p - before[i].position : Vector2.zero,
				deltaTime = Time.deltaTime,
				tapCount = 1,
				phase = phase
			}).ToArray());
			Input.mousePosition = positions[0];
			Input.SetMouseButton(0, phase != TouchPhase.Ended);
			Engine.Step();
			if (phase == TouchPhase.Ended)
				Input.SetTouches();
		}

		static void Drag(Vector2 from, Vector2 to, int steps)
		{
			Frame(TouchPhase.Began, from);
			for (int i = 1; i <= steps; i++)
				Frame(TouchPhase.Moved, from + (to - from) * ((float)i / steps));
			Frame(TouchPhase.Ended, to);
		}

		// Two fingers either side of a centre, their distance going from d1 to d2.
		static void Pinch(Vector2 centre, float d1, float d2, int steps)
		{
			for (int i = 0; i <= steps + 1; i++)
			{
				float d = Mathf.Lerp(d1, d2, Mathf.Clamp01((float)i / steps)) / 2f;
				var phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
				Frame(phase, centre - new Vector2(d, 0f), centre + new Vector2(d, 0f));
			}
		}

		// The active objects, as the engine's hierarchy view shows them, with position and any text.
		public static void Hierarchy(TextWriter output)
		{
			foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
				Print(root, 0, output);
		}

		static void Print(Transform t, int depth, TextWriter output)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			var text = t.GetComponent<TextMesh>();
			output.WriteLine(new string(' ', depth * 2) + t.name + " " + t.position + (text != null && text.text.Length > 0 ? " \"" + text.text + "\"" : ""));
			for (int i = 0; i < t.childCount; i++)
				Print(t.GetChild(i), depth + 1, output);
		}
	}
}
