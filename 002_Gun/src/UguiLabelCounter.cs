/*
 * Animates a UI Text counting from one number to another over a duration, in ticks of a fixed
 * interval. A count starts either from the event named by _StartEvent or from a direct CountFromTo
 * call. At each new tick, Update rewrites the label and can grow the scale by a fixed step. At the
 * end it shows the exact destination and eases the scale back with a ScaleTo sequence.
 * Intermediate values that don't change between ticks are shown as random digits, so the label
 * keeps flickering.
 */
using UnityEngine;
using UnityHelpers;
using UnityEngine.UI;

public class UguiLabelCounter : MonoBehaviour
{
    [SerializeField]
    private  string _Sufix;

    [SerializeField]
    private string _Prefix;

    [SerializeField]
    private  string _StartEvent = string.Empty;

    [Header("Animation event values")]
    [SerializeField]
    private  float _Duration;

    [SerializeField]
    private  float _Interval;

    [SerializeField]
    private float _ScaleDuringCountingBy = 1f;

    private Text _label;
    private float    _timer;

    /// <summary>
    /// The scale-back sequence, which is null once it finishes. A new count aborts it first so that
    /// its onAbort restores the original scale before that scale is captured again.
    /// </summary>
    private Action currentAction;
    private bool _counting;
    private float _startValue;
    private float _destValue;
    private int _numCounts;
    private int prevValue;
    private Vector3 originalLocalScale = Vector3.one;
    private Vector3 scaleOffset = Vector3.zero;

    private float _interval = 0.02f;
    private float _duration = 1f;

    void Awake()
    {
        EvtBase<EvtDelegate<float, float, float, float>>.Register(_StartEvent, OnCountEvent);
    }

    public void Start()
    {
        _label = GetComponent<Text>();
        _timer = 0f;
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate<float, float, float, float>>.Unregister(_StartEvent, OnCountEvent);
    }

    void OnCountEvent(float fromValue, float toValue, float duration, float interval)
    {
        CountFromTo(fromValue, toValue, duration, interval);
    }

    /// <summary>
    /// Any count already in progress is restarted from the new values.
    /// </summary>
    public void CountFromTo(float fromValue, float toValue, float duration, float interval)
    {
        _label = GetComponent<Text>();

        _timer = 0f;
        _numCounts = 0;
        _duration = duration;
        _interval = interval;
        _startValue = fromValue;
        _destValue = toValue;
        _counting = true;

        if (currentAction != null)
        {
            currentAction.Abort();
        }
        // Must come after the Abort above; otherwise a half-finished scale-back would be captured
        // as the original scale.
        originalLocalScale = this.transform.localScale;

        // Example: a duration of 1 and an interval of 0.02 give 50 ticks. With
        // _ScaleDuringCountingBy of 1.5, each tick adds 0.5/50 = 1% of the original scale.
        int count = Mathf.FloorToInt(_duration / _interval);
        float offsetRatio = 1f / count;
        scaleOffset = originalLocalScale * ( _ScaleDuringCountingBy - 1f ) * offsetRatio;
    }

    public void Update()
    {
        if (_label == null)
        {
            return;
        }

        if (_counting)
        {
            _timer += Time.deltaTime;

            if (_timer < _duration)
            {
                // If one frame spans several intervals, the label and scale still change only
                // once, so the growth can fall short of the full factor.
                int newCount = Mathf.FloorToInt(_timer / _interval);

                if (newCount > _numCounts)
                {
                    _numCounts = newCount;

                    // The rate passed here is timer/duration and lies strictly between 0 and 1.
                    UpdateLabel(_timer / _duration);

                    if ( _ScaleDuringCountingBy != 1f )
                    {
                        this.transform.localScale = this.transform.localScale + this.scaleOffset;
                        NGUIHelpers.RefreshPanelForGameObject(this.gameObject);
                    }
                }
            }
            else
            {
                // The last frame always shows the exact rounded destination, whatever the
                // intermediate ticks showed.
                UpdateLabel(1f);
                _counting = false;

                if ( _ScaleDuringCountingBy != 1f )
                {
                    // Eases back to the original scale over 0.3 s, then clears currentAction and
                    // refreshes the panel.
                    currentAction = new Sequence(new FiniteTimeAction[] { new EaseExponentialOut(new ScaleTo(this.originalLocalScale, 0.3f, true)), new Call(delegate { currentAction = null;NGUIHelpers.RefreshPanelForGameObject(this.gameObject);  }) });
                    currentAction.onAbort = delegate {
                        // Guards against the component or its transform having been destroyed
                        // before the abort.
                        if (this != null && this.transform != null)
                        {
                            this.transform.localScale = this.originalLocalScale;
                        }
                    };
                    currentAction.Start(this.gameObject);
                }
            }
        }
    }

    void UpdateLabel(float timeRate)
    {
        if (_label == null)
        {
            return;
        }

        int intResult;
        if (timeRate == 1f)
        {
            intResult = prevValue = Mathf.RoundToInt(_destValue);
        }
        else
            if (timeRate == 0f)
            {
                intResult = prevValue = Mathf.RoundToInt(_startValue);
            }
            else
            {
                float result = Mathf.Lerp(_startValue, _destValue, timeRate);
                var roundedResult = Mathf.RoundToInt(result);

                // When the rounded value is unchanged, random digits of the same character count
                // are shown, and prevValue is left as it was. For example, 42 might display as
                // "07", which parses to 7.
                if ( prevValue == roundedResult )
                {
                    var decimals = roundedResult.ToString().Length;
                    string random= string.Empty;

                    for (int i = 0; i < decimals; i++)
                    {
                        random += Random.Range(0, 10).ToString();
                    }

                    if ( !int.TryParse(random, out intResult) )
                    {
                        // Ten random digits can exceed int.MaxValue, in which case parsing fails
                        // and 0 is shown.
                        intResult = 0;
                    }
                }
                else
                {
                    intResult = prevValue = roundedResult;
                }

            }

        var adjustedResult = intResult.ToString();

        if (_label != null)
        {
            _label.text = _Prefix + adjustedResult + _Sufix;
        }
    }
}
