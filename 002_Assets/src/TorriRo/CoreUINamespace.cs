// The namespace TorriRo.CoreUI is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace TorriRo.CoreUI
{
	internal static class CoreUINamespace
	{
	}
}
