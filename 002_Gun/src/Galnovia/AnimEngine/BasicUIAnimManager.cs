/*
 * Holds a serialized list of UI animations and drives them as a group, with some entries chained
 * to start when another finishes. Awake and AddAnimation hook each chained entry into its
 * predecessor's OnFinished, optionally delayed by a coroutine. Play starts only the entries
 * without a predecessor, and the chain starts the rest. Kill, Pause, Resume and IsPlaying apply to
 * all entries alike.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
namespace Galnovia.AnimEngine
{
    public class BasicUIAnimManager : MonoBehaviour, IUIAnimManager
    {
	[SerializeField]
	protected List<UIAnimationData> allAnimations;

	/// <summary>
	/// Cached entry count, refreshed at the start of every method that loops over the list.
	/// </summary>
	int length;

	public void Awake()
	{
		length = allAnimations.Count;

		int n;
		for (n = 0; n < length; ++n)
		{
			UIAnimationData currData = allAnimations[n];
			// Sets OnFinished on the playAfter animation, replacing any handler it already had,
			// for entries present at Awake; AddAnimation wires entries added later.
			if (currData.playAfter != null)
			{
				currData.playAfter.OnFinished = () => {
					if (currData.offset > 0.0f)
					{
						StartCoroutine(OffsetAnimation(currData.animation, currData.offset));
					} else {
						currData.animation.Play();
					}
				};
			}
		}
	}

	/// <summary>
	/// Runs on this component, so deactivating its GameObject drops any delayed starts still
	/// waiting.
	/// </summary>
	private IEnumerator OffsetAnimation(UIAnimation anim, float offset)
	{
		yield return new WaitForSeconds(offset);
		anim.Play();
	}

	virtual public void Play()
	{
		length = allAnimations.Count;

		for (int n = 0; n < length; ++n)
		{
			// Plays every entry at once, except those that chain off another animation.
			if (allAnimations[n].playAfter == null)
			{
				allAnimations[n].animation.Play();
			}
		}
	}

	virtual public void Kill()
	{
		length = allAnimations.Count;

		for (int n = 0; n < length; ++n)
		{
			allAnimations[n].animation.Kill();
		}
	}

	virtual public void Pause()
	{
		length = allAnimations.Count;

		for (int n = 0; n < length; ++n)
		{
			allAnimations[n].animation.Pause();
		}
	}

	virtual public void Resume()
	{
		length = allAnimations.Count;

		for (int n = 0; n < length; ++n)
		{
			allAnimations[n].animation.Resume();
		}
	}

	/// <summary>
	/// True if any entry is playing; an empty list gives false.
	/// </summary>
	virtual public bool IsPlaying()
	{
		length = allAnimations.Count;

		for (int n = 0; n < length; ++n)
		{
			if (allAnimations[n].animation.IsPlaying())
			{
				return true;
			}
		}

		return false;
	}

	public void AddAnimation(UIAnimation anim, UIAnimation playAfter = null, float offset = 0.0f)
	{
		if (anim == null)
		{
			return;
		}

		// Entries are keyed by their animation reference, so adding the same animation twice is
		// ignored, even with a different playAfter or offset.
		if (GetIndexOf(anim) > -1)
		{
			return;
		}

		UIAnimationData uiAnimData = new UIAnimationData();
		uiAnimData.animation = anim;
		uiAnimData.offset = offset;
		uiAnimData.playAfter = playAfter;

		allAnimations.Add(uiAnimData);

		if (playAfter != null)
		{
			playAfter.OnFinished = () => {
				if (uiAnimData.offset > 0.0f)
				{
					StartCoroutine(OffsetAnimation(uiAnimData.animation, uiAnimData.offset));
				} else {
					uiAnimData.animation.Play();
				}
			};
		}
	}

	public void RemoveAnimation(UIAnimation anim)
	{
		if (anim == null)
		{
			return;
		}

		int index = GetIndexOf(anim);

		if (index > -1)
		{
			// Removes only the list entry; an OnFinished handler already assigned on its playAfter
			// animation is left as it is.
			allAnimations.RemoveAt(index);
		}
	}

	private int GetIndexOf(UIAnimation anim)
	{
		length = allAnimations.Count;

		for (int n = 0; n < length; ++n)
		{
			if (allAnimations[n].animation == anim)
			{
				return n;
			}
		}

		return -1;
	}
    }
}
