/// <summary>
/// A store platform behind Billing. It answers through Billing.Instance.OnDetailsUpdated,
/// OnPurchaseItem and OnRestoreItems.
/// </summary>
public interface IBillingPlatform
{
	/// <summary>itemIDs may hold several store IDs separated by spaces.</summary>
	void getItemDetail(string itemIDs);
	void purchaseItem(string itemID);
	void restoreItems();
}
