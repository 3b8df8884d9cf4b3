/*
 * Stands in for a billing platform in the editor. Each request is answered with a fixed,
 * space-separated reply string. The reply goes to a BillingHandler component on a GameObject built
 * in the constructor and kept across scene loads. Purchases and restores answer through coroutines
 * after 0.3 seconds.
 */
using UnityEngine;
using System.Collections;

public class UnityEditorTestBilling : IBillingPlatform
{

    GameObject go;
	BillingHandler bHandler;
	
	public UnityEditorTestBilling()
	{
		if (go == null)
		{
			go = new GameObject();
			go.name = "BillingGameObject";
			bHandler = go.AddComponent<BillingHandler>();
			Object.DontDestroyOnLoad(go);
		}
	}
    public void Init(string base64PublicKey)
    {
    }
	public void getItemDetail(string itemID) {
		// itemID may hold several IDs split by spaces, and each gets its own callback. For
		// example, "a b_sale" gives one TestPrice reply and one SalePrice reply.
		foreach (string item in itemID.Split(' '))
        {
            if (item.EndsWith("_sale"))
            {
                bHandler.DetailsCallback(1+" "+item+" "+1+" SalePrice ");
            }
            else
            {
                bHandler.DetailsCallback(1 + " " + item + " " + 1 + " TestPrice ");
            }
        }	
	}
	public void purchaseItem(string itemID) {
		bHandler.StartCoroutine(StoreAnswer(itemID));
	}

	IEnumerator StoreAnswer(string itemID)
	{
		yield return new WaitForSeconds(0.3f);
		bHandler.PurchaseCallback(1+" "+itemID+" "+1+" "+0);
		yield return null;
	}

    public void restoreItems()
    {
		bHandler.StartCoroutine(RestoreAnswer());
    }
	
	IEnumerator RestoreAnswer()
	{
		yield return new WaitForSeconds(0.3f);
		bHandler.RestoreCallback(1+" sw2.RED_planet");
		yield return null;
	}	
}
