// Stand-in for Unity engine namespaces that the game's files import but use nothing of: one small type each, so
// that their using directives resolve.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
}

namespace UnityEngine.SpatialTracking
{
    public enum TrackedPose { LeftEye, RightEye, Center, Head, LeftPose, RightPose, ColorCamera }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }
}

namespace UnityEngine.PlayerLoop
{
    public struct TimeUpdate { }
}
