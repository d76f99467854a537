/*
 * The count is driven by the unscaled-by-nothing frame time that Update adds up. CountFromTo
 * resets the state and shows the start value at once. Update redraws only when a new interval
 * count is reached, and shows the exact end value once the duration has passed. UpdateLabel turns
 * the time rate into a number, and prevValue holds the last real number shown so that repeats can
 * be spotted. Nothing runs until CountFromTo has found a UILabel on this object.
 */
using UnityEngine;

/// <summary>
/// NGUI twin of UguiLabelCounter: counts a UILabel from one number to another, one step per
/// interval, showing random digits while the rounded value stands still.
/// </summary>
public class UILabelCounter : MonoBehaviour
{
    [SerializeField]
    private string _Prefix;

    [SerializeField]
    private string _Sufix;

    private UILabel _label;
    private bool _counting;
    private float _timer;
    private int _numCounts;
    private float _startValue;
    private float _destValue;
    private float _duration = 1f;
    private float _interval = 0.02f;
    private int prevValue;

    /// <summary>
    /// A duration of 1 with an interval of 0.02 gives at most 50 redraws. A duration of zero or
    /// less ends on the first Update, showing the destination.
    /// </summary>
    public void CountFromTo(float fromValue, float toValue, float duration, float interval)
    {
        _label = GetComponent<UILabel>();
        _timer = 0f;
        _numCounts = 0;
        _startValue = fromValue;
        _destValue = toValue;
        _duration = duration;
        _interval = interval;
        _counting = true;
        UpdateLabel(0f);
    }

    private void Update()
    {
        if (!_counting || _label == null)
        {
            return;
        }
        _timer += Time.deltaTime;
        if (_timer < _duration)
        {
            // At most one update per frame, however many intervals passed.
            int newCount = Mathf.FloorToInt(_timer / _interval);
            if (newCount > _numCounts)
            {
                _numCounts = newCount;
                UpdateLabel(_timer / _duration);
            }
        }
        else
        {
            _counting = false;
            UpdateLabel(1f);
        }
    }

    private void UpdateLabel(float timeRate)
    {
        int value;
        if (timeRate >= 1f)
        {
            // Both ends store prevValue, so the next in-between value is compared against what was
            // really shown.
            value = prevValue = Mathf.RoundToInt(_destValue);
        }
        else if (timeRate <= 0f)
        {
            value = prevValue = Mathf.RoundToInt(_startValue);
        }
        else
        {
            // Counting 0 to 100 over 1 second, a timer of 0.26 lerps to 26. If the last real value
            // was also 26, random digits appear instead.
            int rounded = Mathf.RoundToInt(Mathf.Lerp(_startValue, _destValue, timeRate));
            if (rounded == prevValue)
            {
                // Random digits of the same length keep the label moving.
                string random = string.Empty;
                for (int i = rounded.ToString().Length; i > 0; i--)
                {
                    random += Random.Range(0, 10).ToString();
                }
                // Leading zeros drop when parsing, so the random number can be shorter than the
                // real one.
                if (!int.TryParse(random, out value))
                {
                    value = 0;
                }
            }
            else
            {
                value = prevValue = rounded;
            }
        }
        _label.text = _Prefix + value + _Sufix;
    }
}
