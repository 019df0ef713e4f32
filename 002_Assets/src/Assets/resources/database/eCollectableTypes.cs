// What a collection level asks for, read by name from the level file. The shells follow the piece colours:
// ShellRed + (int)PieceObject.ePieceType is the shell of that colour. Max ends the list (the level editor cycles up to it).
public enum eCollectableTypes
{
	None,
	BottomCollectable1,
	BottomCollectable2,
	BottomCollectable3,
	BottomCollectable4,
	MarshmallowPink,
	MarshmallowWhite,
	SwappingHazard,
	ShellRed,
	ShellBlue,
	ShellGreen,
	ShellYellow,
	ShellOrange,
	ShellPurple,
	Max
}
