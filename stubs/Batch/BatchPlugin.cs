// Stand-in for the Batch SDK's Batch.BatchPlugin component with its Config, push module and user profile:
// keeps what the game sets; no device registers for push.
using UnityEngine;

namespace Batch
{
    public class BatchPlugin : MonoBehaviour
    {
        private readonly PushModule _push = new PushModule();
        private readonly UserProfile _defaultUserProfile = new UserProfile();

        public PushModule Push { get { return _push; } }
        public UserProfile DefaultUserProfile { get { return _defaultUserProfile; } }
        public Config Config { get; private set; }

        public void StartPlugin(Config config)
        {
            Config = config;
            Debug.Log("[Batch] started, no push service on this device");
        }
    }

    public class Config
    {
        public string IOSAPIKey { get; set; }
        public string AndroidAPIKey { get; set; }
    }

    public class PushModule
    {
        public string GCMSenderID { get; set; }
    }

    public class UserProfile
    {
        public string CustomUserID { get; set; }
    }
}
