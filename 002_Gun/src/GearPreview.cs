/*
 * Shows a gear item either as a 2D icon with an optional glow layer or as a 3D model, asking
 * GearPreviewMeister for the asset and placing it in the serialized UI objects when the callback
 * arrives. Each Display call returns early if the same gear, skin and icon mode are already shown.
 * Otherwise it cancels any pending request, clears the old preview and records the new gear, skin
 * and mode before sending its request. The pending delivery id is kept so that KillLoading, called
 * from a new request, after delivery and from OnDestroy, can cancel it. A null delivery switches
 * the state to Refreshing and shows a retry button that calls the same Display method again with
 * the stored gear and skin.
 */
using System;
using UnityEngine;

public class GearPreview : MonoBehaviour
{
	[SerializeField] private GameObject _Preview2D_GO;
	[SerializeField] private GameObject _Preview2D_Loader;
	[SerializeField] private GameObject _Preview2D_RetryButton;

	[SerializeField] private GameObject _Preview3D_GO;
	[SerializeField] private GameObject _Preview3D_ModelParent;
	[SerializeField] private GameObject _Preview3D_Shadow;
	[SerializeField] private UnityEngine.UI.Image _Preview3D_ProgressBar;

	/// <summary>
	/// Refreshing marks a failed delivery that is waiting for a retry; because it differs from
	/// Preview2D and Preview3D, the early-return checks in the Display methods do not match and a
	/// retry really reloads.
	/// </summary>
	private enum PreviewType
	{
		None,
		Refreshing,
		Preview2D,
		Preview3D,
	}

	/// <summary>
	/// Holds the gear and skin of the last request rather than of a finished load; the retry
	/// handlers and Change3DModelSkinTo read them.
	/// </summary>
	GearItem _currentGear;
	GearSkin _currentSkin;
	public GearSkin CurrentSkin
	{
		get { return _currentSkin; }
	}
	public GearItem CurrentGear
	{
		get { return _currentGear; }
	}

	PreviewType _currPreviewType;
	GearIconMode _currIconMode;
	private bool _loadingInProgress;

	private GameObject _preview3D_RetryButton;
	private UITexture _icon2DContainer;
	private UITexture _icon2DGlowContainer;

	/// <summary>
	/// -1 means no delivery is pending; KillLoading only cancels when the value is above -1.
	/// </summary>
	private int _loadingID = -1;
	/// <summary>
	/// Holds the pending texture request from Change3DModelSkinTo; its callback sets it back to -1
	/// when the texture arrives.
	/// </summary>
	private int _skinTextureLoadingID = -1;

	public void Awake()
	{
		// The 2D preview object must carry two UITexture components in this order: the first draws
		// the icon, the second the glow.
		UITexture[] previewIcons = _Preview2D_GO.GetComponents<UITexture>();
		_icon2DContainer = previewIcons[0];
		_icon2DGlowContainer = previewIcons[1];
	}

	public void OnDestroy ()
	{
		KillLoading ();
	}

