using System;
using UnityEngine;

namespace Gun.PvP
{
    /// <summary>
    /// Match clock of a PvP deathmatch: counts the round down from the start event every player's
    /// match sends at the same moment, shows it, and calls back when it runs out. Runs on unscaled time
    /// so a local pause doesn't hold it.
    /// </summary>
    public class PvPSyncedTimeCounter : MonoBehaviour
    {
        public const string startCountdownEvent = "PvPSyncedTimeCounter.StartCountdown";
        public const string stopCountdownEvent = "PvPSyncedTimeCounter.StopCountown";

        public UILabel timeLabel;
        public Color warningColor = Color.red;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, like the other mission clocks.
        /// </summary>
        public static PvPSyncedTimeCounter Instance { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Seconds left in the round.
        /// </summary>
        public float CounterValue { get; private set; }

        private float _endTime;
        private Action _onCountdownFinished;
        private Color _normalColor = Color.white;

        private void Awake()
        {
            Instance = this;
            if (timeLabel)
                _normalColor = timeLabel.color;

            Evt<Action>.Register(startCountdownEvent, OnStartCountdown);
            Evt.Register(stopCountdownEvent, OnStopCountdown);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;

            Evt<Action>.Unregister(startCountdownEvent, OnStartCountdown);
            Evt.Unregister(stopCountdownEvent, OnStopCountdown);
        }

        private void OnStartCountdown(Action onCountdownFinished)
        {
            _onCountdownFinished = onCountdownFinished;
            _endTime = Time.unscaledTime + PvPConstants.General.ROUND_TIME;
            CounterValue = PvPConstants.General.ROUND_TIME;
            IsActive = true;
            UpdateLabel();
        }

        private void OnStopCountdown()
        {
            IsActive = false;
        }

        private void Update()
        {
            if (!IsActive)
                return;

            CounterValue = Mathf.Max(_endTime - Time.unscaledTime, 0f);
            UpdateLabel();

            if (CounterValue <= 0f)
            {
                IsActive = false;
                // Cleared before the call, so the callback runs once.
                Action onFinished = _onCountdownFinished;
                _onCountdownFinished = null;
                if (onFinished != null)
                    onFinished();
            }
        }

        /// <summary>
        /// Whole seconds left, rounded up: 0 only once the round is over.
        /// </summary>
        public int GetTimeLeft()
        {
            return Mathf.CeilToInt(CounterValue);
        }

        /// <summary>
        /// Time left as "m:ss", e.g. 125 seconds gives "2:05".
        /// </summary>
        public string GetTimeValueLeft()
        {
            int seconds = GetTimeLeft();
            return (seconds / 60) + ":" + (seconds % 60).ToString("00");
        }

        private void UpdateLabel()
        {
            if (!timeLabel)
                return;

            timeLabel.text = GetTimeValueLeft();
            timeLabel.color = GetTimeLeft() <= PvPConstants.General.WARRING_TIME ? warningColor : _normalColor;
        }
    }
}
