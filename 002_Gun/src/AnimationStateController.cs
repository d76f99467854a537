/*
 * Drives a legacy Animation component from a six-part string state (direction, moving, posture,
 * action, weapon, kind) plus a variant index. Awake swaps the assigned state set for a runtime
 * clone. Every lookup goes through GetClip or GetClips, which query the set and register each
 * returned clip on the Animation component under its own name, so the anim[name] indexer can find
 * it. Update compares the public state fields with the values it saw last frame and crossfades to
 * the matching clip on any change. The speed and length helpers adjust the AnimationState of a
 * resolved clip, Play and Stop layer an AnimationMix over chosen bones, and Pause and Resume nest
 * by counting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

[RequireComponent(typeof(Animation))]
public class AnimationStateController : MonoBehaviour {
    /// <summary>
    /// Equals the default animTime of SetCurrentAnim.
    /// </summary>
    public readonly static float defaultAnimSwitchTime = 0.3f;

    /// <summary>
    /// Awake replaces this with a runtime clone, and every clip lookup goes through it.
    /// </summary>
    public AnimationStateSet stateSet;
    /// <summary>
    /// This is the target state that Update reads. Writing any of these fields makes the next
    /// Update crossfade to the matching clip.
    /// </summary>
    public int stateVariant;
    public string stateDirection = " ";
    public string stateMoving = " ";
    public string statePosture = " ";
    public string stateAction = " ";
    public string stateWeapon = " ";
    public string stateKind = " ";

    /// <summary>
    /// The last state that Update or UpdateStates recorded, which SetCurrentAnim uses to find the
    /// fading-out clip. These start with the same single-space values as the state fields, so the
    /// first Update crossfades only if the inspector set different values.
    /// </summary>
    private int previousVariant;
    private string previousDirection = " ";
    private string previousMoving = " ";
    private string previousPosture = " ";
    private string previousAction = " ";
    private string previousWeapon = " ";
    private string previousKind = " ";

    private Animation anim;
    
    /// <summary>
    /// Counts the Pause calls that no Resume has matched yet.
    /// </summary>
    private int pause = 0;

    void Awake() {

        // Without a set, anim is never fetched here and Update logs an error every frame.
        if(stateSet == null) {
            DDebug.LogError("stateSet is null " + this, LogTags.defaultTag);
            return;
        }

        // cloning the AnimationStateSet gives us a chance to reuse some of it's stuff in runtime.
        stateSet = stateSet.Clone();
        stateSet.InitRuntime();

        anim = gameObject.SafeComponent<Animation>();
    }

    void OnDestroy() {
        // The set is destroyed only when its isClone flag is set, so a set without that flag is
        // not destroyed here.
        if(stateSet != null && stateSet.isClone) {
            stateSet.Destroy();
            stateSet = null;
        }
    }

    /// <summary>
    /// Returns null when no clip matches the current state. A clip that is found also gets
    /// registered on the Animation component.
    /// </summary>
    public string CurrentClipName(bool strictMatch = false) {
        var clip = CurrentClip(strictMatch);
        return (clip == null) ? null : clip.name;
    }

    public string GetClipName(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        var clip = GetClip(direction, moving, posture, action, weapon, kind, variant, strictMatch);
        return (clip == null) ? null : clip.name;
    }

    /// <summary>
    /// The names come out in the same order in which GetClips returns the clips.
    /// </summary>
    public string[] GetClipNames(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        var clips = GetClips(direction, moving, posture, action, weapon, kind, variant, strictMatch);
        var names = new string[clips.Count];
        var i = 0;
        foreach(AnimationClip clip in clips) {
            names[i++] = clip.name;
        }

        return names;
    }

    private AnimationClip CurrentClip(bool strictMatch = false) {
        return GetClip(stateDirection, stateMoving, statePosture, stateAction, stateWeapon, stateKind, stateVariant, strictMatch);
    }

    /// <summary>
    /// The six parts go to the set as an array in the order direction, moving, posture, action,
    /// weapon, kind, and the set's matching, including strictMatch, picks the clip. A found clip is
    /// added to the Animation component under its own name if missing, which is what lets the other
    /// methods' anim[name] lookups succeed. If the Animation component is missing, this returns
    /// null even though the set had a clip.
    /// </summary>
    private AnimationClip GetClip(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        if(stateSet == null) {
            DDebug.LogError("StateSet is null!", LogTags.defaultTag);
            return null;
        }
        var clip = stateSet.GetState(new string[] { direction, moving, posture, action, weapon, kind }, variant, strictMatch);
        if(clip != null) {
            if(anim == null) {
                DDebug.LogError("Anim is null!", LogTags.defaultTag);
                return null;
            }
            if(anim.GetClip(clip.name) == null) {
                anim.AddClip(clip, clip.name);
            }
        } else {
            DDebug.LogWarning("Can't get clip for state: direction=" + direction + ", moving=" + moving + ", posture=" + posture + ", action=" + action + ", weapon=" + weapon + ", kind=" + kind + ", strictMatch=" + strictMatch, LogTags.defaultTag);
        }
        return clip;
    }

    /// <summary>
    /// Registers every non-null clip that the set returns for the state, in the same way as
    /// GetClip. When nothing matches, it logs a warning and returns the empty list.
    /// </summary>
    private List<AnimationClip>GetClips(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        var clips = stateSet.GetStates(new string[] { direction, moving, posture, action, weapon, kind }, variant, strictMatch);
        if(clips.Count > 0) {
            foreach(var clip in clips) {
                if(clip != null && anim.GetClip(clip.name) == null) {
                    anim.AddClip(clip, clip.name);
                }
            }
        } else {
            DDebug.LogWarning("Can't get any clip for state: direction=" + direction + ", moving=" + moving + ", posture=" + posture + ", action=" + action + ", weapon=" + weapon + ", kind=" + kind + ", strictMatch=" + strictMatch, LogTags.defaultTag);
        }
        return clips;
    }

    public void UnloadAnimationsExceptWeapons(params string[] weapons) {
        stateSet.UnloadAnimationsExcept(weapons);
    }

    // This method works for current animation
    public float GetCurrentLength() {
        // The effective playing time is the clip length divided by speed, so a 2 s clip at speed
        // 0.5 lasts 4 s. A speed of zero gives 0 instead of dividing by zero, and a missing state
        // also gives 0.
        AnimationState as1 = anim[CurrentClipName()];
        if(as1 != null) {
            return as1.speed == 0 ? 0f : (as1.length / as1.speed);
        } else {
            return 0;
        }
    }

    // This method works for current animation
    public void SetCurrentLengthDefault() {
        AnimationState as1 = anim[CurrentClipName()];
        if(as1 != null) {
            as1.speed = 1.0f;
        }
    }

    // This method works for current animation
    public void SetCurrentLength(float length) {
        AnimationState as1 = anim[CurrentClipName()];
        if(as1 != null) {
            // The speed is chosen so that the clip lasts the requested time: a 2 s clip asked to
            // last 4 s gets speed 0.5. A length of 0 resets the speed to 1.
            as1.speed = length != 0 ? as1.length / length : 1;
        }
    }

    // This method works for current animation
    public void SetCurrentSpeed(float speed) {
        AnimationState as1 = anim[CurrentClipName()];
        if(as1 != null) {
            as1.speed = speed;
        }
    }

    // This method works for animation for given state
    public void SetStateLengthDefault(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        // Resolving the name also registers the clip, so the indexer can find its state.
        AnimationState as1 = anim[GetClipName(direction, moving, posture, action, weapon, kind, variant, strictMatch)];
        if(as1 != null) {
            as1.speed = 1.0f;
        }
    }

    // This method works for animation for given state
    public void SetStateLength(float length, string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        AnimationState as1 = anim[GetClipName(direction, moving, posture, action, weapon, kind, variant, strictMatch)];
        if(as1 != null) {
            as1.speed = length != 0 ? as1.length / length : 1;
        }
    }

    /// <summary>
    /// This applies to every clip the set returns for the state, not only the single clip that
    /// GetClip picks.
    /// </summary>
    public void SetStatesLengthDefault(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        var clipNamesInCrossfade = GetClipNames(direction, moving, posture, action, weapon, kind, variant, strictMatch);
        foreach(var clipName in clipNamesInCrossfade) {
            AnimationState as1 = anim[clipName];
            if(as1 != null) {
                as1.speed = 1.0f;
            }
        }
    }

    public void SetStatesLength(float length, string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
        var clipNamesInCrossfade = GetClipNames(direction, moving, posture, action, weapon, kind, variant, strictMatch);
        foreach(var clipName in clipNamesInCrossfade) {
            AnimationState as1 = anim[clipName];
            as1.speed = length != 0 ? as1.length / length : 1;
        }
    }

    /// <summary>
    /// Crossfades to the clip for the current state fields over animTime seconds with
    /// PlayMode.StopAll, and does nothing if no clip matches. With rewindFadingOutAnimation, the
    /// previous state's clip is rewound now, and Delayed.Call is given animTime plus a callback
    /// that rewinds it by a name captured in a local. This relies on the previous fields still
    /// holding the old state, which is true when Update calls this method before copying them.
    /// </summary>
    public void SetCurrentAnim(float animTime = 0.3f, bool strictMatch = false, bool rewindCurrentAnimation = false, bool rewindFadingOutAnimation = false) {
        var clipNameInCrossfade = CurrentClipName(strictMatch);
        if(clipNameInCrossfade == null) {
            return;
        }

        if(rewindFadingOutAnimation) {
            var previousClip = GetClip(previousDirection, previousMoving, previousPosture, previousAction, previousWeapon, previousKind, previousVariant, strictMatch);
            if(previousClip != null) {
                anim.Rewind(previousClip.name);
                var fadingOutClipName = previousClip.name;
                Delayed.Call(animTime, () => RewindAnim(fadingOutClipName), gameObject);
            }
        }

        // Rewinding before the crossfade makes the new clip start from its beginning, even if it
        // was already playing.
        if(rewindCurrentAnimation) {
            anim.Rewind(clipNameInCrossfade);
        }

        anim.CrossFade(clipNameInCrossfade, animTime, PlayMode.StopAll);
    }

    public void RewindAnim(string clipName) {
        if(clipName != null) {
            anim.Rewind(clipName);
        }
    }

    /// <summary>
    /// Switches clips with no fade. If the target clip is already playing, all animations are
    /// stopped first, so the zero-length crossfade starts it over.
    /// </summary>
    public void SetCurrentAnimImmediately() {
        var clipNameInCrossfade = CurrentClipName();

        if(clipNameInCrossfade == null) {
            return;
        }

        if(anim.IsPlaying(clipNameInCrossfade)) {
            anim.Stop();
        }
        anim.CrossFade(clipNameInCrossfade, 0);
    }

    void Update() {

        if(stateSet == null) {
            DDebug.LogError("stateSet is null " + this, LogTags.defaultTag);
            return;
        }

        // Any change in the seven state values triggers a crossfade with default arguments. The
        // copy below runs after this, so SetCurrentAnim still sees the old state as previous.
        if(previousDirection != stateDirection ||
            previousMoving != stateMoving ||
            previousPosture != statePosture ||
            previousAction != stateAction ||
            previousWeapon != stateWeapon ||
            previousKind != stateKind ||
            previousVariant != stateVariant
        ) {
            SetCurrentAnim();
        }

        previousDirection = stateDirection;
        previousMoving = stateMoving;
        previousPosture = statePosture;
        previousAction = stateAction;
        previousWeapon = stateWeapon;
        previousKind = stateKind;
        previousVariant = stateVariant;
    }

    /// <summary>
    /// Marks the current state as already applied, so the next Update does not crossfade to it.
    /// </summary>
    public void UpdateStates() {
        previousDirection = stateDirection;
        previousMoving = stateMoving;
        previousPosture = statePosture;
        previousAction = stateAction;
        previousWeapon = stateWeapon;
        previousKind = stateKind;
        previousVariant = stateVariant;
    }

    /// <summary>
    /// Looks up the clip for the current state in the mix's own set and registers it. It then
    /// limits the clip to the transforms found at the mix's bone paths under this object, skipping
    /// paths that find nothing. The layer and weight come from the mix, and stopping the clip
    /// before the crossfade restarts it from the beginning.
    /// </summary>
    public void Play(AnimationMix mix) {
        if(mix) {
            var clip = mix.animationSet.GetState(stateVariant, new string[] { stateDirection, stateMoving, statePosture, stateAction, stateWeapon, stateKind });
            if(clip != null) {
                if(anim.GetClip(clip.name) == null) {
                    anim.AddClip(clip, clip.name);
                }
                var state = anim[clip.name];
                foreach(string bonePath in mix.bonesPaths) {
                    Transform part = transform.FindChild(bonePath);
                    if(part != null) {
                        state.AddMixingTransform(part, mix.recursive);
                    }
                }
                state.layer = mix.layer;
                state.weight = mix.weight;
                anim.Stop(clip.name);
                anim.CrossFade(clip.name);
            }
        }
    }

    /// <summary>
    /// The clip is resolved from the current state fields, so it matches the clip Play started only
    /// while those fields are unchanged.
    /// </summary>
    public void Stop(AnimationMix mix) {
        if(mix) {
            var clip = mix.animationSet.GetState(stateVariant, new string[] { stateDirection, stateMoving, statePosture, stateAction, stateWeapon, stateKind });
            if(clip != null) {
                anim.Stop(clip.name);
            }
        }
    }

    /// <summary>
    /// Calls nest: only the first call disables the Animation component, and it stays disabled
    /// until an equal number of Resume calls. For example, Pause, Pause, Resume leaves it disabled.
    /// If Awake has not set the component yet, it is fetched here.
    /// </summary>
    public void Pause() {
        pause++;

        if(pause == 1) {
            if(anim == null) {
                anim = gameObject.SafeComponent<Animation>();
            }
            anim.enabled = false;
        }
    }

    public void Resume() {
        pause--;

        if(pause == 0) {
            anim.enabled = true;
        }

    }
}
