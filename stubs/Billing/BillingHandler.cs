// Stand-in for the Google Play in-app billing plugin: the component on "BillingGameObject" that receives
// the plugin's messages (space-separated: "<status> <storeID> <status> <value>") and hands them to
// Billing. Compiled into the program (Assembly-CSharp), since it calls the program's Billing.
using System.Linq;
using UnityEngine;

public class BillingHandler : MonoBehaviour
{
	// "1 <storeID> 1 <price>"
	public void DetailsCallback(string msg)
	{
		var parts = msg.Split(new[] { ' ' }, 4);
		Billing.Instance.OnDetailsUpdated(parts[1], parts[3].Trim());
	}

	// "1 <storeID> 1 <result>"
	public void PurchaseCallback(string msg)
	{
		var parts = msg.Split(' ');
		Billing.Instance.OnPurchaseItem(parts[1], (Billing.PurchaseResult)int.Parse(parts[3]));
	}

	// "1 [<storeID> ...]"
	public void RestoreCallback(string msg)
	{
		Billing.Instance.OnRestoreItems(msg.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray());
	}
}
