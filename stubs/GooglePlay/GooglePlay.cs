// Stand-in for the Google Play licensing (LVL) component: there is no licence server here, so the check
// always refuses. On refusal the component disables itself, which its owner takes as "not licensed".
using UnityEngine;

public class GooglePlay : MonoBehaviour
{
	public string PublicKey_Modulus_Base64;
	public string PublicKey_Exponent_Base64;

	void Start()
	{
		Debug.Log("GooglePlay licence check: not licensed");
		enabled = false;
	}
}
