/*
 * Gives game code one shared entry point for in-app purchases. Requests for item details,
 * purchases and restores go to a platform object chosen in the constructor. Results come back
 * through the On... methods, which raise the matching events. The add and remove accessors of the
 * three events are synchronized on the instance. The Google-specific setup calls reach the
 * platform only when it is a GooglePlayBilling.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class Billing
{

    public delegate void BillingItemUpdated(string itemID, string price);
    private BillingItemUpdated _BillingItemUpdated;
    public delegate void BillingPurchaseResult(string itemID, PurchaseResult resultCode);
    private BillingPurchaseResult _BillingPurchaseResult;
    public delegate void BillingRestoredItems(string[] itemIDs);
    private BillingRestoredItems _BillingRestoredItems;
    /// <summary>
    /// Purchased through BillingUnavailable take the implicit values 0 to 3. Owned and NotOwned are
    /// pinned to 7 and 8, so 4 to 6 name no result.
    /// </summary>
    public enum PurchaseResult

    {

        Purchased,
        UserCancelled,
        Error,
        BillingUnavailable,
        Owned = 7,
        NotOwned = 8
    }

    public event BillingItemUpdated onBillingItemUpdated
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _BillingItemUpdated += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _BillingItemUpdated -= value;
        }
    }

    public event BillingPurchaseResult onPurchaseResult
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _BillingPurchaseResult += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _BillingPurchaseResult -= value;
        }
    }

    public event BillingRestoredItems onRestoredItems
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _BillingRestoredItems += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _BillingRestoredItems -= value;
        }
    }


    /// <summary>
    /// With no subscriber the update is dropped, not queued. OnPurchaseItem and OnRestoreItems
    /// follow the same rule.
    /// </summary>
    public void OnDetailsUpdated(string itemID, string price)
	{

        if (_BillingItemUpdated != null)
        {
            _BillingItemUpdated(itemID, price);
		}
    }

    public void OnPurchaseItem(string itemID, PurchaseResult resultCode)
    {

        if (_BillingPurchaseResult != null)
        {
            _BillingPurchaseResult(itemID, resultCode);
        }
    }

    public void OnRestoreItems(string[] itemIDs)
    {

        if (_BillingRestoredItems != null)
        {
            _BillingRestoredItems(itemIDs);
        }
    }


    IBillingPlatform impl;

    public Billing()
    {
        // Every instance gets this platform, and nothing else in the class reassigns impl.
        impl = new GooglePlayBilling();
    }	
    	
    public void getItemDetail(string itemID)
	{

        // A null or empty ID returns without a platform call. purchaseItem has no such check.
        if (!string.IsNullOrEmpty(itemID))
        {
            impl.getItemDetail(itemID);
        }
	}

    public void purchaseItem(string itemID)
	{

        impl.purchaseItem(itemID);
	}
	
	
	public void restoreItems() {

        impl.restoreItems();
	}	
	private static Billing _instance;
	
	public static Billing Instance
	{
		get
		{
			// Created on first read and reused afterwards, so all callers share one set of event
			// subscribers.
			if (_instance == null) 
			{
				_instance = new Billing();
			}
			
			return _instance;
	
		}
	}
    public void InitGoogle(string publicKey)
    {
        // Does nothing when impl is some other platform.
        if (impl is GooglePlayBilling)
        {
            (impl as GooglePlayBilling).Init(publicKey);
        }
    }
    public void MarkItemsConsumable(string itemIDs)
    {
        if (impl is GooglePlayBilling)
        {
            (impl as GooglePlayBilling).setItemsConsumable(itemIDs);
        }
    }
}