	public void Display2DIcon (GearItem gearItem, GearSkin gearSkin, GearIconMode iconMode, float size = 1f, int textureDepth = 13, Color? glowColor = null, Action onDisplayed = null, Action<float> onLoadProgress = null)
	{
		if (gearSkin == null)
		{
			// auto fallback to default skin
			if (gearItem is WeaponItem)
				gearSkin = (gearItem as WeaponItem).defaultSkin;
		}

		// do not reload same icon
		if (_icon2DContainer.mainTexture != null && _currPreviewType == PreviewType.Preview2D && _currentGear.itemKey == gearItem.itemKey && gearSkin.inGameMaterialName == _currentSkin.inGameMaterialName && _currIconMode == iconMode)
		{
			return;
		}

		// The old request has to be cancelled before _loadingID is overwritten at the end of this
		// method, or its id would be lost.
		if (_loadingInProgress)
			KillLoading();
		// ClearPreview also resets the type to None and nulls the gear and skin, which are set
		// again right below.
		if (_currPreviewType != PreviewType.None)
		{
			_Preview3D_GO.SetActive(false);
			_Preview2D_GO.SetActive(false);
			ClearPreview();
		}

		_currPreviewType = PreviewType.Preview2D;
		_currentGear = gearItem;
		_currentSkin = gearSkin;
		_currIconMode = iconMode;

		// The callback captures this call's arguments, so a retry repeats the same size, depth,
		// glow colour and callbacks.
		Action<Texture2D, Texture2D> onDelivered = (icon, glow) =>
		{
			if (icon != null)
			{
				// Weapons get a 2:1 frame and other gear a square one; with size 1.5 that is
				// 300x150 for a weapon and 150x150 otherwise.
				SetTexture(icon, _icon2DContainer, textureDepth, size, gearItem is WeaponItem?true:false);
				// The glow is drawn only when the mode has the Glow flag and a glow texture
				// arrived; at textureDepth - 1 it sits behind the icon.
				if ((iconMode & GearIconMode.Glow) == GearIconMode.Glow && glow != null)
				{
					SetTexture(glow, _icon2DGlowContainer, textureDepth - 1, size, gearItem is WeaponItem?true:false);
					if (glowColor.HasValue)
					{
						_icon2DGlowContainer.color = glowColor.Value;
					}
				}

				if (onDisplayed != null)
					onDisplayed();
			}
			else
			{
				// Refreshing keeps the early-return check at the top from matching, so pressing
				// retry sends a new request.
				_currPreviewType = PreviewType.Refreshing;
				ShowRetryButtonFor2DIcon(iconMode, size, textureDepth, glowColor, onDisplayed, onLoadProgress);
			}

			_Preview2D_Loader.gameObject.SetActive(false);
			// Runs on success and on failure alike, clearing the stored delivery id and the
			// loading flag.
			KillLoading();
		};

		_Preview2D_GO.SetActive(true);
		// The spinner is scaled to 70% of the icon size; size 2 gives a scale of 1.4.
		_Preview2D_Loader.transform.localScale = Vector3.one * (size * 0.7f);
		_Preview2D_Loader.gameObject.SetActive(true);
		_loadingInProgress = true;
		_loadingID = GearPreviewMeister.instance.GetGearIcon(gearItem, gearSkin.inGameMaterialName, iconMode, onDelivered, onLoadProgress);
	}


