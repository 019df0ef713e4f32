// The extra goal of a level, read by name from the level file ("GameMode"); the level editor cycles through the four values
public enum eGameModes
{
	None,
	Collection,
	TugOWar,
	Limbo
}
