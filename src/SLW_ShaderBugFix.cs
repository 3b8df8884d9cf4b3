/*
 * A MonoBehaviour whose only method, Start, has an empty body.
 */
using UnityEngine;

public class SLW_ShaderBugFix : MonoBehaviour
{
	void Start()
	{
	}
	
}
