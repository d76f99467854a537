/// <summary>
/// NotifyAnimFinished dispatches the ANIM_FINISHED event name through Evt, and the name can be
/// matched against Event.ANIM_FINISHED.
/// </summary>
public class AnimationNotifier : UnityEngine.MonoBehaviour
{
    public struct Event
    {
        public const string ANIM_FINISHED = "EventsCaller.ANIM_FINISHED";
    }

    public void NotifyAnimFinished()
    {
        Evt.Dispatch("EventsCaller.ANIM_FINISHED");
    }
}
