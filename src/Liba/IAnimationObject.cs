namespace Liba
{
	/// <summary>
	/// A timeline track: ChangeTime poses its object at time (seconds); Length is its last key time.
	/// </summary>
	public interface IAnimationObject
	{
		void ChangeTime(float time);
		float Length { get; }
	}
}
