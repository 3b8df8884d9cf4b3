using System.Linq;
using UnityEngine;

namespace lib
{
	public static class Utils
	{
		/// <summary>
		/// Suffix of the full-screen title textures: the screen proportion and orientation, e.g.
		/// "_16x9_landscape", "_4x3_portrait". The proportion is the nearest of 4:3, 3:2 and 16:9.
		/// </summary>
		public static string ScreenProportionsAndOrientation
		{
			get
			{
				float w = Mathf.Max(Screen.width, Screen.height), h = Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
				float aspect = w / h;
				string[] names = { "4x3", "3x2", "16x9" };
				float[] values = { 4f / 3f, 3f / 2f, 16f / 9f };
				int best = 0;
				for (int i = 1; i < values.Length; i++)
					if (Mathf.Abs(values[i] - aspect) < Mathf.Abs(values[best] - aspect))
						best = i;
				return "_" + names[best] + (Screen.height > Screen.width ? "_portrait" : "_landscape");
			}
		}

		// A perspective projection with the far plane at infinity, for a near plane width x height
		// at distance zNear.
		public static Matrix4x4 GetInfiniteMatrix(float width, float height, float zNear)
		{
			var m = new Matrix4x4();
			m.m00 = 2 * zNear / width;
			m.m11 = 2 * zNear / height;
			m.m22 = -1f;
			m.m23 = -2 * zNear;
			m.m32 = -1f;
			return m;
		}

		// Every texture in a Resources folder, in name order.
		public static Texture[] LoadTextures(string folder)
		{
			return Resources.LoadAll(folder, typeof(Texture)).Cast<Texture>().ToArray();
		}

		// A copy in grey, so that both eyes of an anaglyph see the same picture.
		public static Texture MakeTextureAnaglyph(Texture texture)
		{
			var src = texture as Texture2D;
			if (src == null)
				return texture;
			var pixels = src.GetPixels();
			for (int i = 0; i < pixels.Length; i++)
			{
				float g = 0.299f * pixels[i].r + 0.587f * pixels[i].g + 0.114f * pixels[i].b;
				pixels[i] = new Color(g, g, g, pixels[i].a);
			}
			var result = new Texture2D(src.width, src.height);
			result.SetPixels(pixels);
			result.Apply();
			result.name = src.name + "_anaglyph";
			return result;
		}

		// Gives every coloured control in the subtree the colour.
		public static void ColorizeRecursively(Transform transform, Color color)
		{
			foreach (var c in transform.GetComponentsInChildren<Evrerel.Interface.Colored>(true))
				c.color = color;
		}
	}
}
