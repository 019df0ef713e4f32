// The namespace XMLDatabaseManager is only imported by the game's files (nothing in it is used); this keeps the import valid.
namespace XMLDatabaseManager
{
	internal static class XMLDatabaseManagerNamespace
	{
	}
}
