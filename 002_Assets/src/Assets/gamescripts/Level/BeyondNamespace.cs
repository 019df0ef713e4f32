// The namespace Beyond is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace Beyond
{
	internal static class BeyondNamespace
	{
	}
}
