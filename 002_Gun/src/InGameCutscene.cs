using UnityEngine;
using System.Collections.Generic;

public class InGameCutscene : MonoBehaviour
{
	public const string PAUSE_EVENT = "InGameCutscene.MoviePause";

	public string startEvent;
	public string stopEvent;
	public GameObject cutsceneCamera;
	public CameraPathAnimator cameraAnimator;

	private GameObject originalCamera;
	private List<Transform> disabledCameras;

	void Start()
	{
		EvtBase<EvtDelegate>.Register(startEvent, StartCutscene);
		EvtBase<EvtDelegate>.Register(stopEvent, StopCutscene);
		EvtBase<EvtDelegate>.Register(PAUSE_EVENT, PauseCutscene);
	}

	void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister(startEvent, StartCutscene);
		EvtBase<EvtDelegate>.Unregister(stopEvent, StopCutscene);
		EvtBase<EvtDelegate>.Unregister(PAUSE_EVENT, PauseCutscene);
	}

	void StartCutscene()
	{
		// Activate camera and camera path
		cameraAnimator.Play();
		cutsceneCamera.SetActive(true);

		// Hide HUD and disable navigation
		UIManager.Instance.HideHUD();
		// Kept true for the whole cutscene and reset in StopCutscene.
		CameraAnimations.anyIsPlaying = true;
		PlayerManager playerManagerRef = UnityHelpers.MonoSingleton<PlayerManager>.instance;
		PlayerWeapon playerWeaponRef = playerManagerRef.CameraControllerOwner.GetComponent<PlayerWeapon>();
		// Continuous fire would otherwise keep running under the cutscene camera.
		if (playerWeaponRef.ContinousShooting)
		{
			playerWeaponRef.ShootStop();
		}

		// disable all other cameras
		originalCamera = GameObject.Find("Camera - Main");
		// Disables every sibling of the main camera and records the ones that were already
		// inactive, so StopCutscene re-enables only the cameras this call turned off.
		EnableChildren(originalCamera.transform.parent.gameObject, false, disabledCameras = new List<Transform>());

		//tell it to the world
		Evt.Dispatch("OnCutsceneStart");
	}

	void StopCutscene()
	{
		// Deactivate camera and camera path
		cameraAnimator.Stop();
		cutsceneCamera.SetActive(false);

		CameraAnimations.anyIsPlaying = false;
		// Show HUD and enable navigation
		UIManager.Instance.ShowHUD();
		// Uses the list filled by StartCutscene; calling this before any start would fail because
		// originalCamera is still null.
		EnableChildren(originalCamera.transform.parent.gameObject, true, disabledCameras);
		Evt.Dispatch("EnableNavigation");
	}

	void PauseCutscene()
	{
		cameraAnimator.Stop();
	}
	
	void OnCutsceneEnded()
	{
		StopCutscene();
	}

	/// <summary>
	/// With enable false, inactive children are added to the list and all others are turned off.
	/// With enable true, every child not in the list is turned on.
	/// </summary>
	void EnableChildren(GameObject obj, bool enable, List<Transform> objectsAlreadyDisabled)
	{
		// Find all objects that are disabled and store this information for 'enable' call
		if (!enable && objectsAlreadyDisabled == null)
		{
			objectsAlreadyDisabled = new List<Transform>();
		}

		foreach (Transform child in obj.transform)
		{
			// Skip objects disabled before this cutscene
			if (!enable && !child.gameObject.activeSelf)
			{
				objectsAlreadyDisabled.Add(child);
			}
			else
			{
				// Skip objects with previous objectsAlreadyDisabled to skip
				if (enable && objectsAlreadyDisabled != null && objectsAlreadyDisabled.Contains(child))
				{
					continue;
				}
			}
			
			child.gameObject.SetActive(enable);
		}
	}
}
