/*
 * Shows one task card's state through its Animator and tells listeners once when its intro
 * animation ends. SetState records the state for GetState and sets the Completed and Claimed
 * bools. The three finish handlers all go through TriggerIntroEvent, which invokes
 * OnIntroAnimComplete and then clears every subscriber, so each subscription fires at most once.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;


public class DailyTasksScreenCard : MonoBehaviour
{
    #region New design

    public enum State
    {
        active,
        completed,
        claimed
    }
    
    public GameObject inProgressPanel;
    public GameObject completedPanel;
    public GameObject claimedPanel;
    
    public UILabel taskName;
    public UISprite[] rewardIcons;
    public UILabel[] rewardAmountLabels;
    public UISprite progressBar;
    public AudioSource impactSound;
    
    public UIButtonDelegate goButton;
    public UIButtonDelegate claimButton;
    public UIButtonDelegate changeTaskButton;

    public event Action OnIntroAnimComplete;
    private const float minAnimSpeed = 0.8f;
    private const float maxAnimSpeed = 1.5f;
    private readonly int completedAnimHash = Animator.StringToHash("Completed");
    private readonly int claimedAnimHash = Animator.StringToHash("Claimed");
    private readonly int speedAnimHash = Animator.StringToHash("Speed");
    private Animator animator;
    private State _state;
    
    public void SetState(State state)
    {
        _state = state;
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        // Picks a new random speed between 0.8 and 1.5 on each call.
        animator.SetFloat(speedAnimHash, Random.Range(minAnimSpeed, maxAnimSpeed));
        // Completed is true for both completed and claimed; Claimed is true only for claimed.
        animator.SetBool(completedAnimHash, state == State.claimed || state == State.completed);
        animator.SetBool(claimedAnimHash, state == State.claimed);
    }

    public void PlayImpactSoundAnimEvent()
    {
        // Pitch varies between 0.8 and 1.2 on each play.
        impactSound.pitch = Random.Range(minAnimSpeed, 1.2f);
        impactSound.Play();
    }

    public State GetState()
    {
        return _state;
    }
    
    private void Evt_ActiveAnimFinished()
    {
        TriggerIntroEvent();
    }

    private void Evt_CompletedFinished()
    {
        TriggerIntroEvent();
    }

    private void Evt_ClaimedAnimFinished()
    {
        TriggerIntroEvent();
    }

    private void TriggerIntroEvent()
    {
        if (OnIntroAnimComplete != null)
        {
            OnIntroAnimComplete();
            OnIntroAnimComplete = null;
        }
    }

    #endregion
}
