using System;
using UnityEngine;

// The tile drawn under a cell of the grid. It knows which of its neighbours are empty (outside the grid or disabled),
// which is what BorderGenerator draws the border from.
public class BackgroundCell : MonoBehaviour
{
	[Flags]
	public enum eAdjacentSpace
	{
		Left = 1 << 0,
		Right = 1 << 1,
		Top = 1 << 2,
		Bottom = 1 << 3,
		TopLeft = 1 << 4,
		TopRight = 1 << 5,
		BottomLeft = 1 << 6,
		BottomRight = 1 << 7
	}

	public bool CellIsEnabled { get; protected set; }
	public GameObject CellMask { get; set; }

	private eAdjacentSpace adjacentSpaces;

	public void Reset()
	{
		adjacentSpaces = 0;
		SetCellEnabled(true);
	}

	public void SetGridCoordinates(int x, int y)
	{
	}

	public void SetCellEnabled(bool b)
	{
		CellIsEnabled = b;
		renderer.enabled = b;
	}

	public void SetAlternateColour(bool alternate)
	{
		GetComponent<tk2dSprite>().SetSprite(alternate ? GameConstants.SpriteNames.TileLight : GameConstants.SpriteNames.TileDark);
	}

	public float GetWidth()
	{
		return renderer.bounds.size.x;
	}

	public float GetHeight()
	{
		return renderer.bounds.size.y;
	}

	public void AddAdjacentSpace(eAdjacentSpace space)
	{
		adjacentSpaces |= space;
	}

	public void RemoveAdjacentSpace(eAdjacentSpace space)
	{
		adjacentSpaces &= ~space;
	}

	public eAdjacentSpace GetAdjacentSpaces()
	{
		return adjacentSpaces;
	}
}