	/// <summary>
	/// Displays 3D model of the gear using the given skin
	/// </summary>
	/// <param name="gearItem">Gear item.</param>
	/// <param name="gearSkin">If null, default skin will be used when gear is a weapon</param>
	/// <param name="size">Size.</param>
	/// <param name="addShadow">If set to <c>true</c> add shadow.</param>
	/// <param name="showProgressBar">If set to <c>true</c> show progress bar.</param>
	/// <param name="onDisplayed">On displayed.</param>
	public void Display3DModel (GearItem gearItem, GearSkin gearSkin, float size = 1f, bool addShadow = true, bool showProgressBar = true, Action onDisplayed = null, Action<float> onLoadProgress = null)
	{
		if (gearSkin == null)
		{
			// auto fallback to default skin
			if (gearItem is WeaponItem)
				gearSkin = (gearItem as WeaponItem).defaultSkin;
		}

		// do not reload same skin
		if (_currPreviewType == PreviewType.Preview3D && _currentGear.itemKey == gearItem.itemKey && gearSkin.inGameMaterialName == _currentSkin.inGameMaterialName)
		{
			return;
		}

		if (_loadingInProgress)
			KillLoading();
		if (_currPreviewType != PreviewType.None)
		{
			_Preview3D_GO.SetActive(false);
			_Preview2D_GO.SetActive(false);
			ClearPreview();
		}

        if (CameraMenuZoom.instance != null)
		    CameraMenuZoom.instance.ResetZoom();

		_currPreviewType = PreviewType.Preview3D;
		_currentGear = gearItem;
		_currentSkin = gearSkin;

		Action<GameObject, int> onDelivered = (model, loadingID) =>
		{
			if (model != null)
			{
				// Sets the layer on every object in the hierarchy, not only on the root.
				SetLayerRecursively(model, "NGUI 3D UI");
				model.transform.SetParent(_Preview3D_ModelParent.transform);

				SkinnedMeshRenderer skinn = (SkinnedMeshRenderer)model.GetComponentInChildren(typeof(SkinnedMeshRenderer));

				// Pistols use a fixed width of 0.25 instead of their mesh bounds: 0.25 is below
				// 0.4, so the model grows by clamp(1.6, 1, 1.5) = 1.5 and the shadow x becomes 0.3
				// * 4 * 1.5 = 1.8.
				if (addShadow)
				{
					_Preview3D_Shadow.SetActive(true);
					if (gearItem.category == GearItem.GearItemCategory.PISTOL)
					{
						ResizeGearAndShadow(0.25f, model, _Preview3D_Shadow);
					}
					else
					{
						ResizeGearAndShadow(GetMaxValueFormMeshBound(skinn), model, _Preview3D_Shadow);
					}
				}
				else
				{
					_Preview3D_Shadow.SetActive(false);
					ResizeGear(GetMaxValueFormMeshBound(skinn), model);
				}

				// reset rotation
				Reset3DModelRotation();

				// Because the parent rotation was just reset to identity, setting the world
				// rotation to identity also zeroes the local rotation before the fixed 95° and 90°
				// turns.
				model.transform.localPosition = Vector3.zero;
				model.transform.rotation = Quaternion.identity;
				model.transform.Rotate(Vector3.left, 95);
				model.transform.Rotate(Vector3.up, 90);

				// Multiplies on top of the ResizeGear factor; a factor of 1.5 with size 2 gives
				// three times the scale the model had when instantiated.
				model.transform.localScale *= size;

				if (onDisplayed != null)
					onDisplayed();
			}
			else
			{
				_currPreviewType = PreviewType.Refreshing;
				ShowRetryButtonFor3Dmodel(size, addShadow, showProgressBar, onDisplayed, onLoadProgress);
			}

			KillLoading();
			_Preview3D_ProgressBar.gameObject.SetActive(false);
		};

		// Progress goes to the caller and, when the bar is enabled, becomes its fill amount.
		Action<float> onDeliveryProgress = (progress) =>
		{
			if (onLoadProgress != null)
				onLoadProgress(progress);
			if (showProgressBar)
				_Preview3D_ProgressBar.fillAmount = progress;
		};

		_Preview3D_GO.SetActive(true);
		// The fill is reset even when the bar stays hidden, so a retry that shows the bar starts
		// from empty.
		_Preview3D_ProgressBar.fillAmount = 0;
		if (showProgressBar)
			_Preview3D_ProgressBar.gameObject.SetActive(true);
		_loadingInProgress = true;
		_loadingID = GearPreviewMeister.instance.GetGear3DModel(gearItem, gearSkin.inGameMaterialName, onDelivered, onDeliveryProgress);

	}

	public void KillLoading ()
	{
		if (_loadingID > -1)
		{
            // Exceptions from KillDelivery are swallowed so that the id is still reset and the
            // skin request is still cancelled.
            try
            {
                // Process gear loading
                GearPreviewMeister.instance.KillDelivery(_loadingID);
            }
            catch (Exception)
            {
            }
            _loadingID = -1;
		}
		// A new Display call therefore also stops a pending Change3DModelSkinTo texture load.
		KillSkinLoading ();
		_loadingInProgress = false;
	}

	public void KillSkinLoading ()
	{
		if (_skinTextureLoadingID > -1)
		{
			GearLoader.instance.KillLoading(_skinTextureLoadingID);
		}
	}

