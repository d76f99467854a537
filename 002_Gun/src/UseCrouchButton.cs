/*
 * Toggles the player between standing and a crouch one unit lower by tweening its local position.
 * It also swaps the button sprites and dispatches crouch or stand events. Presses during a tween
 * are ignored, and RESET_PLAYER_STATE snaps the player back to standing.
 */
using UnityEngine;

public class UseCrouchButton : MonoBehaviour
{
    public struct Events
    {
        public const string PLAYER_IS_CROUCHING = "UseCrouchButton.PlayerIsCrouching";
        public const string PLAYER_IS_STANDING_UP = "UseCrouchButton.PlayerIsStandingUp";
        public const string RESET_PLAYER_STATE = "UseCrouchButton.ResetPlayerstate";
    }

    const float HIDING_TIME = 0.4f;
    const float CROUCH_DIFFERENCE_HEIGHT = 1f;

    [SerializeField]
    private Transform player;

    [SerializeField]
    private GameObject crouchingSprite;

    [SerializeField]
    private GameObject standingSprite;

    private bool isAnimating = false;
    private bool isCrouching = false;
    private Vector3 standingPosition;
    private Vector3 crouchingPosition;

    void Start()
    {
        standingPosition = player.gameObject.transform.localPosition;
        // Both positions are captured once at Start, from the local position at that moment.
        crouchingPosition = player.gameObject.transform.localPosition - Vector3.up * CROUCH_DIFFERENCE_HEIGHT;
        EvtBase<EvtDelegate>.Register(Events.RESET_PLAYER_STATE, ResetPlayerstate);
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister(Events.RESET_PLAYER_STATE, ResetPlayerstate);
    }

    private void Update()
    {
        // GetKey is true on every frame the key is held, and the isAnimating guard limits that to
        // one toggle per 0.4 s tween.
        if (Input.GetKey(KeyCode.N))
        {
            OnClick();
        }
    }

    public void OnClick()
    {
        // Stays set until the tween's completion callback runs.
        if (isAnimating)
        {
            return;
        }

        if (isCrouching)
        {
            LeanTween.moveLocal(player.gameObject, standingPosition, HIDING_TIME).setOnComplete(() =>
            {
                isAnimating = false;
            });

            standingSprite.SetActive(false);
            crouchingSprite.SetActive(true);

            // The event goes out as the move starts, not when it finishes.
            Evt.Dispatch(Events.PLAYER_IS_STANDING_UP);
        }
        else
        {
            LeanTween.moveLocal(player.gameObject, crouchingPosition, HIDING_TIME).setOnComplete(() =>
            {
                isAnimating = false;
            });

            standingSprite.SetActive(true);
            crouchingSprite.SetActive(false);

            Evt.Dispatch(Events.PLAYER_IS_CROUCHING);
        }

        // The state flips at once, so during the tween isCrouching describes the target pose.
        isCrouching = !isCrouching;
        isAnimating = true;
    }

    void ResetPlayerstate()
    {
        // Cancels any running tween and clears both flags directly; the sprites are left as they
        // are.
        LeanTween.cancel(player.gameObject);
        isCrouching = false;
        isAnimating = false;
        player.transform.localPosition = standingPosition;
    }
}
