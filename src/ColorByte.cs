/*
 * Stores a colour as four bytes in the 0–255 range and converts back to Unity's float Color. The
 * conversion truncates rather than rounds: 0.5 becomes 127, which reads back as about 0.498.
 */
using UnityEngine;

public struct ColorByte
{
	public byte r;
	public byte g;
	public byte b;
	public byte a;

	public ColorByte(Color c)
	{
		r = (byte)(c.r * 255);
		g = (byte)(c.g * 255);
		b = (byte)(c.b * 255);
		a = (byte)(c.a * 255);
	}

	public ColorByte(float rr, float gg, float bb, float aa)
	{
		r = (byte)(rr * 255);
		g = (byte)(gg * 255);
		b = (byte)(bb * 255);
		a = (byte)(aa * 255);
	}

	public Color color
	{
		get
		{
			return new Color(r / 255f , g / 255f, b / 255f, a / 255f);
		}
	}
}
