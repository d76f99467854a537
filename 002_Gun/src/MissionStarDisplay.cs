/*
 * Shows up to three earned mission stars and animates gathered stars flying into a star box,
 * working against StarBonusManager's counters and ClockStarBonus's counter. Awake publishes
 * Instance, finds the UIRoot named "UI Root (3D)" to parent the flying copies, and subscribes to
 * the ENABLED event, which can switch the display off and cut running flights short. Start
 * launches AnimateStars. That coroutine spends StarBonusManager.StarsGathered one star at a time,
 * either flying a star once the bonus time has ended or waiting on the box and the timer. SetStars
 * separately decides which star sprites are visible from the mission's flags and its StarsAnimated
 * record.
 */
using System.Linq;
using UnityEngine;
using System.Collections;

public class MissionStarDisplay : MonoBehaviour
{
    public struct Events
    {
        public const string ENABLED = "MissionStarDisplay.ENABLED";
    }

    [SerializeField] BriefingPanel briefingPanel;
    [SerializeField] UISprite firstStar;
    [SerializeField] UISprite secondStar;
    [SerializeField] UISprite thirdStar;
    [SerializeField] Transform starBox;
    [SerializeField] ParticleSystem firstStarParticle;

    ChallengeMission missionPlayed;
    Transform _uiRoot;

    public static MissionStarDisplay Instance;

    private bool _breakStarAnim;

    private bool _isEnabled = true;

    void Awake()
    {
        Instance = this;

        var roots = FindObjectsOfType<UIRoot>();
        var uiRoot = roots.FirstOrDefault(x => x.name == "UI Root (3D)");
        if (uiRoot != null)
        {
            _uiRoot = uiRoot.transform;
        }
        _breakStarAnim = false;

        // The payload is a bool: false makes SetStars and MoveStarToBox do nothing and breaks any
        // flight loop in progress, and true restores both.
        EvtBase<EvtDelegate<bool>>.Register(Events.ENABLED, OnEnabledByEvent);
    }



    public void OnDestroy()
    {
        EvtBase<EvtDelegate<bool>>.Unregister(Events.ENABLED, OnEnabledByEvent);
    }

    void OnEnabledByEvent(bool value)
    {
        _isEnabled = value;
        _breakStarAnim = !value;
    }

    void Start()
    {
        CheckStarsToAnimate();
        
        // Refreshes the counter at start; each flight that lands refreshes it again.
        ClockStarBonus.Instance.UpdateStarCounter();
    }

    public void CheckStarsToAnimate()
    {
        StartCoroutine(AnimateStars());
    }

    /// <summary>
    /// Returns true only when nothing was recorded for the mission yet (StarsAnimated is 0) and at
    /// least one star is earned; if the display is disabled or on every other path, it returns
    /// false.
    /// </summary>
    public bool SetStars(ChallengeMission mission)
    {
        if (!_isEnabled)
        {
            return false;
        }

        missionPlayed = mission;

        // Counts one star per flag, giving 0 to 3; for example, complete and health without
        // headshots gives 2.
        int starsEarned = 0;

        if (mission.HasStarComplete)
        {
            starsEarned++;
        }
        if (mission.HasStarHeadshots)
        {
            starsEarned++;
        }
        if (mission.HasStarHealth)
        {
            starsEarned++;
        }

        // StarsAnimated of 0 means nothing is recorded for this mission yet. The sprites are set
        // to match the count and the count is stored, except that zero stars stores nothing.
        if (mission.StarsAnimated == 0)
        {
            if (starsEarned <= 0)
            {
                firstStar.gameObject.SetActive(false);
                secondStar.gameObject.SetActive(false);
                thirdStar.gameObject.SetActive(false);
                return false;
            }
            
            if (starsEarned == 1)
            {
                firstStar.gameObject.SetActive(true);
                secondStar.gameObject.SetActive(false);
                thirdStar.gameObject.SetActive(false);
                mission.StarsAnimated = starsEarned;
                return true;
            }
            
            if (starsEarned == 2)
            {
                firstStar.gameObject.SetActive(true);
                secondStar.gameObject.SetActive(true);
                thirdStar.gameObject.SetActive(false);
                mission.StarsAnimated = starsEarned;
                return true;
            }
            firstStar.gameObject.SetActive(true);
            secondStar.gameObject.SetActive(true);
            thirdStar.gameObject.SetActive(true);
            mission.StarsAnimated = starsEarned;
            return true;
        }
        else
        {
            // When a stored count below 3 differs from the new count, this branch mostly updates
            // StarsAnimated and leaves the sprites as they are; going from 1 to 2 also hides the
            // third star. For example, stored 1 with 3 earned stores 3 and touches no sprite, and
            // stored 1 with 0 earned changes nothing.
            if (mission.StarsAnimated < 3 && mission.StarsAnimated != starsEarned)
            {
                if (mission.StarsAnimated == 1)
                {
                    if (starsEarned == 2)
                    {
                        thirdStar.gameObject.SetActive(false);
                        mission.StarsAnimated = starsEarned;
                    }
                    
                    if (starsEarned == 3)
                    {
                        mission.StarsAnimated = starsEarned;
                    }
                }
                else
                {
                    if (mission.StarsAnimated == 2)
                    {
                        mission.StarsAnimated = starsEarned;
                    }
                }
            }
            else
            {
                // Reached when the stored count equals the new one or is 3 or more: the sprites
                // are set to match the earned count and StarsAnimated is left as it is.
                if (starsEarned <= 0)
                {
                    firstStar.gameObject.SetActive(false);
                    secondStar.gameObject.SetActive(false);
                    thirdStar.gameObject.SetActive(false);
                }
                
                else if (starsEarned == 1)
                {
                    firstStar.gameObject.SetActive(true);
                    secondStar.gameObject.SetActive(false);
                    thirdStar.gameObject.SetActive(false);
                }
                
                else if (starsEarned == 2)
                {
                    firstStar.gameObject.SetActive(true);
                    secondStar.gameObject.SetActive(true);
                    thirdStar.gameObject.SetActive(false);
                }
                
                else
                {
                    firstStar.gameObject.SetActive(true);
                    secondStar.gameObject.SetActive(true);
                    thirdStar.gameObject.SetActive(true);
                }
            }
        }

        return false;
    }

