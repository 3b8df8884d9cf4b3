/*
 * Models one purchasable store item that can own downloadable files and child entries, forming a
 * tree through children and Parents. An entry is built from a JSON dictionary, and its state,
 * pause flag, extraction flag and previous-install flag are kept in PlayerPrefs under keys derived
 * from inappID. Buying goes through Billing, a share or a subscribe page; after that, Install
 * fetches the files one at a time through RemoteFileLoader, whose progress and completion
 * callbacks update loadedSizes, Progress and finally State, extracting a zip first. Changes to
 * Progress, State and ButtonState raise events and call ChildProgressChanged or ChildStateChanged
 * on each parent, which rebuild aggregate progress and state from the children. AddChild fills
 * only children, so upward propagation depends on Parents being filled separately.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Network;

public class StoreEntry {
	/// <summary>
	/// Aggregate sizes, progress and download state are computed over these entries.
	/// </summary>
	public System.Collections.Generic.List <StoreEntry> children = new System.Collections.Generic.List <StoreEntry> ();
	/// <summary>
	/// Each entry here is told to recompute whenever this entry's Progress, State or ButtonState
	/// changes.
	/// </summary>
	public List <StoreEntry> Parents = new List <StoreEntry> ();
	
	/// <summary>
	/// Raised both when State changes and when only ButtonState changes, so handlers should reread
	/// both.
	/// </summary>
	public event Action <StoreEntry> StateChanged;
	public event Action <StoreEntry,float> ProgressChanged;
	public event Action <StoreEntry> BasePriceChanged;
	public event Action <StoreEntry> SellPriceChanged;
	public event Action <string> OnItemOpen;
	
	public string title;
	public string description;
	public string inappID;
	
	public string bubbleText = string.Empty;
	public List <string> storeIDs;
	public List <string> prices;
	public List <string> files;
	
	public StoreEntry bundleOfferEntry = null;
	
	/// <summary>
	/// Minimum Device.Quality needed; null means no limit.
	/// </summary>
	int? minQuality = null;
	
	public long dataSize;
	/// <summary>
	/// Parallel to files and targetSizes; a file counts as complete when its loaded size equals its
	/// target size.
	/// </summary>
	public List <long> loadedSizes;
	public List <long> targetSizes;
	public bool canOpen = false;
	bool _hidden;
	
	public bool _prevInstalled;
	
	public int activeStoreIDIndex;
	public string textureName;
	public int tabIndex = 0;
	public bool enabled;
	public int entryIndex;
	public int bannerCount;
	public int bannerIndex;
	public bool bordersEnabled = false;
	public Color color = Color.white;
	public Color bundleColor = Color.white;
	public BubbleType bubbleType;
	public UnlockMode unlockMode;
	/// <summary>
	/// Raised by the parameterless and string constructors and by InitWithJSON, lowered by the
	/// finalizer.
	/// </summary>
	[HideInInspector] public static int instanceCounter = 0;
	StoreItemState _state = StoreItemState.StoreItemAvailable;
	Evrerel.Interface.StoreActionButtonState _buttonState = Evrerel.Interface.StoreActionButtonState.Buy;
	float _progress = 0;
	public bool IsFree = false;
	/// <summary>
	/// Persisted as 0 or 1 under inappID + "_userPaused"; 1 makes non-manual Install calls return
	/// early.
	/// </summary>
	int _isUserPaused;
	
	int FilesCount
	{
		get { return files == null ? 0 : files.Count; }
	}
	
	bool HasFiles
	{
		get { return FilesCount > 0; }
	}
	
	string FirstFile
	{
		get { return FilesCount <= 0 ? null : files[0]; }
	}
	
	bool NeedsExtract
	{
		get { return FirstFile.EndsWith(".zip"); }
	}
	
	public bool HasChildren
	{
		get { return children != null && children.Count > 0; }
	}
	
	/// <summary>
	/// Index of the first file whose loaded size differs from its target, or FilesCount when all
	/// match; e.g. loaded {500, 0} against target {500, 800} gives 1.
	/// </summary>
	int FileToLoad
	{
		get
		{
			for (int i = 0; i < FilesCount; ++i)
			{
				if (loadedSizes[i] != targetSizes[i])
					return i;
			}
			return FilesCount;
		}
	}
	
	bool AllFilesLoaded
	{
		get { return FileToLoad == FilesCount; }
	}
	
	/// <summary>
	/// The JSON hidden flag takes effect only while the entry is in the Stored state.
	/// </summary>
	public bool Hidden
	{
		get { return _hidden && State == StoreItemState.Stored; }
	}
	
	/// <summary>
	/// Unsupported when a minimum quality is set above the device's; otherwise a parent is
	/// supported if at least one child is, and a leaf is supported.
	/// </summary>
	public bool SupportedByDevice
	{
		get
		{
			if(minQuality.HasValue && minQuality.HasValue && Device.Quality < minQuality.Value)
				return false;
			else if(HasChildren)
			{
				foreach(StoreEntry entry in children)
					if(entry.SupportedByDevice)
						return true;
				return false;
			}
			else
				return true;
		}
	}
	
	public StoreEntry(System.Collections.IDictionary json)
	{
		InitWithJSON(json);
	}
	
	/// <summary>
	/// The state is read straight from PlayerPrefs under inappID; an absent key gives 0, which is
	/// cast to StoreItemState.
	/// </summary>
	public StoreEntry(string _inappID)
	{
		instanceCounter++;
		
		this.title = string.Empty;
		this.inappID = _inappID;
		this.storeIDs = new List <string> ();
		this.prices = new List <string> ();
		this.description = string.Empty;
		this.enabled = false;
		
		_state = (StoreItemState) PlayerPrefs.GetInt(inappID);
	}
	
	public StoreEntry ()
	{
		instanceCounter++;
	}
	
	public void InitWithJSON (System.Collections.IDictionary json) 
	{
		
		instanceCounter++;
		inappID = json["inappID"] as string;
		title = json["title"] as string;
		// A missing title falls back to inappID + "_title", which then serves as the localization
		// key.
		if (title == null) title = inappID + "_title";
		
		title = Localization.Localize(title, "store");
		
		// storeIDs must be present as a list of strings; its count fixes the number of price
		// slots.
		this.storeIDs = (json["storeIDs"] as List <object>).Cast <string> ().ToList ();
		
		if (json.Contains("canOpen"))
			this.canOpen = Convert.ToInt16(json["canOpen"]) == 1;
		
		if (json.Contains("hidden"))
			this._hidden = Convert.ToInt16(json["hidden"]) == 1;		
		
		this.activeStoreIDIndex = 0;
		
		// One empty price per store ID, filled in later by SetPrice.
		this.prices = new List <string> (this.storeIDs.Count);
		for(int i = 0; i < this.storeIDs.Count; i++)
			this.prices.Add(string.Empty);
		
		if (json.Contains("files")) {
			System.Collections.IList jsonFiles = json["files"] as List <object>;
			this.files = new List <string> ();
			this.targetSizes = new List <long> ();
			this.loadedSizes = new List <long> ();
			
			// Each item supplies filename and filesize; loaded sizes start at zero and are then
			// raised to the length of any file already on disk, so partial or finished downloads
			// resume from where they stand.
			foreach(System.Collections.IDictionary item in jsonFiles) {
				this.targetSizes.Add (Convert.ToInt32 (item["filesize"]));
				this.files.Add (item["filename"] as string);
				this.loadedSizes.Add (0);
			}
			// Fires for every remote file created; OnCreatedRemoteFile filters by path so only
			// this entry's files get its callbacks.
			RemoteFileLoader.RemoteFileAdded += OnCreatedRemoteFile;
			
			for(int i = 0; i < FilesCount; i ++)
			{
				var filepath = GetDataPath (i);
				if(System.IO.File.Exists (filepath))
				{
					var fileinfo = new System.IO.FileInfo(filepath);
					this.loadedSizes[ i ] = fileinfo.Length;
				}
			}
			// Total of target sizes, which DataSize uses for a leaf.
			this.dataSize = targetSizes.Sum ();
		}
		
		// Any value other than twitter, subscribe or facebook maps to Buy.
		if (json.Contains ("unlockMode"))
			unlockMode = (json["unlockMode"] as string) == "twitter" ? UnlockMode.Twitter : (json ["unlockMode"] as string) == "subscribe" ? UnlockMode.Subscribe :
				(json ["unlockMode"] as string) == "facebook" ? UnlockMode.Facebook : UnlockMode.Buy;
		
		else
			unlockMode = UnlockMode.Buy;

		if (json.Contains ("minQuality"))
			minQuality = Convert.ToInt32(json["minQuality"]);
		
		// The short text replaces the full one only when Localize returns something other than the
		// key it was given.
		string detailKey = Localization.Localize(inappID + "_detail_desc", "store");
		
		description = detailKey ;
		if(!Evrerel.Interface.StoreUtils.IsTablet) { // Show the short version of the description if we are on a phone
			string shortdetailKey = inappID + "_detail_desc_short";
			string description_short = Localization.Localize(shortdetailKey, "store");
			if(shortdetailKey != description_short)
				description = description_short;
		}
		
		this.enabled = Convert.ToInt16(json["enabled"]) == 1;
		Progress = CalculateProgress();
		bannerCount = Convert.ToInt32(json["bannerCount"]);
		// A saved banner index is reused while it stays below bannerCount; otherwise a new random
		// index in [0, bannerCount) is picked and saved, e.g. a saved 3 with bannerCount 2 picks
		// again.
		if (bannerCount > 0) {
			bool generateNew = true;
			if(PlayerPrefs.HasKey(inappID+"_banner")){
				bannerIndex = PlayerPrefs.GetInt(inappID+"_banner");
				if(bannerIndex<bannerCount){
					generateNew = false;
				}
			}
			if(generateNew){
				bannerIndex = UnityEngine.Random.Range(0, bannerCount);
				PlayerPrefs.SetInt(inappID+"_banner",bannerIndex);
			}
			
		} else {
			bannerIndex = 0;
		}
		// These replace the Color.white defaults for every entry built from JSON.
		color = new Color(0,1,1);
		bundleColor = new Color(1,0,0);
		
		_prevInstalled = Convert.ToBoolean(PlayerPrefs.GetInt(inappID + "_upd", 0));
		LoadUserPaused();
	}
	
	void LoadUserPaused()
	{
		_isUserPaused = PlayerPrefs.GetInt(inappID + "_userPaused");		
	}
	
	/// <summary>
	/// The setter writes through to PlayerPrefs and saves immediately.
	/// </summary>
	public int IsUserPaused
	{
		get { return _isUserPaused; }
		
		set
		{
			_isUserPaused = value;
			PlayerPrefs.SetInt(inappID + "_userPaused", _isUserPaused);
			PlayerPrefs.Save();
		}
	}
	
	public bool PrevInstalled
	{
		get { return _prevInstalled; }
		
		set
		{
			_prevInstalled = value;
			PlayerPrefs.SetInt(inappID + "_upd", _prevInstalled ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Restores the persisted state and reconciles it with what is on disk. A bought leaf with no
	/// files on a supported device is promoted to Installed; an Installed entry whose content is no
	/// longer complete drops to bought, is marked user-paused and previously installed, flags the
	/// provider for a product update, and its available children become paused and bought.
	/// </summary>
	public void LoadState()
	{
		StoreItemState st = (StoreItemState) PlayerPrefs.GetInt(inappID);
		
		if(HasFiles == false && st == StoreItemState.StoreItemBought && HasChildren == false && SupportedByDevice == true)
		{
			st = StoreItemState.Installed;
		}
		else if(st == StoreItemState.Installed && ContentDownloaded == false)
		{
			
			st = StoreItemState.StoreItemBought;
			Progress = CalculateProgress();
			
			IsUserPaused = 1;
			PrevInstalled = true;
						
			StoreProvider.Instance.shouldUpdateProduct = true;
			
			foreach(StoreEntry entry in children)
			{
				if(entry.State == StoreItemState.StoreItemAvailable)
				{
					entry.IsUserPaused = 1;
					entry.State = StoreItemState.StoreItemBought;
				}
			}
		}
		
		// Any state other than available makes available children bought, so owning a bundle
		// unlocks its parts.
		if(st != StoreItemState.StoreItemAvailable)
		{
			foreach(StoreEntry entry in children)
			{
				if(entry.State == StoreItemState.StoreItemAvailable)
					entry.State = StoreItemState.StoreItemBought;
			}
		}
		// Going through the setter also picks the button state, saves, notifies, and may promote
		// bought to Installed when content is present.
		State = st;
	}
	
	/// <summary>
	/// Progress is recomputed because DataSize and LoadedSize include children.
	/// </summary>
	public void AddChild(StoreEntry childEntry)
	{
		if(children == null)
			children = new List <StoreEntry> ();
		
		children.Add(childEntry);
		Progress = CalculateProgress();
	}
	
	/// <summary>
	/// Loaded fraction of the total; a total of zero gives 0 instead of dividing by zero. E.g. 300
	/// of 1200 bytes gives 0.25.
	/// </summary>
	float CalculateProgress()
	{
		var fullSize = DataSize;
		if(fullSize == 0)
			return 0;
		
		return (float) LoadedSize / (float) fullSize;
	}
	
	
	/// <summary>
	/// Used after facebook sharing
	/// </summary>

	void HandleShareFinished (Sharing.SharingMode mode, Sharing.SharingResult result)
	{
		// A successful Twitter or Facebook share unlocks the entry as bought; the handler
		// unsubscribes itself whatever the outcome, pairing with the subscription made in
		// PerformAction.
		switch (mode) {
		case Sharing.SharingMode.Twitter:
		case Sharing.SharingMode.Facebook: {
			if (result == Evrerel.Interface.Sharing.SharingResult.Successful)
				State = StoreItemState.StoreItemBought;
			break;
		}
		}
		Sharing.Instance.onSharingFinished -= HandleShareFinished;
	}
	
	~StoreEntry()
	{
		instanceCounter --;
	}
	
	public void RequestDetails()
	{
		// One detail request per store ID, in order.
		for(int i = 0; i < storeIDs.Count; i++)
			Billing.Instance.getItemDetail(storeIDs[i]);
	}
	
	/// <summary>
	/// Returns all store keys (product who scan) ids assigned to one product.
	/// </summary>
	public string storeStrings
	{
		get
		{
			// Joins non-empty store IDs with single spaces, e.g. {"a", "", "b"} gives "a b".
			string result = string.Empty;
			foreach(string str in this.storeIDs)
				if(!string.IsNullOrEmpty(str)) //filtering empty keys
				{
					if(!string.IsNullOrEmpty(result))
						result += " ";
					result += str;
				}
			return result;
		}
	}
	
	/// <summary>
	/// Also true for disabled or free entries, since BasePrice then returns localized text.
	/// </summary>
	public bool BasePriceAvailable
	{
		get { return this.BasePrice != string.Empty; }
	}
	
	public bool SellPriceAvailable
	{
		get { return this.SellPrice != string.Empty; }
	}
	
	/// <summary>
	/// A price counts as free when it has at least one digit and every digit is 0: "$0.00" becomes
	/// the localized "Free", while "$0.99" or a string with no digits is kept. index must lie
	/// within prices.
	/// </summary>
	public void SetPrice(int index, string newPrice)
	{
		bool isFree = true;
		bool hasDigit = false;		
		for(int i = 0; i < newPrice.Length; i++) {
			if(char.IsDigit(newPrice[i])) {
				hasDigit = true;
				if(newPrice[i] != '0') {
					isFree = false;
					break;
				}
			}
		}
		
		if(isFree)
		{
			if(hasDigit)
				newPrice = Localization.Localize("Free", "store");
		}

		this.prices[index] = newPrice;
		
		// Sell-price listeners fire for the active slot; base-price listeners fire for slot 0 only
		// when it is not also active, so one update never raises both.
		if(index == activeStoreIDIndex && SellPriceChanged != null)
			SellPriceChanged(this);
		
		if(index == 0 && activeStoreIDIndex != 0 && BasePriceChanged != null)
			BasePriceChanged(this);
	}
	
	public string SellPrice
	{
		get
		{
			// Disabled wins over free, which wins over the stored price.
			if(!enabled)
				return Localization.Localize("COMING_SOON", "store");
			else {
				if(IsFree)
					return Localization.Localize("Free", "store");
				
				// An out-of-range active index is reset to 0 here as a side effect of reading the
				// price.
				if(activeStoreIDIndex >= prices.Count)
					activeStoreIDIndex = 0;
				
				return prices[activeStoreIDIndex];
			}
		}
	}
	
	public string BasePrice
	{
		get
		{
			if(!enabled)
				return Localization.Localize("COMING_SOON", "store");
			else {
				if(IsFree)
					return Localization.Localize("Free", "store");
				
				return prices[0];
			}
		}
	}
	
	public float Progress
	{
		get { return _progress; }
		// Acts only on a real change, then notifies listeners and asks each parent to recompute
		// its aggregate progress.
		set
		{
			if(_progress != value)
			{
				_progress = value;
				if(ProgressChanged != null)
					ProgressChanged(this, _progress);
				
				foreach(StoreEntry entry in this.Parents)
					entry.ChildProgressChanged();
			}
		}
	}
	
	
	
	public StoreItemState State
	{
		get { return _state; }
		// Normalises the requested state: bought becomes Installed when content is already
		// downloaded, otherwise it shows Pause; Installed shows Open; available shows Buy; other
		// states keep the current button. The button is applied first, so StateChanged can fire
		// twice, and only a real state change is persisted under inappID and passed to parents.
		set
		{
			var new_state = value;
			Evrerel.Interface.StoreActionButtonState _newButtonState = _buttonState;
			if(new_state == StoreItemState.StoreItemAvailable) {
				_newButtonState = Evrerel.Interface.StoreActionButtonState.Buy;
			}
			
			if(new_state == StoreItemState.StoreItemBought)
			{
				if(ContentDownloaded) {
					new_state = StoreItemState.Installed;
				} else {
					_newButtonState = Evrerel.Interface.StoreActionButtonState.Pause;
				}
			}
			
			if(new_state == StoreItemState.Installed)
				_newButtonState = Evrerel.Interface.StoreActionButtonState.Open;
			
			this.ButtonState = _newButtonState;
			
			if(_state != new_state)
			{
				_state = new_state;
				PlayerPrefs.SetInt(inappID, (int) _state);
				
				if(StateChanged != null)
					StateChanged(this);
				foreach(StoreEntry p in this.Parents)
					p.ChildStateChanged();
			}
		}
	}
	
	public Evrerel.Interface.StoreActionButtonState ButtonState
	{
		get { return _buttonState; }
		// Raises the same StateChanged event and parent recomputation as State does.
		set
		{
			if(_buttonState != value)
			{
				_buttonState = value;
				if(StateChanged != null)
					StateChanged(this);
				foreach(StoreEntry p in this.Parents)
					p.ChildStateChanged();
			}
		}
	}
	
	public bool BorderEnabled
	{
		get
		{
			return bordersEnabled;	
		}
	}
	
	public Color ItemColor
	{
		get
		{
			return color;
		}
	}
	
	public Color BundleColor
	{
		get
		{
			return bundleColor;
		}
	}
	
	public UnlockMode UnlockMode
	{
		get
		{
			return this.unlockMode;
		}
	}

	public bool HasStoreID(string id)
	{
		return storeIDs.Contains(id);
	}
	
	/// <summary>
	/// Handles only Buy and Open: Buy shows Wait and starts a purchase of the active store ID, Open
	/// raises OnItemOpen with inappID.
	/// </summary>
	public void PerformBasicAction()
	{		
		if(!enabled)
			return;
		
		if(_buttonState == Evrerel.Interface.StoreActionButtonState.Buy)
		{
			FlurryAgent.Instance.logEvent("Buy_" + storeIDs[activeStoreIDIndex]);
			
			this.ButtonState = Evrerel.Interface.StoreActionButtonState.Wait;
			Billing.Instance.purchaseItem(storeIDs[activeStoreIDIndex]);
		} else if(_buttonState == Evrerel.Interface.StoreActionButtonState.Open) {
			if(OnItemOpen != null)
				OnItemOpen(this.inappID);
		}
	}

	/// <summary>
	/// Dispatches on the button state: Buy unlocks by purchase, share or subscribe according to
	/// UnlockMode; Open raises OnItemOpen; Pause resumes the download manually; Download pauses it
	/// while bytes remain.
	/// </summary>
	public void PerformAction(Evrerel.Interface.Control button)
	{
		Debug.LogError(title + " perform action with state " + _buttonState);
		if(!enabled)
			return;
		
		if(_buttonState == Evrerel.Interface.StoreActionButtonState.Buy)
		{
			Audio.PlayClick();						
			if( this.UnlockMode == UnlockMode.Buy) {
				FlurryAgent.Instance.logEvent("Buy_" + button.name);
			
				this.ButtonState = Evrerel.Interface.StoreActionButtonState.Wait;
				// Free entries skip the store and report a finished purchase to billing directly.
				if( this.IsFree ) {
					Billing.Instance.OnPurchaseItem(storeIDs[activeStoreIDIndex],Billing.PurchaseResult.Purchased);
				} else Billing.Instance.purchaseItem(storeIDs[activeStoreIDIndex]);
			} else if (this.UnlockMode == UnlockMode.Facebook) {
				FlurryAgent.Instance.logEvent("UnlockFacebook_" + button.name);
				
				// Subscribed before sharing so the result is caught; HandleShareFinished removes
				// it again.
				Sharing.Instance.onSharingFinished += HandleShareFinished;
				Sharing.Instance.ShareFacebook(Localization.Localize("PROMO_facebook", "store"), null, "text/plain");
			} else if (this.UnlockMode == UnlockMode.Twitter) {
				FlurryAgent.Instance.logEvent("UnlockTwitter_" + button.name);
				
				Sharing.Instance.onSharingFinished += HandleShareFinished;
				Sharing.Instance.ShareTwitter(Localization.Localize("PROMO_twitter", "store"), null, "text/plain");
			} else if (this.UnlockMode == UnlockMode.Subscribe) {
				FlurryAgent.Instance.logEvent("UnlockSubscribe_" + button.name);

				Application.OpenURL("http://newsletter.example/subscribe");
				
				// Subscribe mode unlocks right after the page is opened, with no confirmation.
				State = StoreItemState.StoreItemBought;
			}
			
		}
		else if(_buttonState == Evrerel.Interface.StoreActionButtonState.Open) {
			Audio.PlayClick();
			if(OnItemOpen != null)
				OnItemOpen(this.inappID);
		}
		else if(_buttonState == Evrerel.Interface.StoreActionButtonState.Pause) {
			Audio.PlayClick();
			// Passing true ignores and then clears the user pause flag.
			Install(true);
		}
		else if(_buttonState == Evrerel.Interface.StoreActionButtonState.Download) {
			if(LoadedSize < DataSize) {
				Audio.PlayClick();
				PauseDownloadingContent();
			}
		}
	}
	
	
	/// <summary>
	/// Stops downloads, deletes the extracted folder for zip content, deletes zip files (or every
	/// file when forcedRemove) and zeroes their loaded sizes, clears the extracted flag and sets
	/// bought; with content now incomplete the setter leaves the button at Pause. Kept files keep
	/// their loaded sizes, so a later install fetches only the removed ones.
	/// </summary>
	public void Uninstall(bool forcedRemove)
	{
		PauseDownloadingContent();
		
		if(HasFiles)
		{
			if(NeedsExtract)
			{
				var path = PathInStorage (inappID);
				if(System.IO.Directory.Exists (path))
					System.IO.Directory.Delete (path, true);
			}
			
			for(int i = 0; i < FilesCount; i ++) 
			{
				if(files[i].EndsWith(".zip") || forcedRemove)
				{
					if(System.IO.File.Exists(GetDataPath (i)))
						System.IO.File.Delete(GetDataPath (i));
					
					loadedSizes[i] = 0;
				}
			}
		}
		Progress = CalculateProgress();
		
		PlayerPrefs.SetInt(inappID + "_extracted", 0);
		PlayerPrefs.Save();
		State = StoreItemState.StoreItemBought;
	}
	
	/// <summary>
	/// Automatic installs respect a user pause; manual ones go ahead and then clear it. Children
	/// not yet installed are installed with the same flag.
	/// </summary>
	public void Install(bool manually)
	{		
		if(!manually && IsUserPaused == 1)
			return;
		
		PrevInstalled = false;
		DownloadContent();
		
		foreach(StoreEntry entry in children)
			if(entry.State != StoreItemState.Installed)
				entry.Install(manually);
		
		if(manually)
			IsUserPaused = 0;
	}
	
	/// <summary>
	/// Fetches one file per call: the first incomplete file is requested, and StoreEntryComplete
	/// calls back here for the next. Downloaded content only shows Open, a parent without files
	/// only shows Download because its children do the work, and when every file is already on disk
	/// it goes straight to completion handling.
	/// </summary>
	void DownloadContent()
	{
				if(ContentDownloaded)
		{
			this.ButtonState = Evrerel.Interface.StoreActionButtonState.Open;
			return;
		}
				if(!HasFiles && HasChildren)
		{
			this.ButtonState = Evrerel.Interface.StoreActionButtonState.Download;
			return;
		}
		if(AllFilesLoaded)
		{
			StoreEntryComplete(RemoteFile.LoadStatus.Complete, GetDataPath(0));
			return;
		}
		
		var fileToLoad = FileToLoad;
		var dataurl = GetDataURL(fileToLoad);
		var datapath = GetDataPath(fileToLoad);
		
		var remotefile = RemoteFileLoader.Instance.CreateRemoteFile(dataurl, datapath);
		// No remote file means the entry stays paused and nothing is started.
		if(remotefile == null)
		{
			this.ButtonState = Evrerel.Interface.StoreActionButtonState.Pause;
			return;
		}
		else
			this.ButtonState = Evrerel.Interface.StoreActionButtonState.Download;
		
		RemoteFileLoader.Instance.StartFileProcessing(datapath, inappID);
	}
	
	/// <summary>
	/// Once all files are loaded, progress is forced to 1 and the entry installs, after
	/// ThreadedExtractor unpacks the first file into a folder named inappID when it is a zip. The
	/// extracted flag is saved before State is set so ContentDownloaded is true and the setter
	/// keeps Installed; the archive is then deleted. If files remain, the next starts only while
	/// the button still shows Download, so a pause breaks the chain.
	/// </summary>
	public void StoreEntryComplete(RemoteFile.LoadStatus status, string datapath)
	{
		if(status == RemoteFile.LoadStatus.Complete)
		{			
			if(AllFilesLoaded)
			{
				Progress = 1;
				if(NeedsExtract)
				{
					ThreadedExtractor.Extract(GetDataPath(0), PathInStorage(inappID), ThreadedExtractor.ExtractMode.FolderMode, 
					() => {					
							PlayerPrefs.SetInt(inappID + "_extracted", 1);
							PlayerPrefs.Save();
							State = StoreItemState.Installed;					
							System.IO.File.Delete(GetDataPath(0));
					});
				}
				else
				{
					State = StoreItemState.Installed;
				}
			}
			else
			{
				if(this.ButtonState == Evrerel.Interface.StoreActionButtonState.Download)
					DownloadContent();
			}
		}
		else if(status == RemoteFile.LoadStatus.Interrupted)
		{
			//If it fails and nothing is loading
			if(RemoteFileLoader.Instance.IsLoadingAnyFile(inappID) == false)
				this.ButtonState = Evrerel.Interface.StoreActionButtonState.Pause;
			
		}
	}
	
	public void StoreEntryProgress(long progress, string datapath)
	{		
		// Maps the reported path back to a file index; progress is that file's loaded byte count.
		int fileIndex = -1;
		for(int i = 0; i < FilesCount; ++i)
		{
			if(GetDataPath(i) == datapath)
			{
				fileIndex = i;
				break;
			}
		}
		if(fileIndex == -1 || fileIndex == FilesCount)
		{
			Debug.LogError("StoreEntryProgress " + inappID + " progress = " + progress + ", datapath = " + datapath + " returns with FileNotFound");
			return;
		}
		
		// An unchanged count is ignored so no redundant progress events are raised.
		if(loadedSizes[fileIndex] == progress)
			return;
		
		loadedSizes[fileIndex] = progress;
		
		Progress = CalculateProgress();
	}
	
	/// <summary>
	/// Registers progress and completion callbacks only for paths that belong to this entry's
	/// files.
	/// </summary>
	void OnCreatedRemoteFile(string filepath)
	{
		if(HasFiles == false)
			return;
		
		for(int i = 0; i < FilesCount; ++i)
		{			
			if(GetDataPath(i) == filepath)
			{
				RemoteFileLoader.Instance.RegisterDelegates(inappID, filepath,
					new RemoteFile.ProgressDelegate(StoreEntryProgress),
					new RemoteFile.CompleteDelegate(StoreEntryComplete));
			}
		}
	}
	
	/// <summary>
	/// Marks the entry user-paused so automatic installs skip it, stops processing of each of its
	/// files, pauses children recursively and shows Pause. Does nothing once content is downloaded.
	/// </summary>
	public void PauseDownloadingContent()
	{
		if(ContentDownloaded)
			return;
		
		Debug.LogError("StoreEntry.PauseDownloadingContent " + inappID);
		
		IsUserPaused = 1;
		
		int fileToLoad;
		for(fileToLoad = 0; fileToLoad < FilesCount; fileToLoad++)
			RemoteFileLoader.Instance.StopFileProcessing(GetDataPath(fileToLoad), inappID);
		
		foreach(StoreEntry entry in children)
			entry.PauseDownloadingContent();
		
		ButtonState = Evrerel.Interface.StoreActionButtonState.Pause;
	}
	
	
	public string GetDataURL(int fileIndex)
	{
		// Builds base/inappID/platform/version/filename, e.g. file index 1 gives the second file's
		// name as the last segment.
		return string.Format ("{0}/{1}/{2}/{3}/{4}", BaseUrl, inappID, Device.PlatformName, this.Version, files[fileIndex]);
	}
	
	public int Version { get { return TuneStore.GetProductVersion (inappID); } }
	
	static string BaseUrl { get { return TuneStore.StorageURL; } }	
	

	string GetDataPath(int fileIndex)
	{
		return PathInStorage(files[fileIndex]);
	}
	
	/// <summary>
	/// Joins name onto the storage folder and throws IOException when the full path leaves it, e.g.
	/// "../x.zip". The base gets a trailing separator so a sibling folder whose name merely starts
	/// with "Storage" does not pass the prefix test.
	/// </summary>
	static string PathInStorage(string name)
	{
		var storageDir = StorageDir();
		var path = System.IO.Path.Combine(storageDir, name);
		var baseFull = System.IO.Path.GetFullPath(storageDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
		var full = System.IO.Path.GetFullPath(path);
		if(!full.StartsWith(baseFull, StringComparison.Ordinal))
			throw new System.IO.IOException("Path is outside the storage directory: " + name);
		return path;
	}
	
	public static string StorageDirName { get { return "Storage"; } }
	
	/// <summary>
	/// Creates the folder on first use, so every caller receives a directory that exists.
	/// </summary>
	public static string StorageDir()
	{
		var path = System.IO.Path.Combine(Application.persistentDataPath, StorageDirName);
		
		if(!System.IO.Directory.Exists(path))
			System.IO.Directory.CreateDirectory(path);
		
		return path;
	}
	
	/// <summary>
	/// Unsupported entries count 0; parents sum their supported children recursively and leaves use
	/// dataSize.
	/// </summary>
	public long DataSize
	{
		get 
		{
			if(!SupportedByDevice)
				return 0;
			
			if(HasChildren) {
				long result = 0;
                
                foreach(StoreEntry entry in children)
                    if(entry.SupportedByDevice)
                        result +=entry.DataSize;
				
				return result;
			} else {
				if(this.SupportedByDevice)
					return dataSize;
				
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Follows the same rules as DataSize so their ratio in CalculateProgress stays consistent; a
	/// leaf sums its loadedSizes.
	/// </summary>
	public long LoadedSize
	{
		get
		{
			if(!SupportedByDevice)
				return 0;
			
			if(HasChildren)
			{
				long result = 0;
				foreach(StoreEntry entry in children)
				{
					if(entry.SupportedByDevice)
						result += entry.LoadedSize;
				}
				return result;
			}
			else
			{
				if(this.loadedSizes == null)
					return 0;
				
				long result = 0;
				for(int i = 0; i < this.loadedSizes.Count; i++)
					result += this.loadedSizes[i];
				
				return result;
			}
		}
	}
	
	/// <summary>
	/// Without files, true unless some supported child is incomplete. With files, true when all
	/// bytes are loaded and either no extraction is needed or it has happened; otherwise the
	/// extracted flag alone decides, so extracted content still counts after its archive is
	/// deleted.
	/// </summary>
	public bool ContentDownloaded
	{
		get
		{
			if(HasFiles == false) {
				if(HasChildren) {
	                foreach(StoreEntry entry in children)
	                {
	                    if(entry.ContentDownloaded == false && entry.SupportedByDevice)
	                        return false;
	                }
	            }
				return true;
			}
			
			bool havenough = LoadedSize == DataSize;
			bool extracted = PlayerPrefs.GetInt(inappID + "_extracted", 0) == 0 ? false : true;
			
			bool result = havenough && (!NeedsExtract || extracted) ? true : extracted;
			return result;
		}
	}
	
	public void ForceStateChanged()
	{
		if(StateChanged != null)
			StateChanged(this);
	}
	
	/// <summary>
	/// Called from a child's Progress setter.
	/// </summary>
	public void ChildProgressChanged()
	{
		Progress = CalculateProgress();
	}
	
	/// <summary>
	/// Rebuilds progress and state from the children. With all installed, or no children at all, a
	/// parent that is not available becomes Installed; otherwise an Installed parent drops to
	/// bought. While bought, a downloading child makes the parent show Download, and failing that a
	/// paused child makes it show Pause.
	/// </summary>
	public void ChildStateChanged()
	{
		bool allinstalled = true;
		bool somePaused = false;
		bool someDownload = false;
		
		foreach(StoreEntry entry in children)
		{
			if(entry.State != StoreItemState.Installed)
				allinstalled = false;
			if(entry.ButtonState == Evrerel.Interface.StoreActionButtonState.Pause)
				somePaused = true;
			if(entry.ButtonState == Evrerel.Interface.StoreActionButtonState.Download)
				someDownload = true;
		}
		
		Progress = CalculateProgress();
		
		if(allinstalled)
		{
			if(State != StoreItemState.StoreItemAvailable)
				State = StoreItemState.Installed;
		}
		else if(State == StoreItemState.Installed)
		{
			State = StoreItemState.StoreItemBought;
		}
		
		if(State == StoreItemState.StoreItemBought)
		{
			if(someDownload == true)
				this.ButtonState = Evrerel.Interface.StoreActionButtonState.Download;
			else if(somePaused == true)
				this.ButtonState = Evrerel.Interface.StoreActionButtonState.Pause;
		}
	}
	
}

public enum BubbleType {
	None,
	Star,
	Sale
}
