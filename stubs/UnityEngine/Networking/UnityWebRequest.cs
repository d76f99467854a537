// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: there is no network; a sent request ends at once in a network error.
using System;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get { return new byte[0]; } }
        public string text { get { return string.Empty; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get { return error != null; } }
        public bool isError { get { return isNetworkError; } }
        public long responseCode { get { return 0; } }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };
        }

        public AsyncOperation Send()
        {
            error = WWW.NoNetworkError;
            isDone = true;
            var operation = new AsyncOperation();
            operation.Finish();
            return operation;
        }

        /// <summary>
        /// Empty here, because this stub holds no resources; Unity's Dispose releases the request
        /// and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