    IEnumerator AnimateStars()
    {
        // Each pass consumes one gathered star at its end, so the loop stops once StarsGathered is
        // no longer positive.
        while (StarBonusManager.StarsGathered > 0)
        {
            // When the box is short of the requirement or the bonus time has ended, the pass flies
            // one star if time has ended, and otherwise waits until the box reaches the
            // requirement. When the box is full and time is still running, the pass waits for the
            // box to drop below the requirement, then for time to end, then pauses 0.3 s.
            if (StarBonusManager.starsInBox < StarBonusManager.starsRequiredToGetBonus || StarBonusManager.isTimeEnd)
            {
                if (StarBonusManager.isTimeEnd)
                {
                    StarBonusManager.AddStarInBox();
                    // The flight runs as its own coroutine, so flights overlap, each starting 0.3
                    // s after the one before.
                    StartCoroutine(MoveStarToBox(firstStar));
                    yield return new WaitForSeconds(0.3f);
                }
                else
                {
                    // With WithoutCounting set, zeroing StarsGathered makes this pass the last one
                    // once its wait ends.
                    if (StarBonusManager.WithoutCounting)
                    {
                        StarBonusManager.StarsGathered = 0;
                    }
                    while (StarBonusManager.starsInBox < StarBonusManager.starsRequiredToGetBonus)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                while (StarBonusManager.starsInBox >= StarBonusManager.starsRequiredToGetBonus)
                {
                    yield return null;
                }
                while (!StarBonusManager.isTimeEnd)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(0.3f);
            }
            StarBonusManager.StarsGathered--;
        }
    }

    IEnumerator MoveStarToBox(UISprite star)
    {
        if (_isEnabled)
        {
            // The copy spawns near the world origin, with up to 0.1 of random jitter on x and y,
            // and holds for 0.3 s before flying.
            Vector3 moveToBox = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0);
            var starObj = Instantiate(star.gameObject, moveToBox, star.transform.rotation) as GameObject;
            var particleForStar = Instantiate(firstStarParticle.gameObject, moveToBox, Quaternion.identity) as GameObject;

            var _starSprite = starObj.GetComponent<UISprite>();

            if (_uiRoot != null)
            {
                starObj.transform.SetParent(_uiRoot.transform);
                particleForStar.transform.SetParent(_uiRoot.transform);
            }

            starObj.gameObject.SetActive(true);
            _starSprite.depth = 20000;
            _starSprite.alpha = 0.6f;
            starObj.transform.localScale = Vector3.one * 3;
            particleForStar.transform.localScale = Vector3.one;
            particleForStar.GetComponent<ParticleSystem>().Play();

            yield return new WaitForSeconds(0.3f);
            // Distance uses only x and y, and assigning the Vector2 lerp result sets z to 0. Each
            // frame covers Time.deltaTime*8 of the remaining gap (about 13% at 60 fps), so the
            // star slows as it nears and stops within 0.1 of the box.
            var curDistance = Vector2.Distance(starObj.transform.position, starBox.position);
            while (curDistance > 0.1f)
            {
                if (_breakStarAnim)
                {
                    break;
                }
                starObj.transform.position = Vector2.Lerp(starObj.transform.position, starBox.position, Time.deltaTime*8);
                starObj.transform.localScale = Vector3.Lerp(starObj.transform.localScale, Vector3.one * 4, Time.deltaTime * 16);
                // Mathf.Lerp clamps its factor to 1, so while the star is 1 unit or more from the
                // box its alpha is set straight to 0.3.
                _starSprite.alpha = Mathf.Lerp(_starSprite.alpha, 0.3f, curDistance);
                curDistance = Vector2.Distance(starObj.transform.position, starBox.position);
                yield return null;
            }
            // The star copy is removed at once and the particle after a 1 s delay, then the
            // counter is refreshed.
            Destroy(starObj);
            Destroy(particleForStar, 1);
            ClockStarBonus.Instance.UpdateStarCounter();
        }
    }

    IEnumerator FadeInStar(UISprite star)
    {
        // Raises alpha from 0 in steps of 0.05, one per fixed update, for about 21 steps, ending
        // at or just under 1.
        var value = 0f;
        while (value <= 1f)
        {
            star.color = new Color(star.color.r, star.color.g, star.color.b, value);
            value += 0.05f;
            yield return new WaitForFixedUpdate();
        }
    }
}
