// Stand-in for the Android push-notification plugin: no notification ever arrives.
using System;
using System.Collections;
using UnityEngine;

public class PushNotificationsAndroid : MonoBehaviour
{
	public event Action<IDictionary> OnPushAccepted;
}
