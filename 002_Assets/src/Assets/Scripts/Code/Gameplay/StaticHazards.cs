using System;

// What sits on a cell, read from the level file ("StaticHazards") as a list of names such as "DriftwoodBottomHazard, DriftwoodRightHazard"
[Flags]
public enum StaticHazards
{
	None = 0,
	SingleBackHazard = 1 << 0,
	DoubleBackHazard = 1 << 1,
	SingleFrontHazard = 1 << 2,
	DoubleFrontHazard = 1 << 3,
	DriftwoodBottomHazard = 1 << 4,
	DriftwoodRightHazard = 1 << 5,
	WhirlPoolHazardCW = 1 << 6,
	WhirlPoolHazardCCW = 1 << 7,
	CurrentUp = 1 << 8,
	CurrentDown = 1 << 9,
	CurrentLeft = 1 << 10,
	CurrentRight = 1 << 11,
	TopPortalInHazard = 1 << 12,
	BasePortalInHazard = 1 << 13,
	LeftPortalInHazard = 1 << 14,
	RightPortalInHazard = 1 << 15,
	TopPortalOutHazard = 1 << 16,
	BasePortalOutHazard = 1 << 17,
	LeftPortalOutHazard = 1 << 18,
	RightPortalOutHazard = 1 << 19
}
