using UnityEngine;
using System;
using System.Collections.Generic;
using UnityHelpers;

/* big manager to control gear icons delivery */
public class GearPreviewMeister : MonoSingleton<GearPreviewMeister>
{
	[SerializeField] private GameObject _GearPreviewPrefab;

	// manager/helpers access
	GearLoader _gearLoader;
	/// <summary>
	/// Coordinates loading, icon rendering and cleanup for every preview. Each request gets a
	/// delivery ID that callers use to cancel it.
	/// </summary>
	GearIconsStore _gearIconStore;

	/// <summary>
	/// Holds everything a delivery owns, so KillDelivery can cancel the loads and destroy the
	/// rendered model together.
	/// </summary>
	internal class ProcessingData
	{
		public GameObject screenedModel;
		public int loadingID = -1;
		public int iconDeliveryID = -1;
		public int iconGlowDeliveryID = -1;

		public ProcessingData (int loadingID = -1, int iconDeliveryID = -1, int iconGlowDeliveryID = -1, GameObject screenedModel = null)
		{
			this.loadingID = loadingID;
			this.iconDeliveryID = iconDeliveryID;
			this.iconGlowDeliveryID = iconGlowDeliveryID;
			this.screenedModel = screenedModel;
		}
	}
	
	private Dictionary<int, ProcessingData> _processingData; // key = future deliveryID

	/// <summary>
	/// IDs start at 0 and only grow. Because the counter is static, IDs are never reused while it
	/// runs.
	/// </summary>
	private static int s_deliveryIDsCounter;

	public void Awake ()
	{
		_processingData = new Dictionary<int, ProcessingData>();
	}

	public void Start ()
	{
		_gearLoader = GearLoader.instance;
		_gearIconStore = GearIconsStore.instance;
	}

	public GearPreview GetOrInstantiateGearPreview (GameObject parent)
	{
		GearPreview previewer = parent.GetComponentInChildren<GearPreview>();
		if (previewer)
		{
			return previewer;
		}
		else
		{
			return InstantiateGearPreview(parent);
		}
	}

	public GearPreview InstantiateGearPreview (GameObject parent)
	{
		GameObject gearPreviewGO = Instantiate(_GearPreviewPrefab);
		gearPreviewGO.transform.SetParent(parent.transform);
		gearPreviewGO.transform.localScale = Vector3.one;
		gearPreviewGO.transform.localPosition = new Vector3(0, 0, 0);
		return gearPreviewGO.GetComponent<GearPreview>();
	}

	/* deliver icon to game in asynchronous way
	 Note that if callback is called with parameter icon = null then the icon has corrupt/not available
	 and you should retry, or ask the player to retry
	*/
	public int GetGearIcon (GearItem gearItem, string skinID, GearIconMode iconMode, Action<Texture2D, Texture2D> onIconDelievered, Action<float> onDeliveryProgress = null)
	{
		// first check existing icon in store, taking all the cases for retro compatibility
		bool hasGlow = (iconMode & GearIconMode.Glow) == GearIconMode.Glow;
		// Shared by both callbacks. With glow, the caller is notified only when the second of the
		// two textures arrives, and that callback passes along the texture the first one stored.
		int callbacksCount = 0;
		Texture2D glowTexture = null;
		Texture2D iconTexture = null;
		if (_gearIconStore.IconExists(gearItem, iconMode, skinID))
		{
			// The stored path is used only when the glow icon and the plain icon both exist in the
			// store. Otherwise both are rendered from the model.
			if (!hasGlow || _gearIconStore.IconExists(gearItem, iconMode & (~GearIconMode.Glow), skinID))
			{
				// remove glow for icon request, because we want to be able to check e.g. if icon without glow exists in database
				GearIconMode iconModeWithoutGlow = iconMode & (~GearIconMode.Glow);
				
				int deliveryID = GetDeliveryID();
				Action<Texture2D> onIconModeAvailable = (icon) =>
				{
					if (!hasGlow || ++callbacksCount >= 2)
					{
						KillDelivery(deliveryID); // delete request and all file loading
						onIconDelievered(icon, glowTexture);
					}
					else
						iconTexture = icon;
				};
				int iconGlowDeliveryID = -1;
				int iconDeliveryID = -1;
				if (hasGlow)
				{
					Action<Texture2D> onIconGlowModeAvailable = (glow) =>
					{
						if (++callbacksCount >= 2)
						{
							KillDelivery(deliveryID); // delete request and all file loading
							onIconDelievered(iconTexture, glow);
						}
						else
							glowTexture = glow;
					};
					iconGlowDeliveryID = _gearIconStore.GetIcon(gearItem, iconMode, onIconGlowModeAvailable, skinID);
				}
				iconDeliveryID = _gearIconStore.GetIcon(gearItem, iconModeWithoutGlow, onIconModeAvailable, skinID);
				_processingData[deliveryID] = new ProcessingData(-1, iconDeliveryID, iconGlowDeliveryID);
				return deliveryID;
			}
		}

		// or compute on the fly

		// first link progress for load
		Action<float> onSkinDeliveryProgress = null;
		if (onDeliveryProgress != null)
		{
			// loading a model progresses until 90%
			onSkinDeliveryProgress = (progress) =>
			{
				// The model load fills the first 90% of progress. For example, 0.5 is reported as
				// 0.45.
				onDeliveryProgress(progress * 0.9f);
			};
		}

		// load gear prefab and skin (paint it on model)
		Action<GameObject, int> onModelDelivered = (skinnedModel, loadingDeliveryID) =>
		{
			if (skinnedModel != null)
			{
				// The count is reset because this closure shares the variable with the stored-icon
				// path above.
				callbacksCount = 0;
				// get new icon from new gearprefab + skin
				Action<Texture2D> onIconModeDelivered = (icon) =>
				{
					if (!hasGlow || ++callbacksCount >= 2)
					{
						KillDelivery(loadingDeliveryID);
						onIconDelievered(icon, glowTexture);
					}
					else
						iconTexture = icon;
				};
				int iconDeliveryID = -1, iconGlowDeliveryID = -1;
				if (hasGlow)
				{
					Action<Texture2D> onIconGlowModeDelivered = (glow) =>
					{
						if (++callbacksCount >= 2)
						{
							KillDelivery(loadingDeliveryID);
							onIconDelievered(iconTexture, glow);
						}
						else
							glowTexture = glow;
					};
					iconGlowDeliveryID = _gearIconStore.GetIcon(gearItem, iconMode, onIconGlowModeDelivered, skinID, skinnedModel);
				}
				// remove glow because it is a computed background mode, including glow inside icon
				iconDeliveryID = _gearIconStore.GetIcon(gearItem, iconMode & (~GearIconMode.Glow), onIconModeDelivered, skinID, skinnedModel);
				// GetGear3DModel has already removed this ID before calling back, so normally a
				// new entry is created here. The rendered model is then destroyed when the icons
				// arrive or the delivery is killed.
				if (_processingData.ContainsKey(loadingDeliveryID))
				{
					_processingData[loadingDeliveryID].loadingID = -1; // gear and skin already loaded.
					_processingData[loadingDeliveryID].iconDeliveryID = iconDeliveryID;
					_processingData[loadingDeliveryID].iconGlowDeliveryID = iconGlowDeliveryID;
					_processingData[loadingDeliveryID].screenedModel = skinnedModel;
				}
				else
				{
					_processingData[loadingDeliveryID] = new ProcessingData(-1, iconDeliveryID, iconGlowDeliveryID, skinnedModel);
				}
			}
			else
			{
				// forward error
				onIconDelievered(null, null);
			}
		};

		int id = GetGear3DModel(gearItem, skinID, onModelDelivered, onSkinDeliveryProgress);
		return id;
	}

