/*
 * Displays rank, experience text and a progress bar after a mission, and animates an experience
 * gain. InitializeView sets the static state. AnimateNoRankUp and AnimateRankUp each dispatch an
 * "AddedExp" event and then run two coroutines side by side. One moves the bar by 0.01 every 0.05
 * s while flashing its color; the other counts the label up by one every 0.05 s. For a rank up the
 * bar fills to 1, and onAnimated fires once the label reaches afterExp.
 */
using System;
using System.Collections;
using UnityEngine;

public class MissionSuccessExperienceView : MonoBehaviour
{
    [SerializeField] UIProgressBar _ProgressBar;
    [SerializeField] UILabel _RankNameAndNumber;

    [SerializeField] UILabel _ExpBeforeSlashAfter;

    private const string RANK_LOCALIZATION_KEY = "level";

    public void InitializeView(int currentRank, int currentXp, int nextRankXp, float progressBarValue)
    {
        // Shows the rank one-based: currentRank 0 appears as the localized word followed by 1.
        _RankNameAndNumber.text = Localization.Get(RANK_LOCALIZATION_KEY) + " " + (currentRank + 1);
        _ExpBeforeSlashAfter.text = currentXp + " / " + nextRankXp;
        _ProgressBar.value = progressBarValue;
    }

    public void AnimateNoRankUp(int addedXp, float progressBarFrom, float progressBarTo, int beforeExp, int afterExp, int nextRankExp)
    {
        // Uses Unity's overloaded null check, so a destroyed view starts no animation.
        if (this != null)
        {
            AnimateExp(addedXp);
            StartCoroutine(AnimateProgressBarCor(animateFrom: progressBarFrom, animateTo: progressBarTo));
            StartCoroutine(AnimateExperienceLabel(beforeExp, afterExp, nextRankExp));
        }
    }

    public void AnimateRankUp(int addedXp, float progressBarFrom, int beforeExp, int afterExp, int nextRankExp, Action onAnimated)
    {
        if (this != null)
        {
            AnimateExp(addedXp);
            StartCoroutine(AnimateProgressBarCor(progressBarFrom, 1f));
            StartCoroutine(AnimateExperienceLabel(beforeExp, afterExp, nextRankExp, onAnimated));
        }
    }

    public void AnimateExp(float addedXp)
    {
        Evt<float, float, float, float>.Dispatch("AddedExp", 0f, addedXp, 0.6f, 0.04f);
    }

    IEnumerator AnimateExperienceLabel(int beforeExp, int afterExp, int nextRankExp, Action onAnimated = null)
    {
        // Counting is inclusive: 10 to 13 shows 10, 11, 12 and 13 over about 0.2 s. If beforeExp
        // already exceeds afterExp, the loop is skipped and only onAnimated is called.
        while (beforeExp <= afterExp)
        {
            _ExpBeforeSlashAfter.text = beforeExp + " / " + nextRankExp;
            beforeExp++;
            yield return new WaitForSeconds(0.05f);
        }

        if (onAnimated != null)
        {
            onAnimated();
        }
    }

    IEnumerator AnimateProgressBarCor(float animateFrom, float animateTo)
    {
        var originalColorTemp = _ProgressBar.foregroundWidget.color;
        var blickColor = new Color(0.05f, 0.05f, 0.05f);
        float animateProgressBarFrom = animateFrom;
        // Each step brightens the bar by 0.05 per color channel; for example, 0.2 to 0.5 takes
        // about 31 steps, roughly 1.5 s. After a 0.5 s pause, the brightening is undone one step
        // per fixed update until the color matches the original again, for at most about 100
        // steps.
        while (animateProgressBarFrom <= animateTo)
        {
            _ProgressBar.foregroundWidget.color = _ProgressBar.foregroundWidget.color + blickColor;
            _ProgressBar.value = animateProgressBarFrom;
            animateProgressBarFrom += 0.01f;

            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.5f);

        var value = 1f;
        while(value > 0f)
        {
            if (_ProgressBar.foregroundWidget.color != originalColorTemp)
            {
                _ProgressBar.foregroundWidget.color = _ProgressBar.foregroundWidget.color - blickColor;
            }
			else
			{
				break;
			}
            yield return new WaitForFixedUpdate();
            value -= 0.01f;
        }
    }
}
