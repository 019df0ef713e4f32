// A cell of the grid: x counts columns from the left, y counts rows from the bottom
public class GridPosition
{
	public int x;
	public int y;

	public GridPosition(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
