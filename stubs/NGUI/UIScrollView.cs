// Stand-in for NGUI's UIScrollView: moves its panel's content (transform and clip offset together); momentum set
// by callers carries the content on, fading out; ResetPosition returns the content to where it started.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public enum DragEffect { None, Momentum, MomentumAndSpring }
    public delegate void OnDragNotification();

    public static List<UIScrollView> list = new List<UIScrollView>();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public Vector2 customMovement = new Vector2(1f, 0f);
    /// <summary>
    /// restrictWithinPanel and dragEffect are never read here, so the content is not held within
    /// the panel or sprung back as in NGUI's UIScrollView.
    /// </summary>
    public bool restrictWithinPanel = true;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;

    private Vector3 mMomentum = Vector3.zero;
    private bool mInit;
    private Vector3 mStartPosition;
    private Vector2 mStartOffset;
    private UIPanel mPanel;

    public Vector3 currentMomentum
    {
        get { return mMomentum; }
        set { mMomentum = value; }
    }

    public UIPanel panel
    {
        get { return mPanel != null ? mPanel : (mPanel = GetComponent<UIPanel>()); }
    }

    public bool canMoveHorizontally
    {
        get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
    }

    public bool canMoveVertically
    {
        get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
    }

    private void Init()
    {
        if (mInit) return;
        mInit = true;
        mStartPosition = transform.localPosition;
        mStartOffset = panel != null ? panel.clipOffset : Vector2.zero;
    }

    private void Awake()
    {
        Init();
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>
    /// NGUI's version instead places the content by its bounds and contentPivot, rather than by a
    /// stored start position.
    /// </summary>
    public void ResetPosition()
    {
        Init();
        mMomentum = Vector3.zero;
        transform.localPosition = mStartPosition;
        if (panel != null) panel.clipOffset = mStartOffset;
    }

    public virtual void MoveRelative(Vector3 relative)
    {
        Init();
        transform.localPosition += relative;
        if (panel == null) return;
        Vector2 co = panel.clipOffset;
        co.x -= relative.x;
        co.y -= relative.y;
        panel.clipOffset = co;
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
    }

    // Momentum is in world units; it fades by e^-9 a second and carries the content about 6.6 times its size in all.
    private void LateUpdate()
    {
        if (mMomentum == Vector3.zero) return;
        if (!canMoveHorizontally) mMomentum.x = 0f;
        if (!canMoveVertically) mMomentum.y = 0f;
        mMomentum.z = 0f;
        float fade = Mathf.Exp(-9f * Mathf.Min(Time.unscaledDeltaTime, 1f));
        MoveAbsolute(mMomentum * ((1f - fade) * 6.64f));
        mMomentum *= fade;
        if (onMomentumMove != null) onMomentumMove();
        if (mMomentum.magnitude < 0.0001f)
        {
            mMomentum = Vector3.zero;
            if (onStoppedMoving != null) onStoppedMoving();
        }
    }
}
