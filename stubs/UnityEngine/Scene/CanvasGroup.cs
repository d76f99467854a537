// Stand-in for Unity's UnityEngine.CanvasGroup: alpha and input flags for a UI subtree, kept and reported.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
