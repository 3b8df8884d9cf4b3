// Stand-in for the Facebook SDK for Unity (its loader API): there is no Facebook here, so the SDK is
// never initialised and nothing it could report ever succeeds.
using UnityEngine;

namespace FB
{
	public interface IFacebook
	{
	}

	public class IOSFacebook : MonoBehaviour, IFacebook
	{
	}

	public enum IfNotExist
	{
		AddNew
	}

	public abstract class CompiledFacebookLoader : MonoBehaviour
	{
		protected abstract IFacebook fb { get; }
	}

	public static class FBComponentFactory
	{
		public static T GetComponent<T>(IfNotExist ifNotExist) where T : MonoBehaviour
		{
			var go = GameObject.Find("UnityFacebookSDKPlugin");
			if (go == null)
				go = new GameObject("UnityFacebookSDKPlugin");
			var component = go.GetComponent<T>();
			if (component == null)
				component = go.AddComponent<T>();
			return component;
		}
	}
}
