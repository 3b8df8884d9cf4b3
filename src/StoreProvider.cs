/*
 * Keeps the store catalogue: entries parsed from a JSON file in streaming assets, parent-to-child
 * links kept by list index, and a tab layout built from a second, downloadable prefs JSON. The
 * first use of Instance creates the object, hooks the internet-available callback, subscribes
 * billing callbacks and then runs Init, in that order, because Init relies on the billing object.
 * Init parses entries, asks billing for details on every store ID, starts the prefs download,
 * restores purchases and checks content versions. Billing callbacks set prices and move purchase
 * state down to children, then raise the static OnSomethingChanged. LoadStorePrefs rebuilds the
 * tabs only while the updateStorePrefs flag is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Evrerel.Network;
using Evrerel.Interface;
using Evrerel;

public class StoreProvider
{
	/// <summary>
	/// Each entry's position in this list is its entryIndex, and the children map, tabs and banners
	/// hold these positions, so entries are only appended and never reordered.
	/// </summary>
	private List<StoreEntry> storeEntries = new List<StoreEntry>();
	/// <summary>
	/// Maps a parent's entryIndex to its children's entryIndexes. Only the JSON overload of
	/// AddStoreEntry fills it, so lookups here must only be made for entries created from JSON.
	/// </summary>
	private Dictionary<int, List<int>> indexPathToChildrenIndeces = new Dictionary<int, List<int>> ();
	
	/// <summary>
	/// One list of entry indexes per tab, in display order. It is kept in step with tabTitles
	/// through AddTab.
	/// </summary>
	private List<List<int>> tabItems = new List<List<int>> ();
	/// <summary>
	/// Maps a tab index to the entry index of that tab's banner. Tabs without a banner have no key.
	/// </summary>
	private Dictionary<int,int> tabBanners= new Dictionary<int, int>();
	private List<string> tabTitles = new List<string> ();

	public delegate void OnSomethingChangedDelegate();
	public static OnSomethingChangedDelegate OnSomethingChanged;
	public static OnSomethingChangedDelegate OnHiddenItemRestored;
	
	private static StoreProvider _instance;

	public static System.Action<string> ShareFromStoreAction;
	public static int instanceCounter = 0;

	public Color? interfaceColorUnlock;
	public Color? interfaceColorShop;

	public StoreProvider ()
	{	
		instanceCounter++;
	}

	public static StoreProvider Instance {
		get {
			// Construction and wiring happen together on first access. Init uses _billing, so
			// InitBilling has to run before it.
			if(_instance==null)
			{
				_instance= new StoreProvider();
				InternetChecker.Instance.InternetAvailableAction += _instance.InternetConnectionExists;
				_instance.InitBilling();
				_instance.Init();
			}
			return _instance;
		}
	}

	private bool makeAllItemsFree = false;
	public bool MakeAllItemsFree
	{
		set
		{
			makeAllItemsFree = value;
			// Only entries that already exist are updated here; AddStoreEntry applies the flag to
			// entries added later. State is assigned to itself so that its setter runs again after
			// IsFree changes.
			foreach (StoreEntry entry in storeEntries)
			{
				entry.IsFree = makeAllItemsFree;
				entry.State = entry.State;
			}
		}
		get
		{
			return makeAllItemsFree;
		}		
	}

	private bool disableUnlockAllItems = false;
	public bool DisableUnlockAllItems
	{
		set
		{
			disableUnlockAllItems = value;
			foreach (StoreEntry entry in storeEntries)
			{
				entry.unlockMode = UnlockMode.Buy;				
			}
		}
		get
		{
			return disableUnlockAllItems;
		}		
	}

	public bool RemoveEnabled { get; private set; }
	public bool AutoResume { get; private set; }
	public bool PackProgressEnabled { get; private set; }

	/// <summary>
	/// For each entry, the loop finds the position of the store ID in storeIDs and sets the price
	/// at that same position. The break leaves only the inner loop, so every entry that carries the
	/// ID is updated. Example: storeIDs ["a","a_sale"] and id "a_sale" give SetPrice(1, price).
	/// </summary>
	void OnDetailsUpdated (string id, string price)
	{
		foreach (StoreEntry entry in storeEntries)
		for (int i = 0; i<entry.storeIDs.Count; i++)
		if (entry.storeIDs [i] == id)
		{
			entry.SetPrice(i, price);
			break;
		}
	}

	/// <summary>
	/// On Purchased or Owned, it logs analytics and takes the first entry with the store ID. It
	/// marks that entry and its descendants bought, refreshes the entry's parents, since a parent's
	/// state can depend on its children, and installs only on a new purchase. Any other result
	/// resets that entry to Stored, and every result except UserCancelled is reported to
	/// OnUnlockFailed listeners. OnSomethingChanged fires in both branches.
	/// </summary>
	void OnPurchaseItem (string id, Billing.PurchaseResult resultCode)
	{
		Debug.Log ("StoreProvider.OnPurchaseItem "+id+" with result code: "+resultCode.ToString());
		if (resultCode == Billing.PurchaseResult.Purchased || resultCode == Billing.PurchaseResult.Owned)
		{
			FlurryAgent.Instance.logEvent ("BuyComplete_" + id);
			FlurryAgent.Instance.logEvent ("BuyComplete", new Dictionary<string, string>{{"productID", id}});
			Debug.Log ("BuyComplete " + id);
			foreach( StoreEntry entry in storeEntries)
			if (entry.HasStoreID(id))
			{
				OnPurchaseItem(entry.entryIndex, resultCode);

				foreach(StoreEntry entryParent in entry.Parents)
				{
					entryParent.ForceStateChanged();
				}

				// An Owned result leaves the entry in StoreItemBought; InternetConnectionExists
				// installs such entries later.
				if(resultCode != Billing.PurchaseResult.Owned)
				{
					entry.Install(true);
				}

				break;
			}
		}
		else
		{
			if (resultCode != Billing.PurchaseResult.UserCancelled && od != null)
			{
				od(resultCode);
			}

			foreach( StoreEntry entry in storeEntries)
			if(entry.HasStoreID(id)){
				entry.State = StoreItemState.Stored;
				break;
			}
			
		}
		if (OnSomethingChanged != null)
		{
			OnSomethingChanged();
		}
	}

	/// <summary>
	/// Recursive, working on entry indexes. Only a Stored entry moves to StoreItemBought, and an
	/// entry already further along keeps its state. The recursion still goes into every child
	/// whatever that child's state, so the children graph from the JSON must be acyclic.
	/// </summary>
	void OnPurchaseItem(int index, Billing.PurchaseResult resultCode)
	{		
		StoreEntry se = storeEntries[index];
		if (se.State == StoreItemState.Stored)
		{
			se.State = StoreItemState.StoreItemBought;
			
		}
		if (se.HasChildren)
		{
			
			foreach	(int si in indexPathToChildrenIndeces[se.entryIndex])
			{
				StoreEntry childStoreEntry = storeEntries[si];
				OnPurchaseItem(childStoreEntry.entryIndex, resultCode);
			}
		}
	}
	
	/// <summary>
	/// Returns false when the entry has no children, and otherwise true unless some child is still
	/// Stored. Example: children Installed and StoreItemBought give true; one Stored child gives
	/// false.
	/// </summary>
	public bool BoughtAllChildren(StoreEntry se)
	{
		if (!se.HasChildren)
			return false;
		foreach	(int si in indexPathToChildrenIndeces[se.entryIndex])
		{
			StoreEntry childStoreEntry = storeEntries[si];
			if (childStoreEntry.State == StoreItemState.Stored)
				return false;
		}
		return true;
	}
	
	public List<int> GetEntryChildren(StoreEntry se)
	{
		return indexPathToChildrenIndeces[se.entryIndex];
	}
	
	/// <summary>
	/// For each restored ID, only the first matching entry that is still Stored is bought, with all
	/// its descendants, and installed. Entries already bought are skipped and cause no change.
	/// </summary>
	public void OnRestoredItems (string[] itemIDs)
	{
		bool isSetChanged = false;
		foreach (string id in itemIDs)
		{
			foreach( StoreEntry entry in storeEntries)
			{
				if (entry.HasStoreID(id) && entry.State == StoreItemState.Stored)
				{
					isSetChanged = true;
					OnPurchaseItem(entry.entryIndex, Billing.PurchaseResult.Owned);
					entry.Install(false);
					break;
				}
			}
		}
		if (OnSomethingChanged != null)
		{
			OnSomethingChanged();
		}
		// When anything changed, the flag is forced on so the tabs are rebuilt. Tab membership
		// skips entries whose Hidden is set, so it is checked again before listeners hear of
		// restored items.
		if (isSetChanged)
		{
			updateStorePrefs = true;
			LoadStorePrefs ();
			if (OnHiddenItemRestored != null)
			{
				OnHiddenItemRestored();
			}
		}
	}
	
	/// <summary>
	/// Subscribes the three billing handlers that Clear later removes.
	/// </summary>
	public void InitBilling ()
	{
		_billing = Billing.Instance;
		_billing.InitGoogle ("YOUR_GOOGLE_PLAY_LICENSE_KEY");
		_billing.onBillingItemUpdated += OnDetailsUpdated;
		_billing.onPurchaseResult += OnPurchaseItem;
		_billing.onRestoredItems += OnRestoredItems;
	}

	/// <summary>
	/// Set by CheckContentVersion when an installed entry was removed because its content version
	/// went up.
	/// </summary>
	public bool shouldUpdateProduct = false;
	public void Init()
	{		
		// Entries must exist before the next lines run: TotalStoreString collects their store IDs
		// for the details request, and restoreItems results are matched against them. UpdateStore
		// only starts a download; the tabs are built later by LoadStorePrefs.
		ParseJSONStore(Path.Combine(Application.streamingAssetsPath, Path.Combine("Store", TuneStore.StoreFileName)));
		_billing.getItemDetail(TotalStoreString);
		
		UpdateStore();
		_billing.restoreItems();

		CheckContentVersion();
	}

	/// <summary>
	/// The stored version is read from the key "&lt;inappID&gt;_v" and is 1 when the key is
	/// missing. Example: stored 1, se.Version 2, and either a loaded size above zero or the
	/// "_extracted" flag set, so the content is uninstalled and marked PrevInstalled. The current
	/// version is written back on every call, so each version increase triggers the removal only
	/// once, and entries that were never installed just record their version.
	/// </summary>
	void CheckContentVersion()
	{
		foreach (StoreEntry se in storeEntries)
		{
			string entryId = se.inappID;
			string key = entryId + "_v";
			int storedVersion = PlayerPrefs.GetInt(key, 1);
			if (storedVersion < se.Version && (se.LoadedSize > 0 || PlayerPrefs.GetInt(entryId + "_extracted", 0) == 1))
			{
				// delete
				se.Uninstall(false);
				se.PrevInstalled = true;
				shouldUpdateProduct = true;
			}
			PlayerPrefs.SetInt(key, se.Version);
		}
	}
	
	/// <summary>
	/// Joins every non-empty storeStrings value with single spaces. Example: "a b", "" and "c" give
	/// "a b c".
	/// </summary>
	public string TotalStoreString
	{
		get 
		{
			string res = string.Empty;
			foreach (StoreEntry se in storeEntries)
			{
				string tempString = se.storeStrings;
				if (!string.IsNullOrEmpty(tempString))
				{
					if (!string.IsNullOrEmpty(res))
						res+=" ";
					res+=tempString;
				}
			}
			return res;
		}
	}
	
	/// <summary>
	/// Uses the first entry with the inappID. An inappID that is not in the catalogue also returns
	/// true.
	/// </summary>
	public bool ItemBought(string inappID)
	{
		foreach (StoreEntry se in storeEntries)
			if (se.inappID == inappID)
				return se.State != StoreItemState.Stored;
		return true;
	}
	
	public bool ItemInstalled(string inappID)
	{
		foreach (StoreEntry se in storeEntries)
			if (se.inappID == inappID)
				return se.State == StoreItemState.Installed;
		return true;
	}
	
	
	/// <summary>
	/// Expects a top-level object with a "StoreEntries" array. A missing key reads as null through
	/// the non-generic IDictionary indexer, so a missing array or non-object JSON ends the parse
	/// with nothing added. Entries are added in file order.
	/// </summary>
	void ParseJSONStore(string path)
	{
		string json = Utils.LoadTextFromStreamingAssets(path);
		IDictionary dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		
		if (dict == null) 
		{
			return;
		}
		
		var storeEnties = dict["StoreEntries"] as List<System.Object>;
		
		if (storeEnties == null) 
		{
			return;
		}
		
		foreach (var entry in storeEnties) 
		{
			AddStoreEntry(entry as IDictionary);
		}
		
		InternetChecker.Instance.ForceCheck ();
	}

	/// <summary>
	/// The "Tabs" array must be present, since the loop does not check it for null. Banner and item
	/// inappIDs that are not found are logged and skipped, and items whose Hidden is set are left
	/// out of every tab.
	/// </summary>
	void ParseJSONStorePrefs(string path)
	{
		string json = System.IO.File.ReadAllText(path);
		IDictionary dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		
		if (dict == null) 
		{
			return;
		}		

		var tabs = dict["Tabs"] as List<System.Object>;

		foreach (IDictionary tab in tabs)
		{
			string tabTitle = tab["title"] as string;
			int tabIndex = AddTab(tabTitle);

			if (tab.Contains("banner"))
			{
				string bannerInappID = tab["banner"] as string;
				int bannerIndex = GetEntryIndexByInAppID(bannerInappID);
				if (bannerIndex == -1)
				{
					Debug.LogError("Not found banner id = "+bannerInappID+" for tab " + tabTitle);
				}
				else
				{
					tabBanners[tabIndex]=bannerIndex;	
					storeEntries[bannerIndex].tabIndex = tabIndex;
				}
			}

			if (tab.Contains("items"))
			{
				var items = tab["items"] as List<object>;
				foreach (string itemInappID in items)
				{
					int itemIndex = GetEntryIndexByInAppID(itemInappID);
					if (itemIndex == -1)
					{						
						Debug.LogError("Not found item id = "+itemInappID+" for tab " + tabTitle);
					}
					else
					{
						if (!storeEntries[itemIndex].Hidden)
						{
							tabItems[tabIndex].Add(itemIndex);
							storeEntries[itemIndex].tabIndex = tabIndex;
						}
					}
				}
			}
		}

		if (dict.Contains ("removeEnabled")) {
			// Convert.ToInt16 accepts the long or double that MiniJSON yields for numbers. 1 turns
			// the option on, any other number turns it off, and a missing key turns it on.
			RemoveEnabled = System.Convert.ToInt16(dict["removeEnabled"]) == 1;
		} else {
			RemoveEnabled = true;
		}
		if (dict.Contains ("autoResume")) {
			AutoResume = System.Convert.ToInt16(dict["autoResume"]) == 1;
		} else {
			AutoResume = true;
		}
		if (dict.Contains ("packProgressEnabled")) {
			PackProgressEnabled = System.Convert.ToInt16(dict["packProgressEnabled"]) == 1;
		} else {
			PackProgressEnabled = true;
		}

		Color baseColor = Evrerel.Interface.StoreUtils.ToColor(dict["baseColor"]);
		Color bundleColor = Evrerel.Interface.StoreUtils.ToColor(dict["bundleColor"]);

		// Every entry is reset to the base look on each reload, so the colour, border, bubble and
		// sale overrides below always start from defaults.
		foreach (StoreEntry se in storeEntries)
		{
			se.color = baseColor;
			se.bundleColor = bundleColor;
			se.bordersEnabled = false;
			se.bubbleType = BubbleType.None;
			se.activeStoreIDIndex = 0;
		}
		
		if (dict.Contains("interfaceColorUnlock")) {
			interfaceColorUnlock = Evrerel.Interface.StoreUtils.ToColor(dict["interfaceColorUnlock"]);
		}
		else {
			interfaceColorUnlock = null;
		}
		
		if (dict.Contains("interfaceColorShop")) {
			interfaceColorShop = Evrerel.Interface.StoreUtils.ToColor(dict["interfaceColorShop"]);
		}
		else {
			interfaceColorShop = null;
		}
		
		// Optional sections read as null when absent, and the null checks skip them.
		var colors = dict["colors"] as List<System.Object>;
		if (colors != null)
			foreach (IDictionary color in colors)
		{
			var col = Evrerel.Interface.StoreUtils.ToColor(color["color"]);
			var inappIDs = color["inappIDs"] as List<System.Object>;
			foreach (string inappID in inappIDs)
			{
				int index = GetEntryIndexByInAppID(inappID);
				if (index!=-1)
					storeEntries[index].color = col;
			}
		}
		
		var bordersEnabled = dict["bordersEnabled"] as List<System.Object>;
		if (bordersEnabled != null)
			foreach (string inappID in bordersEnabled)
		{
			int index = GetEntryIndexByInAppID(inappID);
			if (index!=-1)
				storeEntries[index].bordersEnabled = true;
		}
		
		var bubbles = dict["bubbles"] as List<System.Object>;
		if (bubbles != null)
			foreach (IDictionary bubble in bubbles)
		{
			var inapp_id = bubble["inappID"] as string;
			var type = bubble["type"] as string;
			var text = bubble["text"] as string;
			
			int index = GetEntryIndexByInAppID(inapp_id);
			if (index!=-1)
			{
				storeEntries[index].bubbleText = text;
				// Any type other than "Star" becomes a Sale bubble.
				storeEntries[index].bubbleType = type=="Star"?BubbleType.Star:BubbleType.Sale;
			}
		}
		
		var sales = dict["sales"] as List<System.Object>;
		
		if (sales != null)
			foreach (string inappID in sales)
		{
			int index = GetEntryIndexByInAppID(inappID);
			if (index!=-1)
				storeEntries[index].activeStoreIDIndex = 1;
		}

		if (dict.Contains("bundleOffers"))
		{		
			var bundleOffers = dict["bundleOffers"] as List<System.Object>;			
			foreach (IDictionary bundleOffer in bundleOffers)
			{
				string inappID = bundleOffer["inappID"] as string;
				string bundleInappID = bundleOffer["bundle"] as string;
				int baseIndex = GetEntryIndexByInAppID(inappID);
				int bundleIndex = GetEntryIndexByInAppID(bundleInappID);
				// A bundle offer is accepted only when the bundle is one of the entry's Parents,
				// meaning the bundle lists this entry among its children.
				if (baseIndex!=-1 && bundleIndex!=-1 && storeEntries[baseIndex].Parents.Contains(storeEntries[bundleIndex]))
					storeEntries[baseIndex].bundleOfferEntry = storeEntries[bundleIndex];
			}
		}
		

		if (dict.Contains("unlocks"))
		{		
			var unlocks = dict["unlocks"] as List<System.Object>;			
			foreach (IDictionary unlock in unlocks)
			{
				string inappID = unlock["inappID"] as string;
				string mode = unlock["mode"] as string;
				// Unknown or missing modes fall back to Buy, and Buy is forced whenever
				// disableUnlockAllItems is set.
				UnlockMode curMode = mode=="twitter"? UnlockMode.Twitter: 
					mode == "subscribe" ? UnlockMode.Subscribe: 
						mode == "facebook"? UnlockMode.Facebook : UnlockMode.Buy;
				if (disableUnlockAllItems)
					curMode = UnlockMode.Buy;
				int index = GetEntryIndexByInAppID(inappID);
				if (index !=-1)
				{
					storeEntries[index].unlockMode = curMode;
				}
			}
		}

		if (dict.Contains("AppOfTheDay"))
		{
			int AppOfTheDay = System.Convert.ToInt32(dict["AppOfTheDay"]);
			bool isAppOfTheDay = (AppOfTheDay == 1);
			foreach (StoreEntry se in storeEntries)
			{
				se.IsFree = isAppOfTheDay;
				Debug.Log("StoreEntry "+se.inappID+" is free");
			}
			makeAllItemsFree = true;
		}
	}
	
	/// <summary>
	/// Starts true so that the first LoadStorePrefs parses. A finished download or a restore that
	/// changed something sets it again.
	/// </summary>
	bool updateStorePrefs = true;
	public void LoadStorePrefs()
	{
		if (!updateStorePrefs)
			return;
		string filePath = Path.Combine(StoreDir(),TuneStore.StorePrefsName);
		// The first run has no cached copy, so the bundled default is copied in from streaming
		// assets.
		if (!File.Exists(filePath))
		{
			Evrerel.Interface.StoreUtils.CopyFileFromStreamingAssets( Path.Combine("Store",TuneStore.StorePrefsName),
				filePath);
		}
		// The flag is cleared before parsing, and all tab data is emptied so a reload never adds
		// tabs onto old ones. Entries that end up in no tab keep tabIndex -1.
		updateStorePrefs = false;
		foreach (List<int> indexList in tabItems)
			indexList.Clear();
		tabItems.Clear();
		tabBanners.Clear();
		tabTitles.Clear();
		foreach (StoreEntry se in storeEntries)
		{
			se.tabIndex = -1;
		}
		ParseJSONStorePrefs(filePath);
	}
	
	private int AddTab(string title)
	{
		tabItems.Add (new List<int> ());
		tabTitles.Add(title);
		// The returned index is also the tab's slot in tabTitles, because both lists grow
		// together.
		return tabItems.Count-1;
	}
	
	public string GetTabTitle(int i)
	{
		return tabTitles[i];
	}
	
	public int GetTabCount()
	{
		return tabItems.Count;
	}



	/// <summary>
	/// Appends tabCount empty item lists without adding titles.
	/// </summary>
	public void SetTabCount(int tabCount)
	{
		for (int i = 0; i < tabCount; i++)
		{
			tabItems.Add( new List<int>());
		}
	}
	
	public int GetSectionsCount(int tabIndex)
	{
		return 1;
	}
	
	public int GetItemsCount(int tabIndex, int section)
	{
		return tabItems[tabIndex].Count;
	}
	
	/// <summary>
	/// A section of -1 selects the tab's banner, and index is then ignored. A -1 from either lookup
	/// returns null. Missing prices are requested lazily. Example: a sale entry with
	/// activeStoreIDIndex 1 asks for storeIDs[1] if no sell price is known, and for storeIDs[0] if
	/// no base price is known.
	/// </summary>
	public StoreEntry GetStoreItem(int tabIndex, int section, int index)
	{
		int storeEntryIndex = section!=-1?GetStoreEntryIndex(tabIndex, section, index):GetBannerStoreEntryIndex(tabIndex, index);
		if (storeEntryIndex == -1)
			return null;
		if (!storeEntries[storeEntryIndex].SellPriceAvailable)
		{
			_billing.getItemDetail (storeEntries[storeEntryIndex].storeIDs[storeEntries[storeEntryIndex].activeStoreIDIndex]);
		}
		
		if (storeEntries[storeEntryIndex].activeStoreIDIndex!=0 && !storeEntries[storeEntryIndex].BasePriceAvailable)
		{
			_billing.getItemDetail (storeEntries[storeEntryIndex].storeIDs[0]);
		}
		return storeEntries[storeEntryIndex];
	}

	public StoreEntry GetStoreEntryByIndex(int index)
	{
		return storeEntries[index];
	}
	
	public int GetEntryIndexByInAppID(string inappID)
	{
		for (int i = 0;i<storeEntries.Count;i++)
		{
			if (storeEntries[i].inappID == inappID)
				return i;
		}
		return -1;
	}
	
	public StoreEntry GetStoreEntryByInAppID(string inappID)
	{
		for (int i = 0;i<storeEntries.Count;i++)
		{
			if (storeEntries[i].inappID == inappID)
				return storeEntries[i];
		}
		return null;
	}
	
	/// <summary>
	/// The section is ignored, because every tab has exactly one section.
	/// </summary>
	int GetStoreEntryIndex(int tabIndex, int section, int index)
	{
		if (tabIndex >= tabItems.Count || index >= tabItems[tabIndex].Count)
		{
			return -1;
			
		}
		return tabItems[tabIndex][index];
	}
	
	int GetBannerStoreEntryIndex(int tabIndex, int index)
	{
		if (!tabBanners.ContainsKey(tabIndex))
		{
			return -1;
		}
		return tabBanners[tabIndex];
	}
	
	private System.Action<string> itemOpen;
	public event System.Action<string> OnItemOpen 
	{
		add {
			itemOpen += value;
		}
		remove {
			itemOpen -= value;
		}
		
	}

	System.Action <Billing.PurchaseResult> od;

	/// <summary>
	/// The handlers added here receive each failed purchase result except UserCancelled.
	/// </summary>
	public event System.Action <Billing.PurchaseResult> OnUnlockFailed
	{
		add {
			od += value;
		}
		remove {
			od -= value;
		}
	}

	private Billing _billing;
	
	void HandleOnItemOpen (string inappID)
	{
		if (itemOpen != null)
			itemOpen(inappID);
	}

	/// <summary>
	/// Creates a single-store-ID entry with an empty price slot at the same position. It adds no
	/// children-map key, so GetEntryChildren must not be called with it.
	/// </summary>
	public StoreEntry AddStoreEntry(string inapp_id, string store_id)
	{
		StoreEntry entry = new StoreEntry(inapp_id);
		entry.storeIDs.Add(store_id);
		entry.prices.Add(string.Empty);
		entry.activeStoreIDIndex = 0;
		storeEntries.Add(entry);
		entry.OnItemOpen += HandleOnItemOpen;
		entry.entryIndex = storeEntries.Count - 1;
		entry.RequestDetails();
		
		if (makeAllItemsFree)
			entry.IsFree = true;
		
		if (disableUnlockAllItems)
			entry.unlockMode = UnlockMode.Buy;
		
		return entry;
	}
	
	/// <summary>
	/// Merges or appends. A placeholder made earlier for a child that was listed before its own
	/// JSON is filled in place, so its index stays valid, and it becomes StoreItemBought if any
	/// parent is already past Stored.
	/// </summary>
	public StoreEntry AddStoreEntry(IDictionary json)
	{
		StoreEntry newEntry = new StoreEntry(json);
		StoreEntry existedEntry = storeEntries.Find(se=>se.inappID==newEntry.inappID);
		if (existedEntry!= null)
		{
			newEntry = existedEntry;
			newEntry.InitWithJSON(json);
			foreach(StoreEntry parent in newEntry.Parents)
				if (storeEntries[parent.entryIndex].State!=StoreItemState.Stored)
				newEntry.State = StoreItemState.StoreItemBought;
		}
		else
		{
			storeEntries.Add(newEntry);
			newEntry.OnItemOpen += HandleOnItemOpen;
		}

		if (makeAllItemsFree)
			newEntry.IsFree = true;
		
		if (disableUnlockAllItems)
			newEntry.unlockMode = UnlockMode.Buy;
		
		int entryIndex = storeEntries.FindIndex (se=>se.inappID ==newEntry.inappID);
		newEntry.entryIndex = entryIndex;
		var children_id_list = json["children"] as List<System.Object>;
		int numChildren = (children_id_list != null)?children_id_list.Count:0;
		List<int> childrenIndeces = new List<int>(numChildren);
		
		if (children_id_list != null)
		foreach (string ch_inappID in children_id_list) 
		{
			// A child that is not yet known gets a placeholder entry appended at the end. Its own
			// JSON later fills that placeholder through the merge path above.
			int childIndex = storeEntries.FindIndex (ch_se=>ch_se.inappID==ch_inappID);
			if (childIndex == -1)
			{
				childIndex = storeEntries.Count;
				StoreEntry fakeChildEntry = new StoreEntry(ch_inappID);
				storeEntries.Add(fakeChildEntry);
				fakeChildEntry.OnItemOpen += HandleOnItemOpen;
			}
			storeEntries[childIndex].entryIndex = childIndex;
			childrenIndeces.Add(childIndex);
		}

		
		// A key that already exists means the same inappID was defined twice. The error is logged
		// and the later child list replaces the earlier one.
		if (indexPathToChildrenIndeces.ContainsKey(entryIndex))
		{
			Debug.LogError ("Something WRONG happened in store!");
			indexPathToChildrenIndeces[entryIndex] = childrenIndeces;
		}
		else
			indexPathToChildrenIndeces.Add(entryIndex, childrenIndeces);
		
		foreach (int childIndex in indexPathToChildrenIndeces[newEntry.entryIndex])
		{
			newEntry.AddChild(storeEntries[childIndex]);
			storeEntries[childIndex].Parents.Add(newEntry);
		}
		
		// State is loaded only after parents and children are linked.
		newEntry.LoadState();
		
		return newEntry;
	}

	private static string StoreDir()
	{
		// The directory is created on demand under the cache path, which the system may clear, so
		// LoadStorePrefs copies the bundled default back in when the file is missing.
		string dir = Path.Combine(Application.temporaryCachePath, "Store");
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}
		return dir;
	}

	public void UpdateStore()
	{
		Evrerel.Dispatcher.EnsureDispatcher();
		string url = TuneStore.StoreServerURL + TuneStore.StorePrefsName;
		string json_path = Path.Combine(StoreDir(), TuneStore.StorePrefsName);
		string json_download_path = Path.Combine(StoreDir(), TuneStore.StorePrefsName + "_t");
		// The download goes to a separate "_t" file, so a failed download leaves the cached prefs
		// as they are. On success the file is copied over the cached copy and the flag is set, but
		// parsing waits for the next LoadStorePrefs call.
		DownloadFile.LoadWithDate(new System.Uri(url), json_download_path, (DownloadFile.DownloadStatus status) =>
		{
			Debug.Log("JSON downloaded with status " + status);
			if (status == DownloadFile.DownloadStatus.Success)
			{
				Debug.Log("StorePrefs loaded to " + json_download_path);
				if (!File.Exists(json_download_path))
					return;
				if (File.Exists(json_path))
					File.Delete(json_path);
				File.Copy(json_download_path, json_path);
				updateStorePrefs = true;
			}
		}, false);
	}

	/// <summary>
	/// Installs each entry that was bought but not yet installed, such as entries bought from an
	/// Owned result.
	/// </summary>
	void InternetConnectionExists()
	{
		foreach (StoreEntry entry in storeEntries)
		{
			if (entry.State == StoreItemState.StoreItemBought)
			{
				entry.Install(false);
			}
		}
	}

	public bool UnsupportedByDevice(string identificator)
	{
		return false;
	}

	/// <summary>
	/// Detaches entry and billing handlers and empties the entry list.
	/// </summary>
	public void Clear()
	{
		foreach (StoreEntry entry in storeEntries)
		{
			entry.OnItemOpen -= HandleOnItemOpen;
		}
		storeEntries.Clear();
		_billing.onBillingItemUpdated -= OnDetailsUpdated;
		_billing.onPurchaseResult -= OnPurchaseItem;
		_billing.onRestoredItems -= OnRestoredItems;
	}

	public void ShareFromStore(string inappID)
	{
		Debug.Log("ShareFromStore " + inappID);
		if (ShareFromStoreAction != null)
		{
			ShareFromStoreAction(inappID);
		}
	}

	/// <summary>
	/// Releases the same subscriptions and decrements the count that the constructor incremented.
	/// </summary>
	~StoreProvider()
	{
		Clear();
		instanceCounter--;
	}
}
