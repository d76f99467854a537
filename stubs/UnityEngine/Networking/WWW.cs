// Stand-in for Unity's UnityEngine.WWW: there is no network; every request is done at once with an error and no data.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        internal const string NoNetworkError = "Cannot connect to destination host (no network)";

        public WWW(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get { return NoNetworkError; } }
        public string text { get { return string.Empty; } }
        public byte[] bytes { get { return new byte[0]; } }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public void Dispose()
        {
        }
    }
}
