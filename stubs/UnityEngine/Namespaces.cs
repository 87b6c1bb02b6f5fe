// Stand-in for the Unity namespaces that the game's scripts import but take nothing from (UnityEngine.UI, SceneManagement, SocialPlatforms).
namespace UnityEngine.UI
{
    internal static class Nothing { }
}

namespace UnityEngine.SceneManagement
{
    internal static class Nothing { }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class Nothing { }
}
