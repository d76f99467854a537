/*
 * Shows a decoration prefab together with two cloned cameras that render only the enemy layer, and
 * switches it on and off each time the "ToggleEnemyDecoration" event fires. Turning it on starts
 * the Show coroutine, which loads the prefab from an asset bundle, clones the main and outline
 * cameras under their originals and attaches the decoration to the main camera. Turning it off
 * sets the Hide trigger on the decoration's animator and tears everything down one second later
 * through DestroyDelay. The visible flag, showRoutine and pendingDestroy are shared by these
 * paths, and DestroyDecoration is the single teardown they all end in.
 */
using System.Collections;
using AssetBundles;
using UnityEngine;

public class EnemyDecorationController : MonoBehaviour
{
	const float destroyDelay = 1f;

	public LayerMask enemy;
	public string enemyDecorationPrefab;
	public Camera mainCamera;
	public Camera outlineCamera;

	public float enemyCameraDepth;
	public float enemyCameraFar;

	int hideAnimHash;
	bool visible;
	Coroutine showRoutine;
	Coroutine pendingDestroy;

	Camera enemyCamera;
	Camera enemyCameraOutline;
	EnemyDecoration decoration;

	void Start()
	{
		EvtBase<EvtDelegate<string, string>>.Register("ToggleEnemyDecoration", OnShowEnemyDecoration);
        EvtBase<EvtDelegate>.Register("ChallengeStarted", OnMissionStarted);
        hideAnimHash = Animator.StringToHash("Hide");
	}

	void OnDestroy()
	{
		EvtBase<EvtDelegate<string, string>>.Unregister("ToggleEnemyDecoration", OnShowEnemyDecoration);
        EvtBase<EvtDelegate>.Unregister("ChallengeStarted", OnMissionStarted);
	}

	void OnShowEnemyDecoration(string header, string dsc)
	{
		if(visible)
		{
			visible = false;
			Hide();
		}
		else
		{
			visible = true;
			// Showing again while a delayed teardown is waiting removes the old decoration and
			// cameras at once, so the new Show does not reuse fields still holding them.
			if (pendingDestroy != null)
			{
				StopCoroutine(pendingDestroy);
				pendingDestroy = null;
				DestroyDecoration();
			}
			showRoutine = StartCoroutine(Show(header, dsc));
		}
	}

    void OnMissionStarted()
    {
        // Here the teardown is immediate, with no Hide animation or delay.
        if (visible)
        {
            visible = false;
            DestroyDecoration();
        }
    }

	void Hide()
	{
		if(decoration != null)
		{
			Animator animator = decoration.GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger(hideAnimHash);
			}
			else
			{
				DDebug.LogError("There is no animator attached - trigger could not heve been set");
			}
		}

		// Scheduled even without a decoration or animator, so the cloned cameras are still removed
		// after destroyDelay.
		pendingDestroy = StartCoroutine(DestroyDelay());
	}

    void DestroyDecoration()
    {
        // Stops a Show still loading the asset; fields that were never set are skipped.
        if (showRoutine != null)
        {
            StopCoroutine(showRoutine);
            showRoutine = null;
        }
        if (decoration != null) Destroy(decoration.gameObject);
        if (enemyCamera != null) Destroy(enemyCamera.gameObject);
        if (enemyCameraOutline != null) Destroy(enemyCameraOutline.gameObject);
    }

	IEnumerator DestroyDelay()
	{
		yield return new WaitForSeconds(destroyDelay);

		// Cleared first, so a later toggle does not try to stop a coroutine that has already
		// finished.
		pendingDestroy = null;

		DestroyDecoration();
	}

	IEnumerator Show(string header, string description)
	{
		AssetBundleLoadAssetOperation operation = AssetBundles.AssetBundleManager.LoadAssetAsync("resources", enemyDecorationPrefab, typeof(GameObject));

		// Checked once per frame until the asset bundle load completes.
		while (!operation.IsDone())
		{
			yield return null;
		}

		enemyCamera = (Instantiate(mainCamera.gameObject, mainCamera.transform.position, mainCamera.transform.rotation) as GameObject).GetComponent<Camera>();
		// Unity warns when more than one AudioListener is active.
		Destroy(enemyCamera.GetComponent<AudioListener>());
		enemyCamera.transform.parent = mainCamera.transform;

		enemyCameraOutline = (Instantiate(outlineCamera.gameObject, outlineCamera.transform.position, outlineCamera.transform.rotation) as GameObject).GetComponent<Camera>();
		enemyCameraOutline.transform.parent = outlineCamera.transform;

		enemyCamera.cullingMask = enemyCameraOutline.cullingMask = enemy;

		enemyCamera.depth = enemyCameraDepth;
		// The outline clone stays at about enemyCameraDepth, and enemyCamera is later raised by
		// one. For example, 5 gives roughly 5 and 6, so the outline draws first.
		enemyCameraOutline.depth = enemyCamera.depth - Mathf.Epsilon;

		enemyCamera.farClipPlane = enemyCameraOutline.farClipPlane = enemyCameraFar;

		// Nothing is cleared, so the enemy layer is drawn over the image that earlier cameras
		// produced.
		enemyCamera.clearFlags = CameraClearFlags.Nothing;

		enemyCamera.depth += 1f;

		// This changes the original outline camera, not its clone.
		outlineCamera.clearFlags = CameraClearFlags.Depth;

		GameObject go = Instantiate(operation.GetAsset<GameObject>());
		decoration = go.GetComponent<EnemyDecoration>();

		// At the camera's local origin, the decoration follows the view.
		decoration.transform.parent = mainCamera.transform;
		decoration.transform.localPosition = Vector3.zero;
		decoration.transform.localRotation = Quaternion.identity;
	}
}
