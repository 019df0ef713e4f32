// Stand-in for 2D Toolkit's tk2dUITouch (written from the game's calls).

public struct tk2dUITouch
{
}
