using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The info panel of the selected object; SolarWalkUI resumes time when it closes.
	/// </summary>
	public class InfoView : Panel
	{
	}
}
