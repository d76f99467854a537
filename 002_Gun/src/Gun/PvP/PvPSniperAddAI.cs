/*
 * Lets a UI button add AI players to the match at once, and then removes the button.
 */
namespace Gun.PvP
{
    using UnityEngine;
    using UnityEngine.UI;

    public class PvPSniperAddAI : MonoBehaviour
    {
        private Button _btn;

        // Use this for initialization
        void Start()
        {
            _btn = GetComponent<Button>();
            _btn.onClick.AddListener(AddAI);
        }

        void AddAI()
        {
            // StopCoroutine by name stops only coroutines started with that same string on the
            // manager.
            PhotonMultiplayerManager.Instance.StopCoroutine("DelayedAddAI");
            PhotonMultiplayerManager.Instance.AddAI();

            Destroy(gameObject);
        }
    }
}
