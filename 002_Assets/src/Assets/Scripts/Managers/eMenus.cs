// The full-screen menus, in the order of GameConstants.ResourcePaths.MenuScreens (MenuManager loads a menu's prefab by this index)
public enum eMenus
{
	TitleScreen,
	MapScreen,
	LevelHudScreen,
	LevelFailedScreen
}
