using System;
using TorriRo;

// A tutorial that StoryManager loads for a level: its speech, and the one move the player must make on the grid,
// either a swap of the piece at PieceCoords in MoveDirection, or an in-level booster (Boost) used on that piece.
public class Story
{
	public int Level;
	public string Speech;
	public GridPosition PieceCoords;
	public PieceObject.eMoveDirection MoveDirection = PieceObject.eMoveDirection.None;
	public eInLevelBoostType Boost = eInLevelBoostType.None;

	// One line of the tutorials file: level | x y | a swap direction or an in-level booster | speech
	public Story(string line)
	{
		string[] part = line.Split('|');
		Level = int.Parse(part[0].Trim());
		string[] coords = part[1].Trim().Split(' ');
		PieceCoords = new GridPosition(int.Parse(coords[0]), int.Parse(coords[1]));
		string move = part[2].Trim();
		if (Enum.IsDefined(typeof(PieceObject.eMoveDirection), move))
		{
			MoveDirection = (PieceObject.eMoveDirection)Enum.Parse(typeof(PieceObject.eMoveDirection), move);
		}
		else
		{
			Boost = (eInLevelBoostType)Enum.Parse(typeof(eInLevelBoostType), move);
		}
		Speech = part[3].Trim().Replace("\\n", "\n");
	}

	// Shows the speech and allows only the wanted move: a swap is shown by the finger, a booster is turned on for the piece
	public void StartStory()
	{
		StoryManager manager = Singleton<StoryManager>.Instance;
		GridManager grid = Singleton<GridManager>.Instance;
		manager.ShowStory(this);

		grid.TutorialSpecificPieceCoords = PieceCoords;
		grid.TutorialMoveDirection = MoveDirection;
		grid.TutorialHonouredSpecificMove = false;
		grid.TutorialRequiresSpecificMove = true;
		grid.TutorialIsActive = true;

		if (Boost == eInLevelBoostType.None)
		{
			grid.AnimateTutorial();
		}
		else
		{
			manager.ActivateBoost(Boost, PieceCoords);
		}
	}
}
