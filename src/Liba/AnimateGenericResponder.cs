namespace Liba
{
	/// <summary>
	/// Receives the value of a generic movie curve for its channel.
	/// </summary>
	public interface AnimateGenericResponder
	{
		void Animate(int channel, float value);
	}
}
