// The boosters chosen before a level; the value indexes GameData's pre-level booster counts and unlock levels
public enum ePreLevelBoostType
{
	ColourRemover,
	LineRemover,
	ExtraMoves,
	ExtraTime
}
