// The boosters used during a level; the value indexes GameData's in-level booster counts and unlock levels
public enum eInLevelBoostType
{
	None = -1,
	RemoveSingleShell,
	RemoveRow,
	RemoveColumn,
	RemoveSquare,
	RemoveColor
}