	/// <summary>
	/// Gets the gear 3DModel of the gear (for current type)
	/// </summary>
	public int GetGear3DModel (GearItem gearItem, string skinID, Action<GameObject, int> onModelDelivered, Action<float> onDeliveryProgress = null)
	{
		// wrap inner event to clean our DB and trigger meister callback
		int deliveryID = GetDeliveryID();
		System.Action<GameObject, Texture2D> onSkinnedModelInstantiated = (prefab, skin) =>
		{
			if (prefab == null) // there was an error loading the model
			{
				// Progress is completed on failure so a bar does not stay partly filled.
				if (onDeliveryProgress != null)
					onDeliveryProgress(1);
				onModelDelivered(null, deliveryID);
				return;
			}

			GameObject model = GameObject.Instantiate(prefab);

			// without a skin texture the model keeps its own material
			if (skin != null)
			{
				// The skin is applied with a fresh Mobile/Diffuse material, which replaces the
				// prefab's material.
				Material mat = new Material (Shader.Find ("Mobile/Diffuse"));
				mat.mainTexture = skin;
				SkinnedMeshRenderer skinn = (SkinnedMeshRenderer)model.GetComponentInChildren(typeof(SkinnedMeshRenderer));
				if (skinn == null) { DDebug.LogError("Mesh not found on gear: " + gearItem.itemKey + " " + skinID, LogTags.defaultTag); }
				else skinn.material = mat;
			}

			// Only the loading entry is removed here. The instantiated model was never stored in
			// it, so it survives and passes to the caller.
			KillDelivery(deliveryID);
			onModelDelivered(model, deliveryID);
		};
		int loadingID = _gearLoader.LoadGearAndSkin(gearItem, skinID, onSkinnedModelInstantiated, onDeliveryProgress, 0.9f);
		_processingData[deliveryID] = new ProcessingData(loadingID);
		return deliveryID;
	}

	/* Kill icon delivery and request */
	public void KillDelivery (int deliveryID)
	{
		// Negative IDs and unknown IDs are ignored, so calling this twice is harmless.
		if (deliveryID < 0)
			return;

		if (_processingData.ContainsKey(deliveryID))
		{
			ProcessingData delivery = _processingData[deliveryID];
			if (delivery.loadingID > -1)
				_gearLoader.KillLoading(delivery.loadingID);
			if (delivery.iconDeliveryID > -1)
				_gearIconStore.KillIconDelivery(delivery.iconDeliveryID);
			if (delivery.iconGlowDeliveryID > -1)
				_gearIconStore.KillIconDelivery(delivery.iconGlowDeliveryID);
			if (delivery.screenedModel != null)
				Destroy(delivery.screenedModel);
			_processingData.Remove(deliveryID);
		}
	}

	private int GetDeliveryID()
	{
		return s_deliveryIDsCounter++;
	}
}
