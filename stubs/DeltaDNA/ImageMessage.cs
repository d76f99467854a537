// Stand-in for deltaDNA's DeltaDNA.ImageMessage: made only from a decision that carries an image; its
// resources live on the engage server, which can't be reached, so fetching them fails.
using System;
using UnityEngine;

namespace DeltaDNA
{
    public class ImageMessage
    {
        public class EventArgs : System.EventArgs
        {
            public EventArgs(string actionType, object actionValue)
            {
                ActionType = actionType;
                ActionValue = actionValue;
            }

            public string ActionType { get; private set; }
            public object ActionValue { get; private set; }
        }

        private bool _showing;

        private ImageMessage()
        {
            GameObject = new GameObject("DeltaDNA Image Message");
        }

        public event Action OnDidReceiveResources;
        public event Action<string> OnDidFailToReceiveResources;
        public event Action<EventArgs> OnAction;
        public event Action<EventArgs> OnDismiss;

        public GameObject GameObject { get; private set; }
        public string ConfirmButtonLabel { get; private set; }
        public bool ConfirmButtonVisible { get; private set; }

        public static ImageMessage Create(Engagement engagement)
        {
            if (engagement == null || engagement.JSON == null || !engagement.JSON.ContainsKey("image"))
            {
                return null;
            }
            return new ImageMessage();
        }

        public void FetchResources()
        {
            if (OnDidFailToReceiveResources != null)
            {
                OnDidFailToReceiveResources("Image message resources unreachable");
            }
        }

        public void Show()
        {
            _showing = true;
            ConfirmButtonVisible = true;
        }

        public bool IsShowing()
        {
            return _showing;
        }

        public void Close()
        {
            _showing = false;
        }

        // The currency is the game's own enum, taken as it comes.
        public void SetConfirmButtonLabel<TCurrency>(string label, TCurrency currency)
        {
            ConfirmButtonLabel = label + " " + currency;
        }

        public void SetConfirmButtonPrices<TCurrency>(string originalPrice, string promoPrice, TCurrency currency)
        {
            ConfirmButtonLabel = originalPrice + " -> " + promoPrice + " " + currency;
        }

        public void SetConfirmButtonFont(Font font)
        {
        }

        public void SetConfirmButtonVisible(bool visible)
        {
            ConfirmButtonVisible = visible;
        }
    }
}
