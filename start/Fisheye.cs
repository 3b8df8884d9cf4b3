// The dome (fisheye) output, as a dome build's main scene holds it: a FisheyeCamera on the main camera
// with one camera set for each drawn layer (sky, stars, bodies, HUD), each four side cameras that render
// into the shared side textures, and the four objects that show those textures.
using System.Linq;
using UnityEngine;

namespace Start
{
	public static class Fisheye
	{
		// Set by the start's --fisheye.
		public static bool On;

		static readonly string[] Sides = { "Left", "Right", "Top", "Bottom" };
		static readonly Vector3[] Turns = { new Vector3(0f, -45f, 0f), new Vector3(0f, 45f, 0f), new Vector3(-45f, 0f, 0f), new Vector3(45f, 0f, 0f) };

		// The component is filled in before its Awake, as the scene file gives its fields.
		public static void Add(GameObject main)
		{
			main.SetActive(false);
			var fish = main.AddComponent<FisheyeCamera>();
			fish.mainCamera = main;
			var screen = new GameObject("FisheyeScreen");
			var shown = Sides.Select(side => MainScene.Child(screen, "Fisheye" + side)).ToArray();
			foreach (var side in shown)
			{
				side.AddComponent<MeshFilter>();
				side.AddComponent<MeshRenderer>();
			}
			fish.left = shown[0];
			fish.right = shown[1];
			fish.top = shown[2];
			fish.bottom = shown[3];
			fish.listOfCamerasSet = new[] { GameObject.Find("/SkyCamera"), GameObject.Find("/StarCamera"), main, GameObject.Find("/HudCamera") }.Select(Set).ToArray();
			main.SetActive(true);
		}

		// Four side cameras under the scene camera, each a quarter of the dome.
		static FisheyeCameras Set(GameObject scene)
		{
			var cameras = new Camera[Sides.Length];
			for (int i = 0; i < cameras.Length; i++)
			{
				cameras[i] = MainScene.Child(scene, "Fisheye" + Sides[i] + "Side").AddComponent<Camera>();
				cameras[i].CopyFrom(scene.camera);
				cameras[i].fieldOfView = 90f;
				cameras[i].transform.localRotation = Quaternion.Euler(Turns[i].x, Turns[i].y, Turns[i].z);
			}
			return new FisheyeCameras { leftCamera = cameras[0], rightCamera = cameras[1], topCamera = cameras[2], bottomCamera = cameras[3], depth = (int)scene.camera.depth };
		}
	}
}
