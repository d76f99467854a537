/*
 * Shows the aim view object in place of the weapon model while the weapon model is active, the
 * weapon is zoomed and shooting is enabled, and restores the model when any of these stops. Update
 * compares the three flags with last frame's values and only acts on a change, so EnableAim and
 * DisableAim each run once per switch. The first child of the weapon mesh is treated as its
 * outline and is hidden or shown with the model. The enableAimView and disableAimView events only
 * toggle the aim view's MeshRenderer; they do not change whether it is active.
 */
using UnityEngine;

public class AimLayerController : MonoBehaviour
{
	public GameObject weaponMesh;

	public GameObject child;

	private GameObject go_model;

	private SkinnedMeshRenderer mr_model;

	private GameObject weaponOutline;

	private PlayerWeapon weapon;

	private bool wasEnabled;

	private bool wasZooming;

	private bool shootingWasEnabled;

	private void OnEnable()
	{
		EvtBase<EvtDelegate>.Register("disableAimView", DisableAimView);
		EvtBase<EvtDelegate>.Register("enableAimView", EnableAimView);
	}

	private void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("disableAimView", DisableAimView);
		EvtBase<EvtDelegate>.Unregister("enableAimView", EnableAimView);
	}

	private void DisableAimView()
	{
		if (child != null)
		{
			MeshRenderer component = child.GetComponent<MeshRenderer>();
			if (component != null)
			{
				component.enabled = false;
			}
		}
	}

	private void EnableAimView()
	{
		if (child != null)
		{
			MeshRenderer component = child.GetComponent<MeshRenderer>();
			if (component != null)
			{
				component.enabled = true;
			}
		}
	}

	private void Start()
	{
		// Start needs a "Player_model" object whose parent holds the PlayerWeapon; the aim view
		// starts inactive.
		GameObject gameObject = GameObject.Find("Player_model");
		weapon = gameObject.transform.parent.GetComponent<PlayerWeapon>();
		go_model = weaponMesh;
		mr_model = go_model.GetComponent<SkinnedMeshRenderer>();
		if (go_model.transform.childCount > 0)
		{
			weaponOutline = go_model.transform.GetChild(0).gameObject;
		}
		child.SetActive(false);
	}

	private void Update()
	{
		bool activeSelf = go_model.activeSelf;
		bool isInZoomMode = weapon.IsInZoomMode;
		bool shootingEnabled = weapon.ShootingEnabled;
		// Enables only on the frame all three conditions become true together, and disables only
		// on the frame that follows one where all three were true.
		if (activeSelf && isInZoomMode && shootingEnabled && (!wasEnabled || !wasZooming || !shootingWasEnabled))
		{
			EnableAim();
		}
		else if (wasEnabled && wasZooming && shootingWasEnabled && (!activeSelf || !isInZoomMode || !shootingEnabled))
		{
			DisableAim();
		}
		// The stored values must be updated after the checks, because both branches compare the
		// current frame against the previous one.
		wasEnabled = activeSelf;
		wasZooming = isInZoomMode;
		shootingWasEnabled = shootingEnabled;
	}

	private void EnableAim()
	{
		mr_model.enabled = false;
		if ((bool)weaponOutline)
		{
			weaponOutline.SetActive(false);
		}
		else
		{
			// The outline may not have existed in Start, so the first child is looked up again
			// here.
			if (go_model.transform.childCount > 0)
			{
				weaponOutline = go_model.transform.GetChild(0).gameObject;
			}
			if ((bool)weaponOutline)
			{
				weaponOutline.SetActive(false);
			}
		}
		child.SetActive(true);
	}

	private void DisableAim()
	{
		mr_model.enabled = true;
		if ((bool)weaponOutline)
		{
			weaponOutline.SetActive(true);
		}
		else
		{
			if (go_model.transform.childCount > 0)
			{
				weaponOutline = go_model.transform.GetChild(0).gameObject;
			}
			if ((bool)weaponOutline)
			{
				weaponOutline.SetActive(true);
			}
		}
		child.SetActive(false);
	}
}
