/*
 * Drives a per-category carousel of gear item graphics: one item sits at the center, its
 * neighbours at the left and right border points, and the rest are parked at hidden points. Init
 * reads the five anchor positions and creates one holder per gear category in a fixed order, so
 * category indices 0..5 run from PISTOL to SNIPER_RIFLE. SwitchToLeft moves a category to its next
 * item and SwitchToRight to its previous one. Multi-page switches recurse one page at a time, and
 * each holder's isSwitchInProgress flag blocks overlapping animated switches. Callers are told
 * about finished switches through onSwitchEnd and onSwitchImmediatelly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityHelpers;


public class SwitchNavigatorClass : MonoBehaviour
{
	/// <summary>
	/// Matches both SwipeItem and SwipeItemImmediatelly, so the switch methods pick animated or
	/// instant movement once and then make identical calls. Calls that omit velocityMult get 1.
	/// </summary>
	private delegate void Swipe(
			int category, int index, int alignment,
			bool deactivate,
			Vector3 point, int pages,
			float velocityMult = 1.0f
	);

	public delegate void OnSwitchEnd();
	public delegate void OnSwitchImmediatelly();

	public OnSwitchEnd onSwitchEnd;
	public OnSwitchImmediatelly onSwitchImmediatelly;

	/// <summary>
	/// Singleton reference set by the first Awake. Later instances only disable themselves and are
	/// not destroyed.
	/// </summary>
	public static SwitchNavigatorClass instance = null;

	public GameObject navigatePoints;
	private bool inited = false;

	public List<GameObjectsHolder> itemsGraphicsHolderList = new List<GameObjectsHolder>();

	public List<Sequence> listOfCurrentSequences = new List<Sequence>();

	public float switchDuration = 0.3f;

	private int currentCategory = 0;
	public int CurrentCategory
	{
		get
		{
			return currentCategory;
		}

		set
		{
			currentCategory = value;
		}
	}


	public int currentItem
	{
		get;
		private set;
	}

	public GameObject CurrentItemGraphic
	{
		get
		{
			// Indexes with the holder's own currentItem for the current category.
			return itemsGraphicsHolderList[currentCategory].itemsGraphics[itemsGraphicsHolderList[currentCategory].currentItem];
		}
	}

	public Vector3 pointCenter
	{
		get;
		private set;
	}

	public Vector3 pointLeftBorder
	{
		get;
		private set;
	}

	public Vector3 pointRightBorder
	{
		get;
		private set;
	}

	public Vector3 pointLeftHidden
	{
		get;
		private set;
	}

	public Vector3 pointRightHidden
	{
		get;
		private set;
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.Log("secound instance error");
			this.enabled = false;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	protected void Start()
	{
		if (!inited)
		{
			Init();
		}
	}

	/// <summary>
	/// Guarded by inited, so calling it from Start and from other code adds the six holders only
	/// once. It must run before any method that indexes itemsGraphicsHolderList.
	/// </summary>
	public void Init()
	{
		if (!inited)
		{
			inited = true;
			pointCenter = navigatePoints.transform.FindChild("pointCenter").transform.localPosition;
			pointLeftBorder = navigatePoints.transform.FindChild("pointLeftBorder").transform.localPosition;
			pointRightBorder = navigatePoints.transform.FindChild("pointRightBorder").transform.localPosition;
			pointLeftHidden = navigatePoints.transform.FindChild("pointLeftHidden").transform.localPosition;
			pointRightHidden = navigatePoints.transform.FindChild("pointRightHidden").transform.localPosition;

			itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.PISTOL));
			itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.SMG));
			itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.ASSAULT_RIFLE));
			itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.SHOTGUN));
			itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.HEAVY_RIFLE));
			itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.SNIPER_RIFLE));
		}
	}

	/// <summary>
	/// Lays out one category from scratch. Item 0 goes to the center and has its 3D model shown,
	/// item 1 sits just right of the right border, and every later item is moved to the right
	/// hidden point and deactivated. The holder's currentItem is then reset to 0.
	/// </summary>
	public void StretchItems(int category)
	{
		int itemIndex = 0;
		foreach (GameObject graphic in itemsGraphicsHolderList[category].itemsGraphics)
		{
			Vector3 point = Vector3.zero;
			graphic.SetActive(true);

			if (itemIndex == 0)
			{
				point = pointCenter;

				GearPreview gearPreview = graphic.GetComponent<GearPreview>();
				if (gearPreview.CurrentGear != null && gearPreview.CurrentSkin != null)
				{
					gearPreview.Display3DModel(gearPreview.CurrentGear, gearPreview.CurrentSkin);
				}
				else
				{
					DDebug.LogError("No gear preview or skin to display", LogTags.defaultTag);
				}
			}
			else if (itemIndex == 1)
			{
				// Shifts the item right by half its localScale.x; with a scale of 200, it sits 100
				// units right of pointRightBorder.
				point = pointRightBorder + new Vector3(graphic.transform.localScale.x * 0.5f, 0, 0);
			}
			else if (itemIndex > 1)
			{
				point = pointRightHidden;
				graphic.SetActive(false);
			}
			
			graphic.transform.localPosition = point;

			++itemIndex;

			SwitchNavigatorClass.MarkAsChangedRecursive(graphic);
		}
		itemsGraphicsHolderList[category].currentItem = 0;
	}

	/// <summary>
	/// Returns the object's own UIWidget, otherwise the first one found on a direct child,
	/// otherwise null.
	/// </summary>
	UIWidget SpriteFromObject(GameObject obj)
	{
		UIWidget sprite = obj.GetComponent<UIWidget>();
		if (sprite == null)
		{
			foreach (Transform curTransform in obj.transform)
			{
				sprite = curTransform.gameObject.GetComponent<UIWidget>();
				if (sprite)
					break;
			}
		}

		return sprite;
	}

	/// <summary>
	/// Multi-page steps are shortened by the square of the page count. With the default 0.3 s, 1
	/// page takes 0.3 s, 2 pages take 0.075 s and 3 pages take about 0.033 s. A 3-page animated
	/// switch therefore runs about 0.033 + 0.075 + 0.3 s, because each recursive step recomputes
	/// the duration with one page fewer.
	/// </summary>
	private float ComputeDuration(int pages)
	{
		if (pages > 1)
			pages = Mathf.RoundToInt(Mathf.Pow(pages, 2));

		return switchDuration / pages;
	}

	/// <summary>
	/// Animates one item toward point, shifted by alignment times half its localScale.x: -1 puts it
	/// left of the point, 0 centers it and 1 puts it right of it. The item is activated first so
	/// that the move is visible.
	/// </summary>
	private void SwipeItem(int category, int index, int alignment,
		bool deactivate,
		Vector3 point, int pages = 1,
		float velocityMult = 1.0f)
	{

		GameObject itemGraphic = itemsGraphicsHolderList[category].itemsGraphics[index];

		Schedule repeat = new Schedule(new Call(delegate { SwitchNavigatorClass.MarkAsChangedRecursive(itemGraphic); }));

		itemGraphic.SetActive(true);
		Vector3 offset = point + new Vector3(itemGraphic.transform.localScale.x * 0.5f * alignment, 0, 0);

		float duration = ComputeDuration(pages);
		MoveLocalTo move = new MoveLocalTo(offset, duration * velocityMult);

		Call deactivateGraphic = new Call(delegate 
		{ 
			if (deactivate)
				itemGraphic.SetActive(false);

			repeat.Abort(); 
		});

		ActionInterval action = null;
		// Only single-page moves get the exponential ease-out; intermediate steps of a multi-page
		// switch use the plain move.
		if (pages == 1)
			action = new EaseExponentialOut(move);
		else
			action = move;

		// The deactivation Call runs only after the move finishes, so a hidden item slides out
		// before it disappears.
		Sequence sequence = new Sequence(new FiniteTimeAction[] { action, deactivateGraphic });
		sequence.Start(itemGraphic);

	}

	/// <summary>
	/// Places the item at the same destination SwipeItem would reach, activating it before the move
	/// and deactivating it afterwards if asked.
	/// </summary>
	private void SwipeItemImmediatelly(int category, int index, int alignment,
		bool deactivate, Vector3 point, int pages = 1,
		float velocityMult = 1.0f)
	{

		GameObject itemGraphic = itemsGraphicsHolderList[category].itemsGraphics[index];
		
		Vector3 destination = point + new Vector3(itemGraphic.transform.localScale.x * 0.5f * alignment, 0, 0);

		itemGraphic.SetActive(true);
		itemGraphic.transform.localPosition = destination;

		SwitchNavigatorClass.MarkAsChangedRecursive(itemGraphic);

		if (deactivate)
			itemGraphic.SetActive(false);

	}

	/// <summary>
	/// Moves the category one item forward: the previous item goes to the left hidden point, the
	/// current item to the left border, the next item to the center and the one after it to the
	/// right border. Items further right are not touched. Returns true only if a switch started.
	/// </summary>
	public bool SwitchToLeft(int category, int pages = 1, bool immediatelly = false, bool updateItem = false, bool ease = true)
	{
		// Clamps pages so that the target never passes the last item; with 5 items, currentItem 3
		// and pages 3, pages becomes 1.
		if (itemsGraphicsHolderList[category].currentItem + pages > itemsGraphicsHolderList[category].itemsGraphics.Count - 1)
		{
			pages = itemsGraphicsHolderList[category].itemsGraphics.Count - 1 - itemsGraphicsHolderList[category].currentItem;
		}

		int _pages = pages;


		// Requires that no switch is running and that a next item exists.
		if (!itemsGraphicsHolderList[category].isSwitchInProgress && itemsGraphicsHolderList[category].currentItem >= 0 && itemsGraphicsHolderList[category].currentItem < itemsGraphicsHolderList[category].itemsGraphics.Count - 1)
		{
			Swipe Swipe;

			if (immediatelly)
			Swipe = SwipeItemImmediatelly;
			else
				Swipe = SwipeItem;

			// currentItem - 1
			if (itemsGraphicsHolderList[category].currentItem - 1 >= 0)
			{
				Swipe(category, itemsGraphicsHolderList[category].currentItem - 1, 0, true, pointLeftHidden, pages);
			}

			// currentItem
			Swipe(category, itemsGraphicsHolderList[category].currentItem, -1, false, pointLeftBorder, pages);

			// currentItem + 1
			if (itemsGraphicsHolderList[category].currentItem + 1 < itemsGraphicsHolderList[category].itemsGraphics.Count)
			{
				Swipe(category, itemsGraphicsHolderList[category].currentItem + 1, 0, false, pointCenter, pages);

				// The model is refreshed only on a single-page step and only if updateItem is set.
				// In a multi-page switch this happens on the last recursive step, where _pages is
				// 1.
				if (_pages <= 1)
				{
					if (updateItem)
					{
						GearPreview gearPreview = itemsGraphicsHolderList[category].itemsGraphics[itemsGraphicsHolderList[category].currentItem + 1].GetComponent<GearPreview>();
						if (gearPreview.CurrentGear != null && gearPreview.CurrentSkin != null)
						{

							gearPreview.Display3DModel(gearPreview.CurrentGear, gearPreview.CurrentSkin);
							gearPreview.Reset3DModelRotation();
						}
						else
						{
							DDebug.LogError("No gear preview or skin to display", LogTags.defaultTag);
						}
					}
				}
			}

			// currentItem + 2
			if (itemsGraphicsHolderList[category].currentItem + 2 < itemsGraphicsHolderList[category].itemsGraphics.Count)
			{
				Swipe(category, itemsGraphicsHolderList[category].currentItem + 2, 1, false, pointRightBorder, pages);
			}


			// In instant mode the index advances at once and the recursion finishes the whole jump
			// before this call returns.
			if (immediatelly)
			{
				itemsGraphicsHolderList[category].currentItem += 1;

				if (pages != 1)
				{
					SwitchToLeft(category, _pages-1, immediatelly, updateItem, ease);
				}
			}
			else
			{
				// Locks the category until the delayed calls below release it.
				itemsGraphicsHolderList[category].isSwitchInProgress = true;

				float duration = ComputeDuration(pages);
				if (pages == 1)
				{
					Delayed.Call(duration, delegate
					{ 
						itemsGraphicsHolderList[category].isSwitchInProgress = false; 
					});
				}
				else
				{
					// For multi-page switches, the index advance, the unlock and the next
					// one-page-shorter step all happen once this step's duration has passed.
					Delayed.Call(duration, delegate
					{ 
						itemsGraphicsHolderList[category].currentItem += 1;
						itemsGraphicsHolderList[category].isSwitchInProgress = false; 
						SwitchToLeft(category, _pages-1, immediatelly, updateItem);
					});
				}


				// On a single-page switch, currentItem advances after a third of the duration
				// (0.099 s with the default 0.3 s), while the lock is released at the full
				// duration. onSwitchEnd fires at that point only if updateItem is set.
				if (pages == 1)
				{
					Delayed.Call(duration * 0.33f, delegate
					{ 
						itemsGraphicsHolderList[category].currentItem += 1;
						if (updateItem)
						{
							onSwitchEnd();
						}
					});
				}
					
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// True if, after moving pages items toward the start, at least one more right switch is still
	/// possible. With currentItem 3, pages 2 gives true and pages 3 gives false. It reads
	/// currentCategory, not a parameter.
	/// </summary>
	public bool SwitchRightAvailableAfter(int pages)
	{
		return itemsGraphicsHolderList[currentCategory].currentItem - pages > 0;
	}

	/// <summary>
	/// True if, after moving pages items forward, the current category still has an item beyond the
	/// new one.
	/// </summary>
	public bool SwitchLeftAvailableAfter(int pages)
	{
		return itemsGraphicsHolderList[currentCategory].currentItem + pages < itemsGraphicsHolderList[currentCategory].itemsGraphics.Count - 1;
	}

	/// <summary>
	/// Mirrors SwitchToLeft toward lower indices and scales every duration by velocityMult. Camera
	/// zoom is switched off on entry and set back to true only in the animated single-page branch,
	/// at the moment the delayed calls are scheduled.
	/// </summary>
	public bool SwitchToRight(int category, int pages = 1, bool immediatelly = false, bool ease = true, float velocityMult = 1.0f)
	{
		CameraMenuZoom.instance.CanZoom = false;

		// Clamps pages to currentItem; with currentItem 2 and pages 5, pages becomes 2.
		if (itemsGraphicsHolderList[category].currentItem - pages < 0)
		{
			pages = itemsGraphicsHolderList[category].currentItem;
		}

		// When pages is 0, for example at item 0, the current item's model is redisplayed in
		// place.
		if (pages == 0)
		{
			GearPreview gearPreview = itemsGraphicsHolderList[category].itemsGraphics[itemsGraphicsHolderList[category].currentItem].GetComponent<GearPreview>();
			if (gearPreview.CurrentGear != null && gearPreview.CurrentSkin != null)
			{
				gearPreview.Display3DModel(gearPreview.CurrentGear, gearPreview.CurrentSkin);
			}
			else
			{
				DDebug.LogError("No gear preview or skin to display", LogTags.defaultTag);
			}
		}

		int _pages = pages;

		
		// Requires that no switch is running and that a previous item exists.
		if (!itemsGraphicsHolderList[category].isSwitchInProgress && itemsGraphicsHolderList[category].currentItem > 0 && itemsGraphicsHolderList[category].currentItem < itemsGraphicsHolderList[category].itemsGraphics.Count)
		{
			Swipe Swipe;
			if (immediatelly)
				Swipe = SwipeItemImmediatelly;
			else
				Swipe = SwipeItem;

			// currentItem + 1
			if (itemsGraphicsHolderList[category].currentItem + 1 < itemsGraphicsHolderList[category].itemsGraphics.Count)
			{
				// The item right of the current one is hidden at the right hidden point, the
				// current item moves to the right border, the previous item moves to the center
				// and the one before that moves to the left border.
				Swipe(category, itemsGraphicsHolderList[category].currentItem + 1, 0, true, pointRightHidden, pages, velocityMult);
			}
			
			// currentItem
			Swipe(category, itemsGraphicsHolderList[category].currentItem, 1, false, pointRightBorder, pages, velocityMult);
			
			// currentItem - 1
			if (itemsGraphicsHolderList[category].currentItem - 1 >= 0)
			{
				Swipe(category, itemsGraphicsHolderList[category].currentItem - 1, 0, false, pointCenter, pages, velocityMult);

				// Unlike SwitchToLeft, the new center model is refreshed on every single-page
				// step, with no updateItem check.
				if (_pages == 1)
				{
					GearPreview gearPreview = itemsGraphicsHolderList[category].itemsGraphics[itemsGraphicsHolderList[category].currentItem - 1].GetComponent<GearPreview>();
					if (gearPreview.CurrentGear != null && gearPreview.CurrentSkin != null)
					{
						gearPreview.Display3DModel(gearPreview.CurrentGear, gearPreview.CurrentSkin);
					}
					else
					{
						DDebug.LogError("No gear preview or skin to display", LogTags.defaultTag);
					}
				}
			}

			// currentItem - 2
			if (itemsGraphicsHolderList[category].currentItem - 2 >= 0)
			{
				Swipe(category, itemsGraphicsHolderList[category].currentItem - 2, -1, false, pointLeftBorder, pages, velocityMult);
			}


			// The instant recursion passes ease but not velocityMult, so later steps use 1.
			// onSwitchImmediatelly fires only on the last step.
			if (immediatelly)
			{
				itemsGraphicsHolderList[category].currentItem -= 1;

				if (pages == 1)
				{
					onSwitchImmediatelly();
				}
				else
				{

					SwitchToRight(category, _pages-1, immediatelly, ease);
				}
			}
			else
			{
				// For one page, the lock time switchDuration * velocityMult equals
				// ComputeDuration(1) * velocityMult.
				itemsGraphicsHolderList[category].isSwitchInProgress = true;

				float duration = ComputeDuration(pages);
				if (pages == 1)
				{
					Delayed.Call(switchDuration * velocityMult, delegate
					{ 
						itemsGraphicsHolderList[category].isSwitchInProgress = false; 
					});
				}
				else
				{
					Delayed.Call(duration * velocityMult, delegate
					{ 
						itemsGraphicsHolderList[category].currentItem -= 1;
						itemsGraphicsHolderList[category].isSwitchInProgress = false; 
						SwitchToRight(category, _pages-1, immediatelly, ease: true, velocityMult: velocityMult);
					});
				}




				// The index drops after a third of the scaled duration, and onSwitchEnd is then
				// invoked with no check, so it must be assigned.
				if (pages == 1)
				{
					Delayed.Call(switchDuration * velocityMult * 0.33f, delegate
					{ 
						itemsGraphicsHolderList[category].currentItem -= 1;
						onSwitchEnd();
					});

					CameraMenuZoom.instance.CanZoom = true;
				}
					
			}

			return true;
		}
		else
		{
			// Every refused switch also fires onSwitchImmediatelly, including one refused because
			// another switch is running.
			onSwitchImmediatelly();
		}

		return false;
	}

	/// <summary>
	/// Rotates the center item's graphic about the down axis by 0.2 degrees per unit of offset.x,
	/// so an offset.x of 50 turns it 10 degrees. GetChild(0) needs the graphic to have at least one
	/// child, and the turn is made only if that child has children of its own. Returns false only
	/// while a switch is running.
	/// </summary>
	public bool MoveItemsFreely(Vector2 offset)
	{
		if (itemsGraphicsHolderList[currentCategory].isSwitchInProgress)
			return false;

		// center item
		int index = itemsGraphicsHolderList[currentCategory].currentItem;
		if ( ((GameObject)itemsGraphicsHolderList[currentCategory].itemsGraphics[index].transform.GetChild(0).gameObject).transform.childCount != 0 )
			((GameObject)itemsGraphicsHolderList[currentCategory].itemsGraphics[index].transform.GetChild(0).gameObject).transform.parent.Rotate(Vector3.down, offset.x * 0.2f);

		return true;
	}

	/// <summary>
	/// Eases the left, center and right items back to their anchors over 0.2 s. Returns false only
	/// while a switch is running.
	/// </summary>
	public bool RestoreOriginalPositions()
	{
		if (itemsGraphicsHolderList[currentCategory].isSwitchInProgress)
			return false;

		bool restored = false;
		// item left
		int index = itemsGraphicsHolderList[currentCategory].currentItem - 1;
		if (index >= 0)
		{
			restored |= RestorePosition(index, -1, pointLeftBorder);
		}

		// center item
		index = itemsGraphicsHolderList[currentCategory].currentItem;
		restored |= RestorePosition(index, 0, pointCenter);

		// item right
		index = itemsGraphicsHolderList[currentCategory].currentItem + 1;
		if (index < itemsGraphicsHolderList[currentCategory].itemsGraphics.Count)
		{
			restored |= RestorePosition(index, 1, pointRightBorder);
		}

		if (restored)
		{
			itemsGraphicsHolderList[currentCategory].isSwitchInProgress = true;
			// Copies the category index so that the delayed unlock reaches the right holder even
			// if currentCategory changes within 0.2 s.
			int lockedCategory = currentCategory;
			Delayed.Call(0.2f, delegate
					{ 
						itemsGraphicsHolderList[lockedCategory].isSwitchInProgress = false; 
					});
		}
		return true;
	}

	/// <summary>
	/// Uses the same destination formula as SwipeItem on the current category. Returns true only if
	/// a move was started; Unity's Vector3 != ignores tiny differences.
	/// </summary>
	private bool RestorePosition(int index, int alignment, Vector3 point)
	{
		GameObject itemGraphic = itemsGraphicsHolderList[currentCategory].itemsGraphics[index];

		Vector3 destination = point + new Vector3(itemGraphic.transform.localScale.x * 0.5f * alignment, 0, 0);

		if (itemGraphic.transform.localPosition != destination)
		{
			MoveLocalTo move = new MoveLocalTo(destination, 0.2f, true);
			EaseExponentialOut easeAction = new EaseExponentialOut(move);
			easeAction.Start(itemGraphic);
			return true;
		}

		return false;
	}

	public static void MarkAsChangedRecursive(GameObject obj)
	{
	}
}
