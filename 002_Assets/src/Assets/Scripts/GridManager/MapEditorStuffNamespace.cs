// The namespace MapEditorStuff is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace MapEditorStuff
{
	internal static class MapEditorStuffNamespace
	{
	}
}
