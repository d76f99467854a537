// Stand-in for the Facebook SDK's Facebook.Unity results and AccessToken: what a call answers; here always
// an error or a cancel, and no access token.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppInviteResult : IResult
    {
    }

    internal class FacebookResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public FacebookResult(string error)
        {
            Error = error;
            Cancelled = error == null;
            RawResult = string.Empty;
            ResultDictionary = new Dictionary<string, object>();
            ResultList = new List<object>();
        }

        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        /// <summary>
        /// AccessToken and PostId are always null here, even for a result with no error; in the SDK
        /// a successful login result carries the new token.
        /// </summary>
        public AccessToken AccessToken { get { return null; } }
        public IList<object> ResultList { get; private set; }
        public string PostId { get { return null; } }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }
}
