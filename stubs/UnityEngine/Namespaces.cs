// Stand-in for Unity's UnityEngine.UI and UnityEngine.SceneManagement namespaces: the game imports them but uses nothing from them.
namespace UnityEngine.UI
{
	internal static class Placeholder
	{
	}
}

namespace UnityEngine.SceneManagement
{
	internal static class Placeholder
	{
	}
}
