/*
 * Produces gear icon textures by rendering a supplied game object through a dedicated camera into
 * a render texture, reading the pixels into a Texture2D, caching it in a static dictionary and
 * writing it as a PNG under the persistent data path. A request is served at once from the cache
 * or disk when it can be. Otherwise the object is reparented, relayered, scaled and posed, a
 * screenshot coroutine runs, and the object's saved state is restored when that delivery is
 * killed. Only one screenshot runs at a time: requests arriving meanwhile are queued and replayed
 * in order, and each request returns a delivery ID usable for cancelling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityHelpers;

public class GearIconsStore : MonoSingleton<GearIconsStore>
{
    /// <summary>
    /// Both render targets are 2:1, and the small one is half the big one on each side.
    /// </summary>
    private const int BIG_SCREENSHOT_WIDTH = 1024;
    private const int BIG_SCREENSHOT_HEIGHT = 512;
    private const int SMALL_SSCREENSHOT_WIDTH = 512;
    private const int SMALL_SSCREENSHOT_HEIGHT = 256;
    /// <summary>
    /// Set by Awake, cleared by OnDestroy and returned by the Instance property.
    /// </summary>
    private static GearIconsStore s_instance;
    [SerializeField]
    private Camera _ScreenshotCamera;
    [SerializeField]
    private Transform _ParentForScreenshot;
    /// <summary>
    /// Static, so IDs stay unique across instances; they start at 0 and only increase, which leaves
    /// any negative value free to mean "no delivery".
    /// </summary>
    private static int s_deliveryIDsCounter = 0;
    private RenderTexture _bigRenderTexture;
    private RenderTexture _smallRenderTexture;
    /// <summary>
    /// Points at the big or small render texture, chosen per screenshot from the resolution flag in
    /// the mode.
    /// </summary>
    private RenderTexture _currRenderTexture;
    /// <summary>
    /// Static cache keyed by icon ID (key plus mode postfix), shared by LoadPNG, SavePNG and the
    /// existence checks; it outlives the instance until ClearCachedTextures runs.
    /// </summary>
    private static Dictionary<string, Texture2D> s_cachedTextures = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Non-null while a screenshot delivery is in progress, and used as the busy flag that sends
    /// new requests to the pending queue.
    /// </summary>
    private TextureProcessing _textureProcessingData;
    /// <summary>
    /// Requests waiting for the screenshot slot, served first-in first-out from index 0.
    /// </summary>
    private List<PendingIcon> _pendingIconsQueue;

    public GearIconsStore Instance
    {
        get { return s_instance; }
    }

    private void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
        else
        {
            DDebug.LogError("More than one instance of WeaponToScreen!", LogTags.defaultTag);
            Destroy(s_instance);
        }

        // A 24-bit depth buffer is requested so the 3D model renders with depth testing.
        _bigRenderTexture = new RenderTexture(BIG_SCREENSHOT_WIDTH, BIG_SCREENSHOT_HEIGHT, 24, RenderTextureFormat.ARGB32);
        _smallRenderTexture = new RenderTexture(SMALL_SSCREENSHOT_WIDTH, SMALL_SSCREENSHOT_HEIGHT, 24, RenderTextureFormat.ARGB32);
        _pendingIconsQueue = new List<PendingIcon>();
    }

    private void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// Icons with the Glow flag are keyed by the item key, all others by the skin ID, so glow icons
    /// are shared per item while plain icons are stored per skin.
    /// </summary>
    public int GetIcon(GearItem gearItem, GearIconMode iconMode, Action<Texture2D> onIconDelivered, string skinID = "", GameObject gearObject = null)
    {
        VerifyIconMode(iconMode);

        // Pose applied to the object after it is reparented under the screenshot parent, so all
        // positions are local to that parent.
        Action<GameObject> customTransformations =
            (gameObject) =>
            {
                // Largest half-extent of the first skinned mesh found in the hierarchy; only the
                // non-pistol branch uses it.
                float width = GetMaxValueFormMeshBound(gameObject.GetComponentInChildren<SkinnedMeshRenderer>());
                int angle = 5;
                int angle2 = 20;
                int verticalOffset = 0;
                int horizontalOffset = 0;

                GearItem.GearItemCategory gearItemCategory = gearItem.category;
                if (gearItemCategory == GearItem.GearItemCategory.PISTOL)
                {      
                    // ResizeWeapon with a fixed 0.2 always computes 0.4 / 0.2 = 2, clamped to 1.5,
                    // so pistols are scaled by exactly 1.5 regardless of their mesh.
                    ResizeWeapon(gameObject.transform, 0.2f);
                }
                else 
                {
                    FitObjectToScreen(gameObject.transform, width);
                    verticalOffset += 25;
                    horizontalOffset += 35;
                }

                // Clamped takes precedence: the category offsets below are skipped entirely when
                // it is set.
                if ((iconMode & GearIconMode.Clamped) == GearIconMode.Clamped)
                {
                    verticalOffset -= 150;
                }
                else if (gearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE)
                {
                    // Traced for a non-clamped sniper rifle: base 25/35 becomes 65/90; for the
                    // item keyed "ssg08" it ends at 25/60.
                    verticalOffset += 40;
                    horizontalOffset += 55;

                    if (gearItem.itemKey == "ssg08")
                    {
                        verticalOffset -= 40;
                        horizontalOffset -= 30;
                    }
                }
                else if (gearItemCategory == GearItem.GearItemCategory.HEAVY_RIFLE)
                {
                    horizontalOffset += 10;
                }

                // Horizontal offset is applied along negative X and vertical offset along Z; for a
                // heavy rifle with no Clamped flag this gives (-45, 0, 25).
                gameObject.transform.localPosition = new Vector3(-horizontalOffset, 0, verticalOffset);
                // Rotation is reset first so the two relative rotations produce the same absolute
                // pose whatever the object's previous orientation: 95 degrees about local left,
                // then 110 about local up.
                gameObject.transform.rotation = Quaternion.identity;
                gameObject.transform.Rotate(Vector3.left, 90 + angle, Space.Self);
                gameObject.transform.Rotate(Vector3.up, 90 + angle2, Space.Self);
            };

        string key = string.Empty;
        if ((iconMode & GearIconMode.Glow) == GearIconMode.Glow)
        {
            key = gearItem.itemKey;
        }
        else
        {
            key = skinID;
        }

        return GetIcon(key, iconMode, onIconDelivered, gearObject, customTransformations);
    }

    /// <summary>
    /// A deliveryID of -1 requests a fresh ID; queued requests pass their stored ID back in so a
    /// caller can still cancel with the ID it was originally given.
    /// </summary>
    public int GetIcon(string key, GearIconMode mode, Action<Texture2D> onIconDelivered, GameObject go = null, Action<GameObject> customTransformations = null, int deliveryID = -1)
    {
        VerifyIconMode(mode);

        string iconID = GetIconID(key, mode);
        int iconDeliveryID = deliveryID > -1 ? deliveryID : GetDeliveryID();

        // Cache or disk hit: the callback runs synchronously, before the caller has even received
        // the returned ID, and the next queued request is started.
        if (IconExists(iconID))
        {
            Texture2D newTexture = GetExistingIcon(iconID);
            newTexture.wrapMode = TextureWrapMode.Clamp;

            onIconDelivered.Invoke(newTexture);
            KillIconDelivery(deliveryID);
            DequeuePendingDeliveryIfNeeded();
        }
        else if (go != null)
        {
            // Another screenshot is in progress, so the request is stored untouched and the object
            // is not moved until its turn.
            if (_textureProcessingData != null)
            {
                _pendingIconsQueue.Add(new PendingIcon(iconDeliveryID, key, mode, onIconDelivered, go, customTransformations));
            }
            else
            {
                // State is captured before PrepareObjectForScreenshot changes layer, parent, scale
                // and pose, so KillIconDelivery can put the object back.
                GameObjectStateVO prevState = GetGameObjectStateOf(go);
                PrepareObjectForScreenshot(go, mode, customTransformations);

                // Killing its own delivery after invoking the callback restores the object, clears
                // the busy flag and starts the next queued request.
                Action<Texture2D> deliveryCallback = (iconTexture) =>
                {
                    iconTexture.wrapMode = TextureWrapMode.Clamp;
                    onIconDelivered.Invoke(iconTexture);
                    KillIconDelivery(iconDeliveryID);
                };

                Coroutine screeningCoroutine = StartCoroutine(TakeScreenshot(key, mode, deliveryCallback));
                // Assigned after StartCoroutine returns; TakeScreenshot yields once before calling
                // back, so this field is set by the time the callback kills the delivery.
                _textureProcessingData = new TextureProcessing(go, prevState, screeningCoroutine, iconID, iconDeliveryID);
            }    
        }
        else
        {
            // With no cached icon and no object, nothing is delivered, but an ID is still
            // returned.
            DDebug.LogError("Icon of id: \"" + iconID + "\" requested while there is no such icon saved and no game object was supplied to take a screen of.", LogTags.defaultTag);
        }

        return iconDeliveryID;
    }

    /// <summary>
    /// Negative IDs are ignored. Matching queued requests are dropped; if the ID is the one being
    /// processed, its coroutine is stopped, the object restored and the slot freed for the next
    /// request.
    /// </summary>
    public void KillIconDelivery(int deliveryID)
    {
        if (deliveryID < 0) { return; }

        for (int i = 0; i < _pendingIconsQueue.Count; i++)
        {
            if (_pendingIconsQueue[i].iconDeliveryID == deliveryID)
            {
                _pendingIconsQueue.RemoveAt(i);
            }
        }

        if (_textureProcessingData != null && _textureProcessingData.IconDeliveryID == deliveryID)
        {
            if (_textureProcessingData.ScreeningCoroutine != null)
            {
                StopCoroutine(_textureProcessingData.ScreeningCoroutine);
            }

            SetGameObjectStateTo(_textureProcessingData.ScreenedObject, _textureProcessingData.GOPrevState);
            _textureProcessingData.Destroy();
            _textureProcessingData = null;

            DequeuePendingDeliveryIfNeeded();
        }
    }

    /// <summary>
    /// Destroys each cached texture that still exists by Unity's null check, then empties the
    /// cache; the PNG files stay on disk, so IconExists still reports them and GetExistingIcon
    /// reloads them.
    /// </summary>
    public static void ClearCachedTextures()
    {
        foreach (var iconPair in s_cachedTextures)
        {
            if (iconPair.Value)
            {
                Destroy(iconPair.Value);
            }
        }

        s_cachedTextures.Clear();
    }

    public bool IconExists(string key, GearIconMode mode)
    {
        return IconExists(GetIconID(key, mode));
    }

	/// <summary>
	/// Uses the same glow/skin key rule as the GearItem overload of GetIcon, so it checks the ID
	/// that overload would store.
	/// </summary>
	public bool IconExists(GearItem gearItem, GearIconMode mode, string skinID = "")
	{
		string key = string.Empty;
		if ((mode & GearIconMode.Glow) == GearIconMode.Glow)
		{
			key = gearItem.itemKey;
		}
		else
		{
			key = skinID;
		}

		return IconExists(GetIconID(key, mode));
	}

    /// <summary>
    /// Replays the oldest queued request through GetIcon with its original ID; if that icon now
    /// exists, it is delivered immediately and this runs again for the next one.
    /// </summary>
    private void DequeuePendingDeliveryIfNeeded()
    {
        if (_pendingIconsQueue.Count > 0)
        {
            PendingIcon nextIcon = _pendingIconsQueue[0];
            _pendingIconsQueue.RemoveAt(0);

            GetIcon(nextIcon.key, nextIcon.mode, nextIcon.onIconDelivered, nextIcon.go, nextIcon.customTransformations, nextIcon.iconDeliveryID);
        }
    }

    /// <summary>
    /// Moves the whole hierarchy onto the layer named "Knife" and under the screenshot parent, then
    /// applies either the supplied pose or a default one matching the non-pistol path without
    /// category offsets.
    /// </summary>
    private void PrepareObjectForScreenshot(GameObject gameObject, GearIconMode mode, Action<GameObject> customTransformations = null)
    {
        SetLayerRecursively(gameObject, LayerMask.NameToLayer("Knife"));
        gameObject.transform.SetParent(_ParentForScreenshot);

        if (customTransformations != null)
        {
            customTransformations(gameObject);
        }
        else
        {
            float width = GetMaxValueFormMeshBound(gameObject.GetComponentInChildren<SkinnedMeshRenderer>());
            int angle = 5;
            int angle2 = 20;
            int verticalOffset = 0;
            int horizontalOffset = 0;
            FitObjectToScreen(gameObject.transform, width);
            verticalOffset += 25;
            horizontalOffset += 35;
            if ((mode & GearIconMode.Clamped) == GearIconMode.Clamped)
            {
                verticalOffset -= 150;
            }

            gameObject.transform.localPosition = new Vector3(-horizontalOffset, 0, verticalOffset);
            gameObject.transform.rotation = Quaternion.identity;
            gameObject.transform.Rotate(Vector3.left, 90 + angle, Space.Self);
            gameObject.transform.Rotate(Vector3.up, 90 + angle2, Space.Self);
        }
    }

    /// <summary>
    /// Frame 1: activates the camera, selects the render texture and yields. Frame 2: renders (with
    /// the glow pass if requested), copies the pixels, stores the icon, tears the camera down and
    /// calls back.
    /// </summary>
    private IEnumerator TakeScreenshot(string key, GearIconMode mode, Action<Texture2D> onIconDelivered)
    {
        _ScreenshotCamera.gameObject.SetActive(true);

        // If neither resolution flag is set, the render texture selected by the previous
        // screenshot is used.
        if ((mode & GearIconMode.BigResolution) == GearIconMode.BigResolution)
        {
            _currRenderTexture = _bigRenderTexture;
        }
        else if ((mode & GearIconMode.SmallResolution) == GearIconMode.SmallResolution)
        {
            _currRenderTexture = _smallRenderTexture;
        }
        _currRenderTexture.DiscardContents();
        yield return null;

        _ScreenshotCamera.targetTexture = _currRenderTexture;
        // ReadPixels copies from RenderTexture.active, so it must point at the target before the
        // read.
        RenderTexture.active = _currRenderTexture;

        if ((mode & GearIconMode.Glow) == GearIconMode.Glow)
        {
            GlowRenderer.Instance.RenderGlow(_currRenderTexture, _ScreenshotCamera, 2, 4, 0.6f, 1f);
        }

        _ScreenshotCamera.Render();

        // The snapshot matches the selected render texture, 1024x512 or 512x256.
        Texture2D snapshot = new Texture2D(_currRenderTexture.width, _currRenderTexture.height);
        snapshot.ReadPixels(new Rect(0, 0, _currRenderTexture.width, _currRenderTexture.height), 0, 0);
        // Apply uploads the read pixels so the texture can be displayed.
        snapshot.Apply();

        // Saved before the callback runs, so IconExists already reports the new icon inside the
        // callback.
        SavePNG(snapshot, GetIconID(key, mode));

        // Resets the camera and active render target so later rendering is not redirected into
        // this texture.
        _ScreenshotCamera.RemoveAllCommandBuffers();
        _ScreenshotCamera.gameObject.SetActive(false);
        _currRenderTexture.DiscardContents();
        RenderTexture.active = null;
        _ScreenshotCamera.targetTexture = null;

        onIconDelivered.Invoke(snapshot);
    }

    /// <summary>
    /// Returns null when no file exists; a loaded texture is also put in the cache.
    /// </summary>
    private Texture2D LoadPNG(string iconID)
    {
        string path = GetPath(iconID);
        Texture2D texture = null;

        if (File.Exists(path))
        {
            byte[] pngBytes = File.ReadAllBytes(path);

            texture = new Texture2D(1, 1); // size will be changed by the next line
            texture.LoadImage(pngBytes);

            s_cachedTextures[iconID] = texture;
        }

        return texture;
    }

    /// <summary>
    /// Caches first, then overwrites any file with the same icon ID.
    /// </summary>
    private void SavePNG(Texture2D newTexture, string iconID)
    {
        s_cachedTextures[iconID] = newTexture;

        File.WriteAllBytes(GetPath(iconID), newTexture.EncodeToPNG());
    }

    private string GetPath(string iconID)
    {
        return Path.Combine(Application.persistentDataPath, iconID + ".png");
    }

    /// <summary>
    /// Postfix order is resolution, Clamped, Glow: key "ak" with SmallResolution, Clamped and Glow
    /// gives "ak_small_clamped_glow", while BigResolution with Glow gives "ak_glow". A mode with
    /// neither resolution flag yields the same ID as BigResolution.
    /// </summary>
    private string GetIconID(string key, GearIconMode mode)
    {
        string postfix = string.Empty;

        if ((mode & GearIconMode.BigResolution) == GearIconMode.BigResolution)
        {
            postfix = string.Empty;
        }
        else if ((mode & GearIconMode.SmallResolution) == GearIconMode.SmallResolution)
        {
            postfix = "_small";
        }

        if ((mode & GearIconMode.Clamped) == GearIconMode.Clamped)
        {
            postfix += "_clamped";
        }

        if ((mode & GearIconMode.Glow) == GearIconMode.Glow)
        {
            postfix += "_glow";
        }

        return key + postfix;
    }

    /// <summary>
    /// Checks the memory cache before touching the file system.
    /// </summary>
    private bool IconExists(string iconID)
    {
        if (s_cachedTextures.ContainsKey(iconID)) { return true; }
        if (File.Exists(GetPath(iconID))) { return true; }

        return false;
    }

    /// <summary>
    /// Cache first, then disk through LoadPNG, which caches the result; null when neither has it.
    /// </summary>
    private Texture2D GetExistingIcon(string iconID)
    {
        if (s_cachedTextures.ContainsKey(iconID))
        {
            return s_cachedTextures[iconID];
        }

        if (File.Exists(GetPath(iconID)))
        {
            return LoadPNG(iconID);
        }

        return null;
    }

    private int GetDeliveryID()
    {
        // Post-increment, so the first ID handed out is 0.
        return s_deliveryIDsCounter++;
    }

    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// The width is the largest half-extent. Below 0.4 the object grows by 0.4 / width clamped to
    /// 1–1.5 (0.2 gives 1.5); otherwise it becomes 0.5 / width clamped to 0.4–1.1 (0.5 gives 1.0, 2
    /// gives 0.4). It multiplies the current scale, so only the saved-state restore undoes it.
    /// </summary>
    private void FitObjectToScreen(Transform go, float width)
    {
        if (width < 0.4f)
        {
            float scale = Mathf.Clamp((0.4f / width), 1f, 1.5f);
            go.localScale *= scale;
        }
        else
        {
            float scale = Mathf.Clamp((0.5f / width), 0.4f, 1.1f);
            go.localScale *= scale;
        }
    }

    /// <summary>
    /// Same enlargement rule as the small branch of FitObjectToScreen; widths of 0.4 or more leave
    /// the scale alone. Returns the factor applied.
    /// </summary>
    private float ResizeWeapon(Transform go, float width)
    {
        if (width < 0.4f)
        {
            float scale = Mathf.Clamp((0.4f / width), 1f, 1.5f);
            go.localScale *= scale;

            return scale;
        }

        return 1;
    }

    /// <summary>
    /// Largest of the X, Y and Z extents of the mesh's local bounds, or 0 if none is positive.
    /// </summary>
    private float GetMaxValueFormMeshBound(SkinnedMeshRenderer mesh)
    {
        float maxValue = 0;

        if (mesh.localBounds.extents.x > maxValue)
        {
            maxValue = mesh.localBounds.extents.x;
        }
        if (mesh.localBounds.extents.y > maxValue)
        {
            maxValue = mesh.localBounds.extents.y;
        }
        if (mesh.localBounds.extents.z > maxValue)
        {
            maxValue = mesh.localBounds.extents.z;
        }

        return maxValue;
    }

    /// <summary>
    /// Captures local position and scale but world rotation, matching how
    /// PrepareObjectForScreenshot sets them.
    /// </summary>
    private GameObjectStateVO GetGameObjectStateOf(GameObject go)
    {
        return new GameObjectStateVO() { Layer = go.layer, Parent = go.transform.parent, LocalPosition = go.transform.localPosition, LocalScale = go.transform.localScale, Roatation = go.transform.rotation };
    }

    /// <summary>
    /// The parent is restored before local position and scale so those values are relative to the
    /// original parent. The root's single layer is applied to every descendant.
    /// </summary>
    private void SetGameObjectStateTo(GameObject go, GameObjectStateVO state)
    {
        SetLayerRecursively(go, state.Layer);
        go.transform.parent = state.Parent;
        go.transform.localPosition = state.LocalPosition;
        go.transform.localScale = state.LocalScale;
        go.transform.rotation = state.Roatation;
    }

    /// <summary>
    /// Only logs; the request still proceeds with the given mode.
    /// </summary>
    private void VerifyIconMode(GearIconMode mode)
    {
        if (mode == (GearIconMode)0)
        {
            DDebug.LogError("There is currently no use for such mode: " + mode, LogTags.defaultTag);
        }

        if (((mode & GearIconMode.BigResolution) == GearIconMode.BigResolution) && ((mode & GearIconMode.SmallResolution) == GearIconMode.SmallResolution))
        {
            DDebug.LogError("You cannot use these modes simultaneously: " + GearIconMode.BigResolution + " and " + GearIconMode.SmallResolution, LogTags.defaultTag);
        }
    }

    /// <summary>
    /// Record of the single in-flight screenshot, holding what KillIconDelivery needs to stop it
    /// and restore the object.
    /// </summary>
    internal class TextureProcessing
    {
        public GameObject ScreenedObject;
        public GameObjectStateVO GOPrevState;
        public Coroutine ScreeningCoroutine;
        public string IconID;
        public int IconDeliveryID;

        public TextureProcessing(GameObject screenedObject, GameObjectStateVO goPrevState, Coroutine screeningCoroutine, string iconID, int iconDeliveryID)
        {
            ScreenedObject = screenedObject;
            GOPrevState = goPrevState;
            ScreeningCoroutine = screeningCoroutine;
            IconID = iconID;
            IconDeliveryID = iconDeliveryID;
        }

        /// <summary>
        /// Drops references only; the screened object itself is not destroyed.
        /// </summary>
        public void Destroy()
        {
            GOPrevState.Destroy();
            ScreenedObject = null;
            ScreeningCoroutine = null;
        }
    }

    /// <summary>
    /// Stored arguments of a queued GetIcon call, including the delivery ID already returned to the
    /// caller.
    /// </summary>
    internal class PendingIcon
    {
        public int iconDeliveryID;
        public string key;
        public GearIconMode mode;
        public Action<Texture2D> onIconDelivered;
        public GameObject go;
        public Action<GameObject> customTransformations;

        public PendingIcon(int iconDeliveryID, string key, GearIconMode mode, Action<Texture2D> onIconDelivered, GameObject go, Action<GameObject> customTransformations)
        {
            this.key = key;
            this.iconDeliveryID = iconDeliveryID;
            this.mode = mode;
            this.onIconDelivered = onIconDelivered;
            this.go = go;
            this.customTransformations = customTransformations;
        }
    }

    /// <summary>
    /// A value type, so TextureProcessing holds its own copy; Destroy clears the Parent of that
    /// copy only.
    /// </summary>
    internal struct GameObjectStateVO
    {
        public int Layer;
        public Transform Parent;
        public Vector3 LocalPosition;
        public Vector3 LocalScale;
        public Quaternion Roatation;

        public void Destroy()
        {
            Parent = null;
        }
    }
}
