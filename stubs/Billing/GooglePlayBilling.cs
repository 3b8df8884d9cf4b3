// Stand-in for the Google Play in-app billing plugin (its managed side): no store can be reached here,
// so every purchase answers BillingUnavailable and a restore brings back nothing. Answers arrive as the
// native plugin's would, as messages to BillingHandler on "BillingGameObject". Only tests call
// GrantPurchase, which answers one purchase as made; it then runs the program's own purchase path.
// Compiled into the program (Assembly-CSharp), since it implements the program's IBillingPlatform.
using UnityEngine;

public class GooglePlayBilling : IBillingPlatform
{
	public const string Price = "$0.99";

	public void Init(string base64PublicKey)
	{
		Debug.Log("GooglePlayBilling.Init: the billing service is not available");
	}

	public void setItemsConsumable(string itemIDs)
	{
	}

	public void getItemDetail(string itemIDs)
	{
		foreach (string id in itemIDs.Split(' '))
			if (id.Length > 0)
				Send("DetailsCallback", "1 " + id + " 1 " + Price);
	}

	public void purchaseItem(string itemID)
	{
		Send("PurchaseCallback", "1 " + itemID + " 1 " + (int)Billing.PurchaseResult.BillingUnavailable);
	}

	public void restoreItems()
	{
		Send("RestoreCallback", "1");
	}

	// For tests only: the platform reports the purchase of storeID as made.
	public static void GrantPurchase(string storeID)
	{
		Send("PurchaseCallback", "1 " + storeID + " 1 " + (int)Billing.PurchaseResult.Purchased);
	}

	static void Send(string method, string message)
	{
		var go = GameObject.Find("BillingGameObject");
		if (go == null)
		{
			go = new GameObject("BillingGameObject");
			go.AddComponent<BillingHandler>();
			Object.DontDestroyOnLoad(go);
		}
		go.SendMessage(method, message);
	}
}
