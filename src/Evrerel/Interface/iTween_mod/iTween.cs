namespace Evrerel.Interface.iTween_mod
{
	/// <summary>The program's copy of the tween: the same calls as the global iTween.</summary>
	public class iTween : UnityEngine.iTween
	{
	}
}