	/// <summary>
	/// True from the moment a Display call sends its request until KillLoading runs.
	/// </summary>
	public bool IsLoadingInProgress ()
	{
		return _loadingInProgress;
	}

	/// <summary>
	/// Only updates the stored gear and skin; nothing that is displayed changes.
	/// </summary>
	public void SetCurrentGear (GearItem gear, GearSkin skin = null)
	{
		if (gear == null) { DDebug.LogError("Trying to set null gear.", LogTags.defaultTag); return; }
		_currentGear = gear;
		// With no skin, a weapon falls back to the first entry of availableSkins; other gear keeps
		// the previously stored skin.
		if (skin == null){
			if (gear is WeaponItem){
				_currentSkin = (gear as WeaponItem).availableSkins[0];
			}else{
				DDebug.LogError("Trying to set gear but there is no corresponding skin", LogTags.defaultTag);	
			}
		}else{
			_currentSkin = skin;
		} 
	}

	public void Change3DModelSkinTo (GearSkin skin)
	{
		// Child 0 of the model parent is not counted; ClearPreview likewise removes only child 1,
		// so the loaded model is expected at index 1.
		if (_Preview3D_ModelParent.transform.childCount < 2) { DDebug.LogError("Trying to set skin to 3D model preview but there is no 3D model loaded", LogTags.defaultTag); return; }
		if (skin == null) { DDebug.LogError("Trying to set null skin.", LogTags.defaultTag); return; }

		// Only one skin texture request is kept at a time.
		KillSkinLoading ();

		_currentSkin = skin;
		Action<Texture2D> onTextureLoaded = (skinTexture) =>
		{
			_skinTextureLoadingID = -1;
			SkinnedMeshRenderer skinn = (SkinnedMeshRenderer)_Preview3D_ModelParent.GetComponentInChildren(typeof(SkinnedMeshRenderer));
			if (skinn == null) { DDebug.LogError("Trying to set skin but cannot find any SkinnedMeshRenderer.", LogTags.defaultTag); return; }
			// Writing through .material gives this renderer its own material instance, so only
			// this model changes.
			skinn.material.mainTexture = skinTexture;
		};
		_skinTextureLoadingID = GearLoader.instance.LoadSkin (_currentGear, skin.inGameMaterialName, onTextureLoaded, null);
	}

	public void Rotate3DModel ()
	{
		// The container rather than the model is handed over, so Reset3DModelRotation undoes
		// whatever rotation it applied.
		WeaponRotatingController.instance.SetObjectToRotate(_Preview3D_ModelParent.transform, false);
	}

	public void Reset3DModelRotation ()
	{
		// reset rotation
		_Preview3D_ModelParent.transform.rotation = Quaternion.identity;
	}

	public void ClearPreview ()
	{
		_icon2DContainer.mainTexture = null;
		_icon2DGlowContainer.mainTexture = null;
		// DestroyImmediate removes the model at once, so the child count is already lower when a
		// following Display call or Change3DModelSkinTo checks it.
		if (_Preview3D_ModelParent.transform.childCount > 1)
			DestroyImmediate(_Preview3D_ModelParent.transform.GetChild(1).gameObject);
		// Stays null until the first 3D delivery fails.
		if (_preview3D_RetryButton != null)
			_preview3D_RetryButton.SetActive(false);
		_Preview2D_RetryButton.SetActive(false);
		_currPreviewType = PreviewType.None;
		_currentGear = null;
		_currentSkin = null;
		_currIconMode = GearIconMode.None;
	}

