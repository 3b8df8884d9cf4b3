namespace Evrerel.Interface
{
	/// <summary>
	/// The value a wheel turns, with the fastest speed it may turn at (-1 for no limit).
	/// </summary>
	public interface IValueProvider
	{
		double GetValue();
		bool UpdateValue(double value);
		float GetMaxSpeed();
	}
}
