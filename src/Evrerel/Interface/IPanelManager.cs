/*
 * Contract for an object that closes panels: one Close call that takes the panel.
 */
namespace Evrerel.Interface
{
	public interface IPanelManager
	{
		void Close(Panel panel);
	}
}
