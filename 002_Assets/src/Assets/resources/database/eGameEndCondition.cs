// How a level ends, read by name from the level file ("EndCondition"); the level editor toggles Moves (0) and Timed (1)
public enum eGameEndCondition
{
	Moves,
	Timed,
	TotalScore
}
