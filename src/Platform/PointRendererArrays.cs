using System.Runtime.InteropServices;

namespace Platform
{
	/// <summary>
	/// GL buffer ids of one point set, as the native renderer returns them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class PointRendererArrays
	{
		public uint Points;
		public uint Colors;
	}
}
