/*
 * Drives a single on-screen tutorial prompt. Show activates a blocker layer and sizes and places a
 * clickable highlight over a target's BoxCollider or RectTransform. It then positions a speech
 * bubble next to the highlight and can cut a hole in a fade overlay at the target's screen
 * rectangle. The click handlers on the highlight and the blocker are replaced on every Show, so
 * only the latest call's callback runs. One instance is shared through the static Instance, which
 * Awake sets and OnDestroy clears.
 */
using UnityEngine;
using UnityHelpers;
using Action = System.Action;
using System;

public class MenuTutorialStep : MonoBehaviour {
	/// <summary>
	/// Bit flags, so values combine with |; for example addFade | dontBlock is 3 and both checks in
	/// Show pass.
	/// </summary>
	[Flags]
	public enum ExtraParams {
		addFade = 1 << 0,
		dontBlock = 1 << 1,
		ParticlesAtMenu = 1 << 2,
	}

	[SerializeField]
	FadeWithRectHole fade;
	[SerializeField]
	GameObject blocker;
	[SerializeField]
	BoxCollider _ClickerCollider;
	[SerializeField]
	UIWidget clickerWidget;
	[SerializeField]
	MenuSpeechBubble _SpeechBubble;

	[SerializeField]
	Camera _NGUICamera;

	/// <summary>
	/// World-space corners of the screen, filled once by CalculateScreenPosition and read by
	/// FitHorizontallyWithinScreen.
	/// </summary>
	Vector3 screenTopRight;
	Vector3 screenBottomLeft;
	bool screenPositionsCalculated;

	static MenuTutorialStep instance;
	/// <summary>
	/// Returns the cached instance; otherwise looks up a scene object named MenuTutorialStep and
	/// caches its component, and logs an error and returns null when neither exists.
	/// </summary>
	public static MenuTutorialStep Instance {
		get {
			if (instance != null) {
				return instance;
			}
			GameObject go = GameObject.Find("MenuTutorialStep");
			if (go != null) {
				instance = go.GetComponent<MenuTutorialStep>();
				return instance;
			}
			DDebug.LogError("No MenuTutorialStep instance available");
			return null;
		}
	}

	/// <summary>
	/// Registers this component as the shared instance so no lookup by name is needed, and computes
	/// the screen corners once.
	/// </summary>
	void Awake() {
		instance = this;
		screenBottomLeft = Vector3.zero;
		CalculateScreenPosition();
	}

	/// <summary>
	/// Clears the static reference so Instance does not hand out a destroyed component.
	/// </summary>
	public void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Projects a world position to screen pixels through the NGUI camera.
	/// </summary>
	private Vector3 WorldToScreenPoint(Vector3 position){
		Vector3 scale = transform.localScale;
		for(Transform parentTransform = transform.parent; parentTransform != null; parentTransform = parentTransform.parent){
			scale.x *= parentTransform.localScale.x;
			scale.y *= parentTransform.localScale.y;
			scale.z *= parentTransform.localScale.z;
		}
		
		return _NGUICamera.WorldToScreenPoint(position);
	}
	
	/// <summary>
	/// SetMinMax overwrites the centre taken from the projected centre, so the result spans the
	/// projected min and max corners.
	/// </summary>
	private Bounds BoundsToScreenCoords(Bounds bounds){
		Vector3 center = WorldToScreenPoint(bounds.center);
		Bounds resultBound = new Bounds(center, Vector3.zero);
        resultBound.SetMinMax(WorldToScreenPoint(bounds.min), WorldToScreenPoint(bounds.max));
        return resultBound;
    }
	
	/// <summary>
	/// The flag means the corners are computed only on the first call; they map screen pixels (0,0)
	/// and (Screen.width, Screen.height) to world space at depth 0.
	/// </summary>
	private void CalculateScreenPosition(){
		if(!screenPositionsCalculated){
			Vector3 scale = transform.localScale;
			for(Transform parentTransform = transform.parent; parentTransform != null; parentTransform = parentTransform.parent){
				scale.x *= parentTransform.localScale.x;
				scale.y *= parentTransform.localScale.y;
				scale.z *= parentTransform.localScale.z;
			}
			
			screenBottomLeft = _NGUICamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
			screenTopRight = _NGUICamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
			
			screenPositionsCalculated = true;
		}
	}

