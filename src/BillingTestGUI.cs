/*
 * Debug screen for the Billing singleton. Start initialises Google billing and subscribes three
 * handlers that only log what they receive. OnGUI draws three buttons that restore purchases, buy
 * the slw.satellites item or ask for its details.
 */
using UnityEngine;
using System.Text;

public class BillingTestGUI : MonoBehaviour {
	private Billing billing;

	void Start () {
		billing = Billing.Instance;

		billing.InitGoogle("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

		billing.onBillingItemUpdated += OnDetailsUpdated;
		billing.onPurchaseResult += OnPurchaseItem;
		billing.onRestoredItems += OnRestoreItems;
	}

	public void OnDetailsUpdated(string itemID, string price) {
		Debug.Log ("OnDetailsUpdated " + itemID + " " + price);
	}

	public void OnPurchaseItem(string itemID, Billing.PurchaseResult resultCode) {
		Debug.Log ("OnPurchaseItem " + itemID + " " + resultCode);
	}

	public void OnRestoreItems(string[] itemIDs) {
		// Joins the restored IDs, each followed by a space, into one log line; an empty array logs
		// only the prefix.
		StringBuilder sb = new StringBuilder();
		foreach(string itemID in itemIDs) {
			sb.Append (itemID);
			sb.Append (" ");
		}

		Debug.Log ("OnRestoreItems " + sb.ToString());
	}
	
	void Update () {
	}

	void OnGUI () {
		if(GUI.Button(new Rect(10, 10, 150, 100), "Restore")){
			billing.restoreItems();
		}

		if(GUI.Button(new Rect(10, 160, 150, 100), "Purchase")){
			billing.purchaseItem("slw.satellites");
		}

		if(GUI.Button(new Rect(10, 310, 150, 100), "Detail")){
			billing.getItemDetail("slw.satellites");
		}
	}
}