	private void ShowRetryButtonFor2DIcon (GearIconMode iconMode, float size, int textureDepth = 13, Color? glowColor = null, Action onDisplayed = null, Action<float> onLoadProgress = null)
	{
		if (_Preview2D_RetryButton == null) { return; }
		_Preview2D_RetryButton.SetActive(true);
		_Preview2D_RetryButton.gameObject.layer = transform.parent.gameObject.layer;
		_Preview2D_RetryButton.GetComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			// The retry does nothing if ClearPreview has run in the meantime, since it nulls the
			// gear and skin.
			if (_currentGear != null && _currentSkin != null)
			{
				_Preview2D_RetryButton.SetActive(false);
				Display2DIcon(_currentGear, _currentSkin, iconMode, size, textureDepth, glowColor, onDisplayed, onLoadProgress);
			}
		};
	}

	private void ShowRetryButtonFor3Dmodel (float size, bool addShadow, bool showProgressBar = false, Action onDisplayed = null, Action<float> onLoadProgress = null)
	{
		// Takes the shared ConnectionError object from UUI and moves it under this preview's 3D
		// root, centred.
		if (_preview3D_RetryButton == null) { _preview3D_RetryButton = UUI.instance.ConnectionError.gameObject; }
		if (_preview3D_RetryButton != null)
		{
			_preview3D_RetryButton.transform.SetParent(_Preview3D_GO.transform);
			_preview3D_RetryButton.transform.localPosition = Vector3.zero;
			_preview3D_RetryButton.SetActive(true);
		}
		// Old listeners are removed first so the button holds a single retry handler instead of
		// one per earlier failure.
		_preview3D_RetryButton.GetComponentInChildren<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		_preview3D_RetryButton.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() =>
		{
			if (_currentGear != null && _currentSkin != null)
			{
				_preview3D_RetryButton.SetActive(false);
				Display3DModel(_currentGear, _currentSkin, size, addShadow, showProgressBar, onDisplayed, onLoadProgress);
			}
		});
	}

	private void SetTexture (Texture2D texture, UITexture displayContainer, int depth, float size, bool isWeapon)
	{
		if (isWeapon)
			displayContainer.SetDimensions((int)(200 * size), (int)(100 * size));
		else
			displayContainer.SetDimensions((int)(100 * size), (int)(100 * size));
		displayContainer.depth = depth;
		displayContainer.mainTexture = texture;
	}

	/// <summary>
	/// Only enlarges small meshes: widths below 0.4 are scaled by 0.4 / width clamped to [1, 1.5],
	/// so 0.32 gives 1.25 and 0.1 gives 1.5. Returns the factor it applied, or 1.
	/// </summary>
	private float ResizeGear(float width, GameObject gearGO)
	{
		if (width < 0.4f)
		{
			float scale = Mathf.Clamp(0.4f / width, 1f, 1.5f);

			gearGO.transform.localScale *= scale;

			return scale;
		}
		return 1;
	}

	/// <summary>
	/// Shadow x = width clamped to [0.3, 2] * 4 * the gear factor; width 1 gives factor 1 and x 4,
	/// while y and z keep their values.
	/// </summary>
	private void ResizeGearAndShadow(float width, GameObject gearGO, GameObject shadowGO)
	{
		shadowGO.SetActive(true);
		Vector3 shadowScale = shadowGO.transform.localScale;
		float scale = ResizeGear(width, gearGO);
		width = Mathf.Clamp(width, 0.3f, 2f);
		shadowScale.x = width * 4 * scale;
		shadowGO.transform.localScale = shadowScale;
	}

	/// <summary>
	/// Returns the largest half-extent of the local bounds, not the full width; extents (0.2, 0.1,
	/// 0.6) give 0.6, and it returns 0 when none is positive.
	/// </summary>
	private float GetMaxValueFormMeshBound(SkinnedMeshRenderer mesh)
	{
		float result = 0;
		if (mesh.localBounds.extents.x > result)
			result = mesh.localBounds.extents.x;
		if (mesh.localBounds.extents.y > result)
			result = mesh.localBounds.extents.y;
		if (mesh.localBounds.extents.z > result)
			result = mesh.localBounds.extents.z;
		return result;
	}

	private void SetLayerRecursively(GameObject obj, string newLayer)
	{
		obj.layer = LayerMask.NameToLayer(newLayer);
		foreach(Transform child in obj.transform) {
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}
}
