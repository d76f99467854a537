/*
 * Drives an arsenal screen that sorts the available gear into six weapon categories and shows each
 * category as a swipeable carousel. Init fills one GearItemsHolder per category from
 * EquipmentManager and sorts it. ResetNavigator then builds one GearPreview per item, in the same
 * order, into the SwitchNavigatorClass graphics lists, so a list index means the same thing in
 * both places. Start, OnEnable and category changes scroll to the item to show or to an equipped
 * weapon. Swipes, touches and Update's requestItem move the carousel, and navigator callbacks
 * refresh the skin, ArsenalUI and the free gift panel through UpdateCurrentItem.
 */
using System.Collections.Generic;
using UnityHelpers;
using System;
using System.Linq;

/// <summary>
/// Expects a SwitchNavigatorClass on the same GameObject, which Init and
/// SetUpCurrentCategoryAndButton fetch with GetComponent.
/// </summary>
public class ArsenalWeaponController : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Set by the first Awake; any later copy disables itself. OnDestroy clears it only when it
	/// still points to the destroyed copy.
	/// </summary>
	public static ArsenalWeaponController instance;
	
	public UnityEngine.AudioClip swipeSound;
	/// <summary>
	/// Update reads this once, searches only the current category for a matching itemKey, and then
	/// sets it back to null whether or not a match was found.
	/// </summary>
	[UnityEngine.HideInInspector] public string requestItem; //move from current position to the requestItemPosition, if it is available in category
	
	SwitchNavigatorClass navigator;
	
	public UnityEngine.GameObject next, previous;
	
 	/// <summary>
 	/// Reads through navigator, so it works only after Init has assigned it.
 	/// </summary>
 	public UnityEngine.GameObject CurrentItemGraphic {
        get {
            return navigator.CurrentItemGraphic;
		}
    }

    /// <summary>
    /// Write-only. OnEnable reads the field to force an immediate switch and then sets it back to
    /// true, so a false value lasts for one enable.
    /// </summary>
    public bool IsWeaponAnimatingAllow
    {
        set { isWeaponAnimatingAllow = value; }
    }

	/// <summary>
	/// Uses the navigator's current index within the current category as an index into items. This
	/// is correct only because ResetNavigator adds the graphics in the same order as items.
	/// </summary>
	public GearItem CurrentItem {
		get {
			return itemsHolderList[currentCategory].items[navigator.itemsGraphicsHolderList[currentCategory].currentItem];
		}
	}
	/// <summary>
	/// Gates both swipe handlers; Start and OnEnable set it true and OnDisable sets it false.
	/// </summary>
	public bool swipeIsAllowed = false;
	/// <summary>
	/// OnDisable aborts and clears it when it is set.
	/// </summary>
	UnityHelpers.Sequence scheduledAllowed = null;

	/// <summary>
	/// OnEnable compares this count with the category's item count to decide whether its right
	/// switch is forced. A category outside the six maps to -1, and List indexing rejects that with
	/// an ArgumentOutOfRangeException.
	/// </summary>
	public void WeaponLoadedWasFinished(GearItem.GearItemCategory category)
	{
	    itemsHolderList[CategoryToInt(category)]._countOfLoadedWeapons++;
	}
	/// <summary>
	/// Static, so it is shared by every instance. When true, Start skips its initial scroll.
	/// OnDestroy resets it.
	/// </summary>
	private static bool reRolled = false;

	/// <summary>
	/// The returned indices must match the order of the Add calls in Init, since they index
	/// itemsHolderList and the navigator's lists directly.
	/// </summary>
	int CategoryToInt(GearItem.GearItemCategory category)
	{
		if (category == GearItem.GearItemCategory.PISTOL)
		{
			return 0;
		} 
		if (category == GearItem.GearItemCategory.SMG)
		{
			return 1;
		}
		if (category == GearItem.GearItemCategory.ASSAULT_RIFLE)
		{
			return 2;
		}
		if (category == GearItem.GearItemCategory.SHOTGUN)
		{
			return 3;
		}
		if (category == GearItem.GearItemCategory.HEAVY_RIFLE)
		{
			return 4;
		}
		if (category == GearItem.GearItemCategory.SNIPER_RIFLE)
		{
			return 5;
		}
		
		return -1;
	}
	
    /// <summary>
    /// Holds one entry per category at indices 0 to 5, in CategoryToInt order, once Init has run.
    /// </summary>
    private List<GearItemsHolder> itemsHolderList = new List<GearItemsHolder>();

    List<GearItem> collection;
	
	[UnityEngine.SerializeField] UnityEngine.GameObject parentForAllCategories;
	
    /// <summary>
    /// Index 1 in CategoryToInt terms, so the SMG category is shown first.
    /// </summary>
    int currentCategory = 1;
	
	/// <summary>
	/// Updates the controller, the navigator and the highlighted button. Unlike
	/// SetUpCurrentCategoryAndButton it does not call OnEnable, so the carousel is not rescrolled
	/// or refreshed.
	/// </summary>
	public void SetCurrentCattegory(GearItem.GearItemCategory category) {
		int whatCategory = CategoryToInt(category);
		currentCategory = whatCategory;
		navigator.CurrentCategory = whatCategory;
		
		ArsenalUI.instance.SetWhichButtonWasPressed(whatCategory);
		
	}
	
	
	/// <summary>
	/// Keeps Init from building the lists and preview objects a second time.
	/// </summary>
	bool inited = false;
    bool isWeaponAnimatingAllow = true;

	/// <summary>
	/// A swipe to the right adds one and a swipe to the left subtracts one, whatever the page
	/// count. Update measures requestItem's distance from this value.
	/// </summary>
	int currentPage = 0;

    /// <summary>
    /// Clearing reRolled lets a later instance's Start run the initial scroll, unless dontReroll is
    /// still set.
    /// </summary>
    public void OnDestroy()
    {
        reRolled = false;
        if (instance == this)
            instance = null;
    }
    
	void Awake() {
		if (instance == null) {
			instance = this;
		} else {
			UnityEngine.Debug.Log("secound instance error");
			this.enabled = false;
		}
	}
	
	/// <summary>
	/// OnEnable runs before Start and does nothing while inited is false, so the first setup
	/// happens here. Init runs first because everything below uses the lists it fills.
	/// </summary>
	void Start() {
		if (!inited) {
			Init();
		}
		
		swipeIsAllowed = true;

		// dontReroll starts true, so the first Start skips the scroll. Consuming it lets Starts
		// that follow an OnDestroy scroll again.
		if (dontReroll) {
			dontReroll = false;
			reRolled = true;
		}

		if (!reRolled) {
		    // Moves left by the full item count with force set, as a reset position before the
		    // delayed move to the right.
		    navigator.SwitchToLeft(currentCategory, itemsHolderList[currentCategory].items.Count, true, false, false);

            // and then switch to the opposite direction


			UnityHelpers.Delayed.Call(0.17f, delegate {
				swipeIsAllowed = true;
				
				// itemToShow takes precedence and is cleared once it is found. If it is not in
				// this category, result stays 0 and the carousel moves count-1 pages.
				if (EquipmentManager.Instance.itemToShow != null) {
					int result = 0;
					int resIndex = 0;
					foreach (GearItem item in itemsHolderList[currentCategory].items) {
						if (EquipmentManager.Instance.itemToShow != null && item == EquipmentManager.Instance.itemToShow) {
							result = resIndex;
							EquipmentManager.Instance.itemToShow = null;
							break;
						}
						resIndex += 1;
					}
					
                    var pagesToSwitch = (itemsHolderList[currentCategory].items.Count - 1) - result;
					if (pagesToSwitch > 0) {
						navigator.SwitchToRight(currentCategory, pagesToSwitch, true, true, 2f);
					}
					reRolled = true;
				} else {	
					// Otherwise it looks for the first item equipped in the "weapon" slot. The
					// exact type-name check excludes subclasses of WeaponItem.
					int result = 0;
					int resIndex = 0;
					foreach (GearItem item in itemsHolderList[currentCategory].items) {
						if (PersistentDataAccessors.ItemIsEquippedInSlot("weapon", item.itemKey)
							&& item.GetType().Name == "WeaponItem") 
						{
							result = resIndex;
							break;
						} 
						resIndex += 1;
					}
					
					var pagesToSwitch = (itemsHolderList[currentCategory].items.Count - 1) - result;
					if (pagesToSwitch > 0) {
						navigator.SwitchToRight(currentCategory, pagesToSwitch, true, true, 2f);
					}
					reRolled = true;
				}
			});
		}

        // This also calls OnEnable, which now runs with inited true and does the
        // scroll-and-refresh pass.
        SetUpCurrentCategoryAndButton(currentCategory);
		UpdateButtons(false, 0);
	}

	/// <summary>
	/// Public, so callers can build the lists before Start. FindChild returns null when a named
	/// child is missing, and .gameObject then throws.
	/// </summary>
	public void Init() {
	    if (!inited)
	    {
	        inited = true;
	        itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.PISTOL, parentForAllCategories.transform.FindChild("PISTOL").gameObject));
	        itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.SMG, parentForAllCategories.transform.FindChild("SMG").gameObject));
	        itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.ASSAULT_RIFLE, parentForAllCategories.transform.FindChild("ASSAULT").gameObject));
	        itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.SHOTGUN, parentForAllCategories.transform.FindChild("SHOTGUN").gameObject));
	        itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.HEAVY_RIFLE, parentForAllCategories.transform.FindChild("HEAVY").gameObject));
	        itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.SNIPER_RIFLE, parentForAllCategories.transform.FindChild("SNIPER").gameObject));
			
			navigator = GetComponent<SwitchNavigatorClass>();
			navigator.Init();

			// Both the animated and the immediate switch callbacks refresh the item shown.
			navigator.onSwitchEnd = () => {
				UpdateCurrentItem();
			};
			
			navigator.onSwitchImmediatelly = () => {
				UpdateCurrentItem();
			};
			
			
			collection = EquipmentManager.Instance.GetAllAvailableGears();
			
			for (int i = 0; i < itemsHolderList.Count; i++)
			{
			    itemsHolderList[i].items = new List<GearItem>();
			}
			
			// Items that are not AvailableInArsenal are skipped. Each item goes to the first
			// holder with an equal category, and items whose category matches none of the six are
			// dropped.
			foreach (GearItem item in collection) {
				if (item.AvailableInArsenal) {
					for (int i = 0; i < itemsHolderList.Count; i++)
					{
						if (item.category == itemsHolderList[i].Category )
						{
							itemsHolderList[i].items.Add(item);
							break;
						}
					}
					
				}
			}
			
			for (int i = 0; i < itemsHolderList.Count; i++) {
			    itemsHolderList[i].items.Sort(SortByWeaponPowerAscending);
			}
			
			ResetNavigator();
	    }
	}

    /// <summary>
    /// Unity's overloaded == makes a destroyed controller compare equal to null, so a late call
    /// after destruction returns here.
    /// </summary>
    public void OnItemEquippedToSlot(string itemKey, string slot) {
		if (this == null) {
			return;
		}
		
		if (CurrentItem != null && CurrentItem.itemKey != itemKey)
		{
			UpdateCurrentItem();
		}
		// It's a primary weapon
		else if(slot == "weapon") {
		    // The category and the skin lookup both come from GetSecondaryWeapon. Only the preview
		    // whose itemKey matches has its 3D skin changed.
		    WeaponItem primary = (EquipmentManager.Instance.GetSecondaryWeapon());
			
			for (int i = 0; i < itemsHolderList[CategoryToInt(primary.category)].items.Count; i++) 
			{        
		        
		        if (itemsHolderList[CategoryToInt(primary.category)].items[i].itemKey == itemKey) {
		            GearPreview preview = null;
                    // The bounds and null checks keep the lookup from throwing when the graphics
                    // list is shorter than items or an entry is missing.
                    if(navigator != null && navigator.itemsGraphicsHolderList.Count > CategoryToInt(primary.category) && navigator.itemsGraphicsHolderList[CategoryToInt(primary.category)].itemsGraphics.Count > i && navigator.itemsGraphicsHolderList[CategoryToInt(primary.category)].itemsGraphics[i] != null) {
                        preview = navigator.itemsGraphicsHolderList[CategoryToInt(primary.category)].itemsGraphics[i].GetComponent<GearPreview>();
                    }
                    if (preview)
		            {
		                preview.Change3DModelSkinTo(PersistentDataAccessors.GetEquippedSkinItem(primary));
		            }
		        }
			}
		}
	}

    /// <summary>
    /// Adds to the current category, whatever gear.category is. Gear already present is ignored.
    /// The Insert position does not matter because the Sort that follows reorders the list.
    /// ResetNavigator rebuilds the previews for every category.
    /// </summary>
    public void OnItemBecameAvailableInArsenal(GearItem gear)
    {
        if (!itemsHolderList[currentCategory].items.Contains(gear))
        {
            itemsHolderList[currentCategory].items.Insert(0, gear);
            itemsHolderList[currentCategory].items.Sort(SortByWeaponPowerAscending);

            ResetNavigator();

            UpdateCurrentItem();
        }
    }

	/// <summary>
	/// Puts non-weapons before weapons, then orders by tier and then by base power, ascending.
	/// Example: tier 1 with power 50 against tier 2 with power 10 gives -1, because tier decides
	/// before power.
	/// </summary>
	int SortByWeaponPowerAscending(GearItem a, GearItem b) {
	    WeaponItem aWeapon = a as WeaponItem;
	    WeaponItem bWeapon = b as WeaponItem;
	    if (aWeapon == null && bWeapon == null)
	    {
	        return 0;
	    } 
	    if (aWeapon == null)
	    {
	        return -1;
	    } 
	    if (bWeapon == null)
	    {
	        return 1;
	    }
	    if (aWeapon.tier != bWeapon.tier)
	    {
	        return aWeapon.tier - bWeapon.tier;
	    }
        return aWeapon.weaponBasePower - bWeapon.weaponBasePower;
	}

	/// <summary>
	/// Assumes navigator.itemsGraphicsHolderList has at least as many entries as itemsHolderList.
	/// It destroys each category's old previews and creates a new list sized to the item count.
	/// </summary>
	void ResetNavigator() {
		for (int i = 0; i < itemsHolderList.Count; i++) {	
		    if (navigator.itemsGraphicsHolderList[i].itemsGraphics!= null)
		    {
		        for (int j = 0; j < navigator.itemsGraphicsHolderList[i].itemsGraphics.Count; j++)
		        {
                    navigator.itemsGraphicsHolderList[i].itemsGraphics[j].SetActive(false);
                    NGUITools.Destroy(navigator.itemsGraphicsHolderList[i].itemsGraphics[j]);
		        }
		    }

            int index = 0;
		    UnityEngine.Transform allWeaponsOfCurrentCategory = itemsHolderList[i]._weaponsParent.transform;
			navigator.itemsGraphicsHolderList[i].itemsGraphics  = new List<UnityEngine.GameObject>(itemsHolderList[i].items.Count);
			
			foreach (GearItem item in itemsHolderList[i].items) {
			    WeaponItem weapon = (item as WeaponItem);
                
                // An empty result means no equipped skin, so the preview gets its default gear
                // look.
                string skinId = PersistentDataAccessors.GetEquippedSkin(item.itemKey);
              
                GearPreview preview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.InstantiateGearPreview(allWeaponsOfCurrentCategory.gameObject);
                UnityEngine.GameObject clone = preview.gameObject;

                if (string.IsNullOrEmpty(skinId))
                {
                    preview.SetCurrentGear(weapon);
                }
                else
                {
                    preview.SetCurrentGear(weapon, weapon.GetSkinWithId(skinId));
                }
			    
				UnityEngine.Vector3 scale = clone.transform.localScale;
				clone.transform.parent = allWeaponsOfCurrentCategory;
				// Resets the scale to one after reparenting under the category parent.
				clone.transform.localScale = UnityEngine.Vector3.one;
                // When the equipped skin has an icon name and the clone has a UISprite, the sprite
                // name is replaced with that icon.
                if (item is WeaponItem && !string.IsNullOrEmpty(skinId))
                {
                    foreach (WeaponSkin skin in (item as WeaponItem).availableSkins)
                    {
                        if (skin.uniqueKey == skinId)
                        {
                            string skinTextureName = skin.iconTextureName;
                            if (!string.IsNullOrEmpty(skinTextureName))
                            {
                                UISprite mat = clone.GetComponent<UISprite>();
                                
                                    if (mat != null)
                                    {
                                        mat.spriteName = skinTextureName;
                                    }
                            }
                            break;
                        }
                    }
                }
			    // Adding in items order keeps graphics index i paired with items[i], which
			    // CurrentItem relies on.
			    navigator.itemsGraphicsHolderList[i].itemsGraphics.Add(clone);
			    index++;
			}
		}
	}
	
	/// <summary>
	/// Static, and true on first load. Start consumes it once; see Start.
	/// </summary>
	public static bool dontReroll = true;
	void OnEnable()
	{
	    if (inited)
	    {
			// Without itemToShow, both the secondary and the primary weapon count as targets, and
			// the first item matching either key wins.
			GearItem currentWeapon =  EquipmentManager.Instance.itemToShow;
			GearItem currentWeaponS =  EquipmentManager.Instance.itemToShow;
			if (currentWeapon == null)
			{
				currentWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
				currentWeaponS = EquipmentManager.Instance.GetPrimaryWeapon();
			}
			int i;

	        // Only the current category's parent is left active.
	        for (i = 0; i < itemsHolderList.Count; i++)
	        {
	            if (itemsHolderList[i]._weaponsParent.activeSelf)
	            {
					itemsHolderList[i]._weaponsParent.SetActive(false);
	            }
	            if (currentCategory == i)
	            {
					itemsHolderList[i]._weaponsParent.SetActive(true);
	            }
	        }
			int catNum = currentCategory;
			int result = 0;
			int resIndex = 0;
			foreach (GearItem item in itemsHolderList[catNum].items) {
				if (item.itemKey == currentWeapon.itemKey || (currentWeaponS != null && item.itemKey == currentWeaponS.itemKey)) {
					result = resIndex;
					EquipmentManager.Instance.itemToShow = null;
					break;
				}
				resIndex += 1;
			}
			
            // The same count-from-the-end distance as in Start: 4 items with the match at index 3
            // gives 0.
            int pagesToSwitch = (itemsHolderList[catNum].items.Count - 1) - result;
            
			// The fourth argument is true only when no move to the right follows.
			navigator.SwitchToLeft(catNum, itemsHolderList[currentCategory].items.Count, true, pagesToSwitch == 0, false);
			// and then switch to the opposite direction
			swipeIsAllowed = true;
			scheduledAllowed = null;
			if (pagesToSwitch > 0) {
			    var countOfItems = itemsHolderList[currentCategory].items.Count;
			    // Forced when not every preview in the category has reported loading, or when
			    // animation has been disallowed.
			    navigator.SwitchToRight(catNum, pagesToSwitch, itemsHolderList[currentCategory]._countOfLoadedWeapons < countOfItems || !isWeaponAnimatingAllow, true, 2f);
			} else {
			    // With no switch there is no onSwitchEnd callback, so the item is refreshed and
			    // its 3D model is displayed here directly.
			    UpdateCurrentItem();
                var preview = navigator.CurrentItemGraphic.GetComponent<GearPreview>();
                if (preview.CurrentGear != null && preview.CurrentSkin != null) {
                    preview.Display3DModel(preview.CurrentGear, preview.CurrentSkin);
                } else {
                    DDebug.LogError("No gear preview or skin to display");
                }
			}
            
			reRolled = true;
			UpdateButtons(false, 0);
			
            if (!isWeaponAnimatingAllow)
            {
                isWeaponAnimatingAllow = true;
            }
	    }
	}
	
	void OnDisable() {
		swipeIsAllowed = false;
		if (scheduledAllowed != null) {
			scheduledAllowed.Abort();
			scheduledAllowed = null;
		}
		
        // Frees assets left without references once the screen is hidden.
        UnityEngine.Resources.UnloadUnusedAssets();
	}

	void Update() {
		if (requestItem != null) {
			int result = 0;
			foreach (GearItem item in itemsHolderList[currentCategory].items) {
				if (item.itemKey == requestItem) {
					// result is an index into the current category's items, and is compared
					// against currentPage.
					int diff = result - currentPage;
					// Example: result 3 and currentPage 1 give diff 2, so the loop makes two
					// single-page SwitchToRight calls and subtracts 1 from currentPage for each
					// one that succeeds. The loop runs |diff| times even when switches fail.
					int dir = diff >= 0 ? 1 : -1;
					while (diff != 0) {
						bool switched = dir >= 0 ? navigator.SwitchToRight(currentCategory, 1, true, true, 1f) : navigator.SwitchToLeft(currentCategory, 1, true, false, true);
						if (switched) {
							currentPage -= dir;
						}
						diff -= dir;
						
					}
					break;
				}
				result++;
			}
			requestItem = null;
		}
	}
	
	public void SellAll() {
		// Deletes every PlayerPrefs key, not only the arsenal's, before refreshing.
		UnityEngine.PlayerPrefs.DeleteAll();
		UpdateCurrentItem();
	}
	
	public void UpdateCurrentItem(bool anim = false) {

		// Does nothing unless the current graphic is active in the hierarchy.
		if (null != navigator && null != navigator.CurrentItemGraphic && navigator.CurrentItemGraphic.activeInHierarchy) {
			var preview = navigator.CurrentItemGraphic.GetComponent<GearPreview>();
            if (WeaponRotatingController.instance != null) {
				preview.Rotate3DModel();
			}

			if (null != CurrentItem) {
				var gear = CurrentItem;

				if (preview != null)
				{
					WeaponSkin equippedSkin = PersistentDataAccessors.GetEquippedSkinItem(gear as WeaponItem);
                    // Changes the 3D skin only when it differs from the skin the preview already
                    // shows.
                    if(equippedSkin != preview.CurrentSkin)
                    {
                        preview.Change3DModelSkinTo(equippedSkin);
                    }
				}

				if (PersistentDataAccessors.ItemIsBought(gear)) {
                    UpdateCurrentItemUnlocked(anim);
                } else {
					UpdateCurrentItemLocked(anim);
                }
				
				UpdateButtons(false, 0);

				if (null != FreeGiftPanel.Instance) {
					// The gift panel is shown only for gear that is neither the primary nor the
					// secondary weapon, is not bought, and has a non-empty reward reason;
					// otherwise it is hidden.
					if (gear.itemKey != EquipmentManager.Instance.GetPrimaryWeapon().itemKey
						&& gear.itemKey != EquipmentManager.Instance.GetSecondaryWeapon().itemKey
						&& !EquipmentManager.Instance.GetBoughtWeapons().Contains(gear)) {

						string reason = WeaponRewardManager.GetWeaponRewardReason(gear.itemKey);

						FreeGiftPanel.Instance.gameObject.SetActive (
							!string.IsNullOrEmpty(reason)
						);
						FreeGiftPanel.Instance.SetReason ( WeaponRewardManager.GetWeaponRewardReason (gear.itemKey) );

					} else {
						FreeGiftPanel.Instance.gameObject.SetActive (
							false
						);
					}
				}

            }
		}
	}

    void UpdateCurrentItemUnlocked(bool anim = false) {
		GearItem currentWeapon = CurrentItem;
		
		if (ArsenalUI.instance != null && currentWeapon as WeaponItem) {
			ArsenalUI.instance.Show(currentWeapon);
			return;
		}
    }
	
	void UpdateCurrentItemLocked(bool anim = false) {
		GearItem currentWeapon = CurrentItem;
		if (ArsenalUI.instance != null && currentWeapon as WeaponItem) {
			ArsenalUI.instance.Show(currentWeapon);
			return;
		}
    }
	
	/// <summary>
	/// Maps swipe speed to a page count by threshold. For example, 42 gives 3, anything at or below
	/// 30 gives 1, and 72 gives 6 + RoundToInt(12 / 5) = 8.
	/// </summary>
	int GetPagesFromVelocity(float velocity) {
		float[] velocityToPage ={
			/*1*/30,
			/*2*/40,
			/*3*/45,
			/*4*/50,
			/*5*/55,
			/*6*/60};
		if (velocity <= velocityToPage[0]) {
			return 1;
		}
		if (velocity <= velocityToPage[1]) {
			return 2;
		}
		if (velocity <= velocityToPage[2]) {
			return 3;
		}
		if (velocity <= velocityToPage[3]) {
			return 4;
		}
		if (velocity <= velocityToPage[4]) {
			return 5;
		}
		if (velocity <= velocityToPage[5]) {
			return 6;
		}
		return (6 + UnityEngine.Mathf.RoundToInt((velocity - velocityToPage[5])/5.0f));
	}
	
	public void SwipeRightDetected(float velocity) {
		if (swipeIsAllowed) {
			int pagesToSwitch = GetPagesFromVelocity(velocity);
			
			// The third argument, force, is false for user swipes. Sound, button updates and
			// touchBegan change only when the switch happened.
			bool result = navigator.SwitchToRight(currentCategory, pagesToSwitch, false, true, 1f);
			if (result) {
				currentPage++;
			}
			if (result && swipeSound) {
				NGUITools.PlaySound(swipeSound);
			}
			
			if (result) {
				// Clearing touchBegan stops TouchEnd from snapping back the items this swipe just
				// moved.
				touchBegan = false;
				UpdateButtons(true, pagesToSwitch);
			}
		}
	}
	
	public void SwipeLeftDetected(float velocity) {
		if (swipeIsAllowed) {
			int pagesToSwitch = GetPagesFromVelocity(velocity);
			
			bool result = navigator.SwitchToLeft(currentCategory, pagesToSwitch, /*force*/ false, /* inflate from velocity*/ true, true);
			if (result) {
				currentPage--;
			}
			if (result && swipeSound) {
				NGUITools.PlaySound(swipeSound);
			}
			
			if (result) {
				touchBegan = false;
				UpdateButtons(false, pagesToSwitch);
			}
		}
	}
	
	/// <summary>
	/// The offset's sign follows the direction: a right swipe of 3 asks
	/// SwitchRightAvailableAfter(3) and SwitchLeftAvailableAfter(-3), and a left swipe asks the
	/// reverse.
	/// </summary>
	private void UpdateButtons(bool right, int pages) {
		//previous
		previous.SetActive(navigator.SwitchRightAvailableAfter((!right ? -pages : pages)));
		next.SetActive(navigator.SwitchLeftAvailableAfter((!right ? pages : -pages)));
	}
	
	bool touchBegan = false;
    private UnityEngine.Vector2 previousOffset = UnityEngine.Vector2.zero;

	
	public void TouchBegin() {
		touchBegan = true;
	    previousOffset = UnityEngine.Vector2.zero;
	}
	
	/// <summary>
	/// The offset is cumulative from the start of the touch, so only the change since the last
	/// accepted move is sent. Offsets (10,0) and then (25,0) send 10 and then 15. A rejected move
	/// resets the baseline, so the next call sends its full offset.
	/// </summary>
	public void TouchMove(UnityEngine.Vector2 offset) {
		if (navigator.MoveItemsFreely (offset - previousOffset)) {
		    previousOffset = offset;

		} else {
		    previousOffset = UnityEngine.Vector2.zero;
		}
	}

    /// <summary>
    /// Positions are restored only if no swipe used the touch. Rotation is always re-enabled, which
    /// needs WeaponRotatingController.instance to exist.
    /// </summary>
    public void TouchEnd()
    {
        if (touchBegan)
        {
            touchBegan = false;
            previousOffset = UnityEngine.Vector2.zero;
            navigator.RestoreOriginalPositions();
        }
        WeaponRotatingController.instance.IsRotatingAllow = true;
	}

	public void ClickDetected() {
		navigator.RestoreOriginalPositions();
	}

	public void CategoryButtonPressed(int whatCategory) {
		NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
		SetUpCurrentCategoryAndButton(whatCategory);
	}

	/// <summary>
	/// Fetches navigator again because this can run from Start. Calling OnEnable then scrolls to
	/// and refreshes the target item in the new category.
	/// </summary>
	void SetUpCurrentCategoryAndButton(int whatCategory)
	{
		currentCategory = whatCategory;
		navigator = GetComponent<SwitchNavigatorClass>();
		navigator.CurrentCategory = currentCategory;
		ArsenalUI.instance.SetWhichButtonWasPressed(whatCategory);
		OnEnable();
		
	}

}
