// The namespace SimpleJSON_Extensions is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace SimpleJSON_Extensions
{
	internal static class SimpleJSONExtensionsNamespace
	{
	}
}
