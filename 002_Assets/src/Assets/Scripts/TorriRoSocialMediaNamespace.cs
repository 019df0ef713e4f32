// The namespace TorriRoSocialMedia is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace TorriRoSocialMedia
{
	internal static class TorriRoSocialMediaNamespace
	{
	}
}