	/// <summary>
	/// Deactivates each direct child but leaves this object itself active; Show reactivates the
	/// pieces it needs.
	/// </summary>
	public void Hide() {
		_SpeechBubble.Hide();

		foreach(Transform t in gameObject.transform) {
			t.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Activates only the blocker, with no bubble or highlight.
	/// </summary>
	public void ShowBlocker() {
		gameObject.SetActive(true);
		blocker.SetActive(true);
	}

	/// <summary>
	/// A forcePosition equal to the zero vector is treated as not set, so the position is then
	/// taken from the target.
	/// </summary>
	public void Show(string label, GameObject target, MenuSpeechBubble.BubblePointerDirection alignment, Vector2 offset,
	ExtraParams extraParams = 0, Vector3 forcePosition = default(Vector3), Action onClickAction = null) {
		gameObject.SetActive(true);
		if((extraParams & ExtraParams.dontBlock) != 0) {
			blocker.SetActive(false);
		} else {
			blocker.SetActive(true);
		}
		fade.gameObject.SetActive(false);
		clickerWidget.gameObject.SetActive(true);
		bool useForcePosition = forcePosition != default(Vector3);

		Bounds objectBounds;

		// A BoxCollider on the target or its children takes priority; the RectTransform path is
		// used only when none is found.
		BoxCollider objectCollider = target.GetComponentOnSelfOrInChilds<BoxCollider>();
		_ClickerCollider.gameObject.SetActive(true);
		
		// if no box collider found on target, use rect transform as center and dimentions instead
		if(objectCollider) {
			// Size is the collider size times its parent's local scale, truncated to int: a 200x80
			// collider under a parent scaled 1.5 gives a 300x120 widget.
			Vector3 localScale = objectCollider.transform.parent.localScale;
			clickerWidget.SetDimensions((int) (localScale.x * objectCollider.size.x),
			                            (int) (localScale.y * objectCollider.size.y));
			// Without a forced position the clicker goes to the collider centre: its local
			// position plus the centre scaled by the parent scale, transformed to world space by
			// the parent.
			if (useForcePosition)
				_ClickerCollider.transform.position = forcePosition;
			else					     
				_ClickerCollider.transform.position = objectCollider.transform.parent.TransformPoint(objectCollider.transform.localPosition +
					new Vector3(objectCollider.center.x * localScale.x, objectCollider.center.y * localScale.y, objectCollider.center.z * localScale.z));
			// World-space bounds of the collider, projected to screen later if a fade is
			// requested.
			objectBounds = objectCollider.bounds;
		} else {
			// GetComponentInChildren also checks the target itself; the rect size is used
			// unscaled, while its centre offset is scaled by the parent scale.
			RectTransform rect = target.GetComponentInChildren<RectTransform>();
			Vector3 bounds = new Vector3(rect.rect.width, rect.rect.height, 0);
			Vector3 localScale = rect.transform.parent.localScale;
			clickerWidget.SetDimensions((int) bounds.x, (int) bounds.y);
			if (useForcePosition)
				_ClickerCollider.transform.position = forcePosition;
			else
				_ClickerCollider.transform.position = rect.transform.parent.TransformPoint(rect.transform.localPosition +
					new Vector3(rect.rect.center.x * localScale.x, rect.rect.center.y * localScale.y, 0));
			// Uses the clicker collider's bounds after it has been moved onto the target.
			objectBounds = _ClickerCollider.bounds;
		}

		// Assignment replaces any handler from an earlier Show; a click hides the highlight and
		// the bubble before running the caller's action.
		_ClickerCollider.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = () => {
			clickerWidget.gameObject.SetActive(false);
			_SpeechBubble.Hide();
			if (onClickAction != null) {
				onClickAction();
			}
		};

		// The bubble is anchored at the clicker position shifted by offset in x and y, with z
		// kept.
		Vector3 setPos = !useForcePosition ? _ClickerCollider.transform.position : forcePosition;
		setPos.x += offset.x;
		setPos.y += offset.y;
		_SpeechBubble.transform.position = setPos;
		_SpeechBubble.Show(label, alignment);

		// Clicks that land on the blocker replay the bubble animation.
		blocker.SafeComponent<UIButtonDelegate>().onClickHandler = () => {
			_SpeechBubble.ShowAnim();
		};

		// The fade receives the target bounds in screen pixels, projected through the NGUI camera.
		if ((extraParams & ExtraParams.addFade) != 0) {
			fade.gameObject.SetActive(true);
			objectBounds = BoundsToScreenCoords(objectBounds);
	        fade.Show(objectBounds);
    	}
	}

	/// <summary>
	/// Clamps only x so a box of half-width extents.x keeps edgeSpace from the screen edges; with
	/// right edge 1, x 0.95, extents 0.2 and edgeSpace 0.1, x becomes 0.7. The screen corners must
	/// be computed first.
	/// </summary>
	private Vector3 FitHorizontallyWithinScreen(Vector3 objectPos, Bounds objectBounds, float edgeSpace = 0.1f) {
		// fit horizontally within the screen space
		if (objectPos.x + objectBounds.extents.x + edgeSpace > screenTopRight.x) {
			objectPos.x = screenTopRight.x - objectBounds.extents.x - edgeSpace;
		} else if (objectPos.x - objectBounds.extents.x - edgeSpace < screenBottomLeft.x) {
			objectPos.x = screenBottomLeft.x + objectBounds.extents.x + edgeSpace;
		}	

		return objectPos;
	}
	
	/// <summary>
	/// Returns world bounds enclosing the four world corners of every UIWidget under trans,
	/// inactive ones included. It gives a zero-size box at trans when there are none, and one at
	/// the origin when trans is null.
	/// </summary>
	private Bounds CalculateAbsoluteWidgetBounds(Transform trans){
		if (trans != null)
		{
			UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(true);

			if (widgets.Length == 0)
				return new Bounds(trans.position, Vector3.zero);

			// Starts at the opposite extremes so the first corner sets both min and max.
			Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			for (int i = 0, imax = widgets.Length; i < imax; ++i)
			{
				UIWidget w = widgets[i];

				Vector3[] corners = w.worldCorners;

				for (int b = 0; b < 4; ++b)
				{
					vMax = Vector3.Max(corners[b], vMax);
					vMin = Vector3.Min(corners[b], vMin);
				}
			}
			Bounds bounds = new Bounds(vMin, Vector3.zero);
			bounds.Encapsulate(vMax);
			return bounds;
		} else {
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}

}
