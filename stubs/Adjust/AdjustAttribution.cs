// Stand-in for the Adjust SDK's com.adjust.sdk.AdjustAttribution: the attribution data an Adjust response carries.
namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string trackerToken { get; set; }
        public string trackerName { get; set; }
        public string network { get; set; }
        public string campaign { get; set; }
        public string adgroup { get; set; }
        public string creative { get; set; }
    }
}
